/*
 * Emits the C# source for a static List extension class into the project's Library View Utility
 * folder. OutputClass builds the path, has GenerateSource produce the text, and passes both to
 * FileWriter. GenerateSource writes the text line by line into a StringWriter. Each line is
 * indented by the indentation amount current at that point. Tab increases and decreases are paired
 * around every opening and closing brace, so the emitted code is nested correctly.
 */
using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.Common.Utility;

using System.IO;

namespace VelroLor.Grammar.View.CSharp.Writer.BaseClass {
    public class UiListExtentionWriter {
        public static void OutputClass( SourceCodeContext sourceCodeContext ) {
            // The path is joined with literal backslashes. For OutputPath "C:\out" and project
            // "Shop" it gives C:\out\Library\Shop\View\Utility\UiListExtention.cs.
            var fileName = $"{sourceCodeContext.OutputPath}\\Library\\{sourceCodeContext.Project.ProjectName}\\View\\Utility\\UiListExtention.cs";
            var generatedSource = GenerateSource( sourceCodeContext );

            FileWriter.Write( fileName, generatedSource );
        }

        private static string GenerateSource( SourceCodeContext sourceCodeContext ) {
            var stringWriter = new StringWriter();
            // Every IncreaseTab and DecreaseTab below is called on the object that CreateCopy
            // returns, not on sourceCodeContext itself.
            var writerSourceCodeContext = sourceCodeContext.CreateCopy();

            // "".PadLeft(n) yields n spaces, which is how every emitted line gets its indentation.
            stringWriter.WriteLine( "".PadLeft( writerSourceCodeContext.CurrentIndentationAmount ) + "using System.Collections.Generic;" );
            stringWriter.WriteLine( "".PadLeft( writerSourceCodeContext.CurrentIndentationAmount ) + "using VelroLor.Core.View.Element.Model;", sourceCodeContext.Project.ProjectName );
            stringWriter.WriteLine();
            // Composite formatting replaces {0} with the project name and turns "{{" into a single
            // brace, so project "Shop" gives "namespace Shop.Utility {".
            stringWriter.WriteLine( "".PadLeft( writerSourceCodeContext.CurrentIndentationAmount ) + "namespace {0}.Utility {{", writerSourceCodeContext.Project.ProjectName );
            // Indentation deepens after each opening brace and is reduced again just before the
            // matching closing brace.
            writerSourceCodeContext.IncreaseTab();
            stringWriter.WriteLine( "".PadLeft( writerSourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
            stringWriter.WriteLine( "".PadLeft( writerSourceCodeContext.CurrentIndentationAmount ) + "///  " );
            stringWriter.WriteLine( "".PadLeft( writerSourceCodeContext.CurrentIndentationAmount ) + "/// Contains extension methods for List{T}" );
            stringWriter.WriteLine( "".PadLeft( writerSourceCodeContext.CurrentIndentationAmount ) + "///  " );
            stringWriter.WriteLine( "".PadLeft( writerSourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
            stringWriter.WriteLine( "".PadLeft( writerSourceCodeContext.CurrentIndentationAmount ) + "public static class UiListExtention {" );
            writerSourceCodeContext.IncreaseTab();
            stringWriter.WriteLine( "".PadLeft( writerSourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
            stringWriter.WriteLine( "".PadLeft( writerSourceCodeContext.CurrentIndentationAmount ) + "///  " );
            stringWriter.WriteLine( "".PadLeft( writerSourceCodeContext.CurrentIndentationAmount ) + "/// Performs an Add or an Update depending on whether item exists within itemlList " );
            stringWriter.WriteLine( "".PadLeft( writerSourceCodeContext.CurrentIndentationAmount ) + "///  " );
            stringWriter.WriteLine( "".PadLeft( writerSourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
            stringWriter.WriteLine( "".PadLeft( writerSourceCodeContext.CurrentIndentationAmount ) + "/// <typeparam name=\"T\">Datatype of List members</typeparam>" );
            stringWriter.WriteLine( "".PadLeft( writerSourceCodeContext.CurrentIndentationAmount ) + "/// <param name=\"itemList\">Existing list</param>" );
            stringWriter.WriteLine( "".PadLeft( writerSourceCodeContext.CurrentIndentationAmount ) + "/// <param name=\"item\">Item being \"merged\" into the existing list</param>" );
            // The emitted method is limited to lists of ViewElement types, which is what allows
            // the model namespace import above.
            stringWriter.WriteLine( "".PadLeft( writerSourceCodeContext.CurrentIndentationAmount ) + "public static void MergeViewElement<T>( this List<T> itemList, T item ) where T : ViewElement {" );
            writerSourceCodeContext.IncreaseTab();
            stringWriter.WriteLine( "".PadLeft( writerSourceCodeContext.CurrentIndentationAmount ) + "// Attempt to locate the item within the existing List" );
            // The emitted lookup relies on ViewElement's Equals to decide a match, and FindIndex
            // returns -1 when no element matches.
            stringWriter.WriteLine( "".PadLeft( writerSourceCodeContext.CurrentIndentationAmount ) + "var itemIndex = itemList.FindIndex( currentItem => currentItem.Equals( item ) );" );
            stringWriter.WriteLine();
            stringWriter.WriteLine( "".PadLeft( writerSourceCodeContext.CurrentIndentationAmount ) + "// If the item was not found, then Add it to the existing list otherwise update the item within the existing List" );
            // For example, a list [a, b] merged with an item equal to b replaces b at index 1,
            // while an unmatched item is appended as index 2.
            stringWriter.WriteLine( "".PadLeft( writerSourceCodeContext.CurrentIndentationAmount ) + "if ( itemIndex == -1 ) {" );
            writerSourceCodeContext.IncreaseTab();
            stringWriter.WriteLine( "".PadLeft( writerSourceCodeContext.CurrentIndentationAmount ) + "itemList.Add( item );" );
            writerSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( writerSourceCodeContext.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine( "".PadLeft( writerSourceCodeContext.CurrentIndentationAmount ) + "else {" );
            writerSourceCodeContext.IncreaseTab();
            // Replacing by index keeps the element's position in the list rather than moving it to
            // the end.
            stringWriter.WriteLine( "".PadLeft( writerSourceCodeContext.CurrentIndentationAmount ) + "itemList[itemIndex] = item;" );
            writerSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( writerSourceCodeContext.CurrentIndentationAmount ) + "}" );
            // These three closing braces close the method, the class and the namespace in turn;
            // each DecreaseTab first makes the brace line up with its opener.
            writerSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( writerSourceCodeContext.CurrentIndentationAmount ) + "}" );
            writerSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( writerSourceCodeContext.CurrentIndentationAmount ) + "}" );
            writerSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( writerSourceCodeContext.CurrentIndentationAmount ) + "}" );

            return stringWriter.ToString();
        }
    }
}
