/*
 * Writes the C# source of a generated OptionHelper class to
 * Library\<ProjectName>\View\Utility\OptionHelper.cs under the output path. OutputClass builds the
 * text with GenerateSource and passes the path and text to FileWriter.Write. GenerateSource emits
 * one line at a time, prefixing each with spaces from the current indentation, and moves that
 * indentation in and out with IncreaseTab and DecreaseTab around each block it opens and closes.
 */
namespace VelroLor.Grammar.View.CSharp.Writer.BaseClass {
using System;
using System.Collections.Generic;

using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.Common.Utility;

public class OptionHelperWriter {
    public static void OutputClass( SourceCodeContext sourceCodeContext ) {
        // This is the full file path, not a folder. The class is placed under the project's
        // Library tree, while the namespace written below is <ProjectName>.Utility.
        var outputFolderPath = $"{sourceCodeContext.OutputPath}\\Library\\{sourceCodeContext.Project.ProjectName}\\View\\Utility\\OptionHelper.cs";
        var source           = GenerateSource( sourceCodeContext );
        
        FileWriter.Write( outputFolderPath, source );
    }

    private static String GenerateSource( SourceCodeContext sourceCodeContext ) {
        var             textWriter        = new System.IO.StringWriter();
        // All indentation changes go to the object returned by CreateCopy, not to the passed
        // context. The five IncreaseTab calls below are matched by five DecreaseTab calls, so each
        // closing brace lines up with its opener.
        SourceCodeContext sourceCodeContextCopy = sourceCodeContext.CreateCopy();

        textWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "using System;" );
        textWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "using System.Collections.Generic;" );
        textWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "using VelroLor.Core.Utility;" );
        textWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "using VelroLor.Core.View.Element.Model;" );
        // Composite formatting fills {0} with the project name, so a literal brace in a call with
        // arguments must be written {{, as the namespace line does. Calls without arguments, like
        // the class line, write single braces unchanged.
        textWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "using {0}.Model;", sourceCodeContextCopy.Project.ProjectName );
        textWriter.WriteLine();

        textWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "namespace {0}.Utility {{", sourceCodeContextCopy.Project.ProjectName );
        sourceCodeContextCopy.IncreaseTab();

        textWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "public class OptionHelper {" );
        sourceCodeContextCopy.IncreaseTab();

        textWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "public static List<Option> PopulateOptions( string display, List<BaseEntity> entityList ) {" );
        sourceCodeContextCopy.IncreaseTab();

        textWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "var options = new List<Option>();" );
        textWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "foreach ( var entity in entityList ) {" );
        sourceCodeContextCopy.IncreaseTab();

        // In the emitted loop, each option's Value is the entity's primary key encrypted with the
        // current time. Its Display is read by reflection from the property named by display. That
        // property must be public and non-null on every entity, because GetProperty returns null
        // for an unknown name and the chained calls would then throw NullReferenceException.
        textWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "var valueString = DateTimeAwareCryptographer.Encrypt( entity.GetPrimaryKeyIdValue(), DateTime.Now );" );
        textWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "var displayString = entity.GetType().GetProperty( display ).GetValue( entity, null ).ToString();" );

        textWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "options.Add( new Option {" );
        sourceCodeContextCopy.IncreaseTab();

        textWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "Display = displayString," );
        textWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "Value = valueString" );
        sourceCodeContextCopy.DecreaseTab();

        textWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "} );" );
        sourceCodeContextCopy.DecreaseTab();

        textWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "}" );
        textWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "return options;" );
        sourceCodeContextCopy.DecreaseTab();

        textWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "}" );
        sourceCodeContextCopy.DecreaseTab();

        textWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "}" );
        sourceCodeContextCopy.DecreaseTab();

        textWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "}" );
        return textWriter.ToString();
    }
}
}
