/*
 * Builds an entity creation expression in one of two forms, depending on
 * IsDynamicCreateMethodCall.
 */
using System.IO;

namespace VelroLor.Grammar.Process.CSharp.Node
{
    public class EntityFactoryMethodCallNode : Process.Node.EntityFactoryMethodCallNode
    {
        public override string GenerateSource( SourceCodeContext sourceCodeContext )
        {
            System.IO.StringWriter sourceWriter = new System.IO.StringWriter();

            if ( IsDynamicCreateMethodCall )
            {
                // For example, project "Shop", CreateMethod "New" and EntityName "Order" give
                // "Shop.Factory.EntityFactory.New( Order )".
                sourceWriter.Write( "{0}.Factory.EntityFactory.{1}( {2} )", sourceCodeContext.Project.ProjectName, CreateMethod, EntityName );
            }
            else
            {
                // Qualified name "Lib" with EntityName "Order" gives "Lib.CreateOrderInstance".
                // This form adds no parentheses or arguments.
                sourceWriter.Write( "{0}.Create{1}Instance", QualifiedNameNode.FullyQualifiedName, EntityName );
            }

            return sourceWriter.ToString();
        }
    }
}
