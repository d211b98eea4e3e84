/*
 * Maps three event-detail method names to the matching static EventDetail call, with the qualified
 * name as the argument. The text is unindented and has no newline, so it fits inside an
 * expression. Any other method name yields an empty string.
 */
using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.Process.Node;

namespace VelroLor.Grammar.Process.CSharp.Node
{
    public class EventDetailMethodCallNode : Process.Node.EventDetailMethodCallNode
    {
        #region Overridden Public Methods

        public override string GenerateSource( SourceCodeContext sourceCodeContext )
        {
            var sourceCode = new System.IO.StringWriter();

            switch( MethodName )
            {
                case "ConvertEventRegistrationArray" :
                    sourceCode.Write( "EventDetail.ConvertEventRegistrationArray( {0} )", QualifiedNameNode.FullyQualifiedName );
                    break;

                case "ConvertEventRegistration":
                    sourceCode.Write( "EventDetail.ConvertEventRegistration( {0} )" , QualifiedNameNode.FullyQualifiedName );
                    break;

                case "ConvertToEventRegistration":
                    sourceCode.Write( "EventDetail.ConvertToEventRegistration( {0} )", QualifiedNameNode.FullyQualifiedName );
                    break;

            }
                    
            return sourceCode.ToString();
        }

        #endregion
    }
}
