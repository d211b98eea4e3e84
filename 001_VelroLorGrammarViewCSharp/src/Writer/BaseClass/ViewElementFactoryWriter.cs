/*
 * Emits the C# source for a factory that creates ViewElement instances from a type name at run
 * time. OutputClass picks the file path under the project's Library View Factory folder, gets the
 * text from GenerateSource and passes both to FileWriter. GenerateSource writes the class line by
 * line into a StringWriter, indenting with the current indentation amount. Tab changes are made on
 * a copy of the context.
 */
using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.Common.Utility;

using System.IO;

namespace VelroLor.Grammar.View.CSharp.Writer.BaseClass {
    public class ViewElementFactoryWriter {
        public static void OutputClass( SourceCodeContext sourceCodeContext ) {
            // For OutputPath "C:\out" and project "Shop" this gives
            // C:\out\Library\Shop\View\Factory\ViewElementFactory.cs.
            var fileName = $"{sourceCodeContext.OutputPath}\\Library\\{sourceCodeContext.Project.ProjectName}\\View\\Factory\\ViewElementFactory.cs";
            var generatedSource = GenerateSource( sourceCodeContext );

            FileWriter.Write( fileName, generatedSource );
        }

        private static string GenerateSource( SourceCodeContext sourceCodeContext ) {
            var stringWriter = new StringWriter();
            var writerSourceCodeContext = sourceCodeContext.CreateCopy();

            stringWriter.WriteLine( "".PadLeft( writerSourceCodeContext.CurrentIndentationAmount ) + "using System;" );
            stringWriter.WriteLine();
            stringWriter.WriteLine( "".PadLeft( writerSourceCodeContext.CurrentIndentationAmount ) + "using VelroLor.Core.View.Element.Model;" );
            stringWriter.WriteLine();
            // With project "Shop" this emits "namespace Shop.Factory {"; the doubled brace comes
            // out as one literal brace.
            stringWriter.WriteLine( "".PadLeft( writerSourceCodeContext.CurrentIndentationAmount ) + "namespace {0}.Factory {{", writerSourceCodeContext.Project.ProjectName );
            writerSourceCodeContext.IncreaseTab();
            stringWriter.WriteLine( "".PadLeft( writerSourceCodeContext.CurrentIndentationAmount ) + "public class ViewElementFactory {" );
            writerSourceCodeContext.IncreaseTab();
            stringWriter.WriteLine( "".PadLeft( writerSourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
            stringWriter.WriteLine( "".PadLeft( writerSourceCodeContext.CurrentIndentationAmount ) + "///" );
            stringWriter.WriteLine( "".PadLeft( writerSourceCodeContext.CurrentIndentationAmount ) + "/// Creates an instance of ViewElement class" );
            stringWriter.WriteLine( "".PadLeft( writerSourceCodeContext.CurrentIndentationAmount ) + "///" );
            stringWriter.WriteLine( "".PadLeft( writerSourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
            stringWriter.WriteLine( "".PadLeft( writerSourceCodeContext.CurrentIndentationAmount ) + "/// <param name=\"viewElementName\">Fully qualified name of the View Element class</param>" );
            stringWriter.WriteLine( "".PadLeft( writerSourceCodeContext.CurrentIndentationAmount ) + "/// <returns>An instantiated instance of the requested Model class</returns>" );
            // The emitted method is internal, so only code in the generated assembly can call it.
            stringWriter.WriteLine( "".PadLeft( writerSourceCodeContext.CurrentIndentationAmount ) + "internal static ViewElement CreateViewElement( string viewElementName ) {" );
            writerSourceCodeContext.IncreaseTab();
            // A null name returns null without going through reflection.
            stringWriter.WriteLine( "".PadLeft( writerSourceCodeContext.CurrentIndentationAmount ) + "if( viewElementName != null ) {" );
            writerSourceCodeContext.IncreaseTab();
            stringWriter.WriteLine( "".PadLeft( writerSourceCodeContext.CurrentIndentationAmount ) + "return CreateUsingReflection( viewElementName );" );
            writerSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( writerSourceCodeContext.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine( "".PadLeft( writerSourceCodeContext.CurrentIndentationAmount ) + "return null;" );
            writerSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( writerSourceCodeContext.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine();
            stringWriter.WriteLine( "".PadLeft( writerSourceCodeContext.CurrentIndentationAmount ) + "private static ViewElement CreateUsingReflection( string entityName ) {" );
            writerSourceCodeContext.IncreaseTab();
            // Type.GetType with a single string returns null when the type cannot be found. The
            // name must be assembly-qualified unless the type is in the calling assembly or the
            // core library.
            stringWriter.WriteLine( "".PadLeft( writerSourceCodeContext.CurrentIndentationAmount ) + "var entityType = Type.GetType( entityName );" );
            stringWriter.WriteLine( "".PadLeft( writerSourceCodeContext.CurrentIndentationAmount ) + "if ( entityType != null ) {" );
            writerSourceCodeContext.IncreaseTab();
            // Activator.CreateInstance needs a public parameterless constructor, and the cast
            // throws InvalidCastException if the type is not a ViewElement.
            stringWriter.WriteLine( "".PadLeft( writerSourceCodeContext.CurrentIndentationAmount ) + "return ( ViewElement )Activator.CreateInstance( entityType );" );
            writerSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( writerSourceCodeContext.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine( "".PadLeft( writerSourceCodeContext.CurrentIndentationAmount ) + "return null;" );
            writerSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( writerSourceCodeContext.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine();
            // The last two braces close the class and then the namespace, each after its
            // indentation has been reduced.
            writerSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( writerSourceCodeContext.CurrentIndentationAmount ) + "}" );
            writerSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( writerSourceCodeContext.CurrentIndentationAmount ) + "}" );

            return stringWriter.ToString();
        }
    }
}
