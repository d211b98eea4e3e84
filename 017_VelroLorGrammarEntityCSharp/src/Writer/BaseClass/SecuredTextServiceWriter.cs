/*
 * Generates the C# source of a serializable SecuredText data contract for a project's service
 * model and writes it to disk. OutputClass builds the target path from the context's output path
 * and project name, asks GenerateSource for the text, and passes both to FileWriter.
 * GenerateSource emits each line prefixed with spaces for the current indentation, raising and
 * lowering a copied context's tab level around every block so the braces line up. The generated
 * class copies EncryptedTextValue to and from the core VelroLor.Core.Utility.SecuredText type,
 * which it reaches through an alias.
 */
using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.Common.Utility;
using System;
using System.IO;

namespace VelroLor.Grammar.Entity.CSharp.Writer.BaseClass {
    public class SecuredTextServiceWriter {
        /// <summary>
        /// The file name uses backslash separators, so with an output path of C:\Out and project
        /// Shop the class is written to C:\Out\Library\Shop\Service\Model\SecuredText.cs.
        /// </summary>
        public static void OutputClass( SourceCodeContext sourceCodeContext ) {
            var fileName = string.Format( "{0}\\Library\\{1}\\Service\\Model\\SecuredText.cs",
                                          sourceCodeContext.OutputPath,
                                          sourceCodeContext.Project.ProjectName
                                        );

            var fileContents = GenerateSource( sourceCodeContext );

            FileWriter.Write( fileName, fileContents );
        }

        /// <summary>
        /// Returns the whole generated file as one string; from the passed context it reads only
        /// the project name and the starting indentation, and does all tab changes on a copy.
        /// </summary>
        private static string GenerateSource( SourceCodeContext sourceCodeContext ) {
            StringWriter output = new StringWriter();

            // IncreaseTab and DecreaseTab below act on this copy, so the caller's context object
            // is not the one whose indentation moves; the seven IncreaseTab calls are each paired
            // with a later DecreaseTab, so the last brace returns to the starting level.
            SourceCodeContext context = sourceCodeContext.CreateCopy();

            // "".PadLeft(n) yields n spaces, the indentation for the current level.
            output.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + @"using System.Runtime.Serialization;" );
            output.WriteLine();
            // WriteLine with a format argument treats braces as placeholders, so the namespace's
            // opening brace is written as {{; lines passed without arguments, such as the class
            // header, keep a single brace.
            output.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + @"namespace {0}.Service.Model {{", sourceCodeContext.Project.ProjectName );

            context.IncreaseTab();

            // The alias, for example ShopSecuredText for project Shop, names the core type so it
            // can sit beside the generated class that has the same simple name SecuredText.
            output.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + @"using {0}SecuredText = VelroLor.Core.Utility.SecuredText;", sourceCodeContext.Project.ProjectName );
            output.WriteLine();
            output.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + @"/// <summary>" );
            output.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + @"///" );
            output.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + @"/// SecuredText Data Contract" );
            output.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + @"///" );
            output.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + @"/// </summary>" );
            output.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + @"[DataContract]" );
            output.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + @"public class SecuredText {" );

            context.IncreaseTab();

            output.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + @"/// <summary>" );
            output.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + @"///" );
            output.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + @"/// Default Parameterless Constructor" );
            output.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + @"///" );
            output.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + @"/// </summary>" );
            output.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + @"public SecuredText() {}" );
            output.WriteLine();
            output.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + @"/// <summary>" );
            output.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + @"///" );
            output.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + @"/// Parameterized Constructor" );
            output.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + @"///" );
            output.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + @"/// </summary>" );
            // The generated constructor copies from the core type only when the argument is
            // non-null, leaving EncryptedTextValue null otherwise.
            output.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + @"public SecuredText( {0}SecuredText securedText ) {{", sourceCodeContext.Project.ProjectName );

            context.IncreaseTab();

            output.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + @"if ( securedText != null ) {" );

            context.IncreaseTab();

            output.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + @"Initialize( securedText );" );

            context.DecreaseTab();

            output.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + @"}" );

            context.DecreaseTab();

            output.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + @"}" );
            output.WriteLine();
            output.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + @"/// <summary>" );
            output.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + @"///" );
            output.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + @"/// Returns the Encrypted Text Value" );
            output.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + @"///" );
            output.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + @"/// </summary>" );
            // Order = 1 fixes the member's position in data contract serialization.
            output.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + @"[DataMember( Order = 1 )]" );
            output.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + @"public string EncryptedTextValue { get; set; }" );
            output.WriteLine();
            output.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + @"/// <summary>" );
            output.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + @"///" );
            output.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + @"/// Initialize SecuredText" );
            output.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + @"///" );
            output.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + @"/// </summary>" );
            // Initialize reads the argument's property without a null check; the generated
            // constructor performs that check before calling it.
            output.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + @"protected void Initialize( {0}SecuredText securedText ) {{", sourceCodeContext.Project.ProjectName );

            context.IncreaseTab();

            output.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + @"EncryptedTextValue = securedText.EncryptedTextValue;");

            context.DecreaseTab();

            output.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + @"}" );
            output.WriteLine();
            output.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + @"/// <summary>" );
            output.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + @"///" );
            output.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + @"/// Convert from Service Entity SecuredText" );
            output.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + @"///" );
            output.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + @"/// </summary>" );
            // Convert goes the other way, from this data contract back to the core type; a null
            // input still yields a new, empty core instance rather than null.
            output.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + @"public static {0}SecuredText Convert( SecuredText securedText ) {{", sourceCodeContext.Project.ProjectName );

            context.IncreaseTab();

            output.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + @"var rehydratedSecuredText = new {0}SecuredText();", sourceCodeContext.Project.ProjectName );
            output.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + @"if ( securedText != null ) {" );

            context.IncreaseTab();

            output.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + @"rehydratedSecuredText.EncryptedTextValue = securedText.EncryptedTextValue;");

            context.DecreaseTab();

            output.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + @"}" );
            output.WriteLine();
            output.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + @"return rehydratedSecuredText;" );

            context.DecreaseTab();

            output.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + @"}" );

            context.DecreaseTab();

            output.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + @"}" );

            // The final step back closes the namespace at the context's original indentation.
            context.DecreaseTab();

            output.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + @"}" );

            return output.ToString();
        }
    }
}
