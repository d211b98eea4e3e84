/*
 * Wraps a view element's body in a generated class declaration. It writes a doc summary and a
 * class header, adding a base class when a view type node is present, and generates the body one
 * tab deeper. It then closes the brace at the caller's indentation.
 */
using System.IO;

namespace VelroLor.Grammar.View.CSharp.Node
{
	public class ViewElementDeclarationNode : VelroLor.Grammar.View.Node.ViewElementDeclarationNode
	{
        public override string GenerateSource(SourceCodeContext sourceCodeContext)
        {
            StringWriter output = new StringWriter();
            // The copy carries the new `CurrentViewName`, which the body writers use for
            // constructor and method names, without changing the caller's context.
            SourceCodeContext tmpSourceCodeContext = sourceCodeContext.CreateCopy();
            tmpSourceCodeContext.CurrentViewName = QualifiedNameNode.Name;
			output.WriteLine();
			output.WriteLine( "".PadLeft( tmpSourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
			output.WriteLine( "".PadLeft( tmpSourceCodeContext.CurrentIndentationAmount ) + "///" );
			output.WriteLine( "".PadLeft( tmpSourceCodeContext.CurrentIndentationAmount ) + "/// Class housing the logic for {0}", tmpSourceCodeContext.CurrentViewName );
			output.WriteLine( "".PadLeft( tmpSourceCodeContext.CurrentIndentationAmount ) + "///" );
			output.WriteLine( "".PadLeft( tmpSourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );            
            if(ViewTypeQualifiedNameNode == null) 
            {
                output.WriteLine("".PadLeft(tmpSourceCodeContext.CurrentIndentationAmount) + "public class {0} {{", tmpSourceCodeContext.CurrentViewName);
            }
            else 
            {
                // The base class comes from the view type node's `ModelSpecificQualifiedName`.
                output.WriteLine("".PadLeft(tmpSourceCodeContext.CurrentIndentationAmount) + "public class {0} : {1} {{", tmpSourceCodeContext.CurrentViewName, ViewTypeQualifiedNameNode.ModelSpecificQualifiedName);
            }
            tmpSourceCodeContext.IncreaseTab();
            output.Write(this.ViewElementBodyNode.GenerateSource(tmpSourceCodeContext));
			tmpSourceCodeContext.DecreaseTab();
            // The closing brace uses the original context, which sits at the same indentation as
            // the header because the copy's tab changes were balanced.
            output.WriteLine("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "}");
            return output.ToString();
		}        
	}
}
