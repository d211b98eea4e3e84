/*
 * Writes a generic-host Program class for the generated ASP.NET Core project to Web\Program.cs
 * under the output path. OutputClass gets the text from GenerateSource and passes it with the path
 * to FileWriter.Write. GenerateSource emits each line behind the copy's current indentation and
 * steps in and out around the blocks it writes.
 */
namespace VelroLor.Grammar.View.CSharp.Writer.BaseClass {
using System;

using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.Common.Utility;

public class ProgramWriter {
    public static void OutputClass( SourceCodeContext sourceCodeContext ) {
        var outputFolderPath = $"{sourceCodeContext.OutputPath}\\Web\\Program.cs";
        var source           = GenerateSource( sourceCodeContext );

        FileWriter.Write( outputFolderPath, source );
    }

    private static String GenerateSource( SourceCodeContext sourceCodeContext ) {
        var             textWriter        = new System.IO.StringWriter();
        // Tab changes apply to the copy from CreateCopy. Every IncreaseTab here has a matching
        // DecreaseTab, so the namespace's closing brace ends at the starting indentation.
        SourceCodeContext sourceCodeContextCopy = sourceCodeContext.CreateCopy();

        textWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "using Microsoft.AspNetCore.Hosting;" );
        textWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "using Microsoft.Extensions.Hosting;" );
        textWriter.WriteLine();

        // The interpolated string needs {{ for the namespace's opening brace, because a single {
        // would start an interpolation hole.
        textWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount )  + $"namespace {sourceCodeContextCopy.Project.ProjectName} {{" );
        sourceCodeContextCopy.IncreaseTab();

        textWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "public class Program {" );
        sourceCodeContextCopy.IncreaseTab();

        textWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "public static void Main( string[] args ) {" );
        sourceCodeContextCopy.IncreaseTab();

        textWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "CreateHostBuilder( args )" );
        textWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + ".Build()" );
        textWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + ".Run();" );
        sourceCodeContextCopy.DecreaseTab();

        textWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "}" );
        textWriter.WriteLine();

        textWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "public static IHostBuilder CreateHostBuilder( string[] args ) =>" );
        sourceCodeContextCopy.IncreaseTab();

        // The emitted host uses the default builder and then the web host defaults, and hands
        // configuration to a class named Startup. That class must be resolvable from the
        // <ProjectName> namespace for the generated project to compile.
        textWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "Host.CreateDefaultBuilder( args )" );
        textWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + ".ConfigureWebHostDefaults( webBuilder => {" );
        sourceCodeContextCopy.IncreaseTab();

        textWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "webBuilder.UseStartup<Startup>();" );
        sourceCodeContextCopy.DecreaseTab();

        textWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "});" );
        // There are two decrements in a row because the expression-bodied CreateHostBuilder has no
        // closing brace. One step undoes the continuation indent taken after its signature, and
        // the other leaves the class body, so the class's closing brace returns to class level.
        sourceCodeContextCopy.DecreaseTab();
        sourceCodeContextCopy.DecreaseTab();

        textWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "}" );
        sourceCodeContextCopy.DecreaseTab();

        textWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "}" );
        return textWriter.ToString();
    }
}
}
