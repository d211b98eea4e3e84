/*
 * Generates the source of a SequenceData model class for the current project and writes it to
 * Library\<ProjectName>\Model\SequenceData.cs under the output path. OutputClass builds the path,
 * asks GenerateSource for the text and then hands both to FileWriter. GenerateSource appends each
 * line to a StringWriter, indented by the current amount of a copied context.
 */
using System;
using System.IO;
using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.Common.Utility;

namespace VelroLor.Grammar.Entity.CSharp.Writer.BaseClass {
  public class SequenceDataWriter {
    public static void OutputClass( SourceCodeContext sourceCodeContext ) {
      var path = String.Format( "{0}\\Library\\{1}\\Model\\SequenceData.cs", sourceCodeContext.OutputPath, sourceCodeContext.Project.ProjectName );

      var code = GenerateSource( sourceCodeContext );

      FileWriter.Write( path, code );
    }

    static string GenerateSource( SourceCodeContext sourceCodeContext ) {
      var sw = new StringWriter();

      // Every IncreaseTab and DecreaseTab below goes to this copy, never to sourceCodeContext, and
      // they come in pairs, so the last closing brace returns to the starting indentation.
      var lookahead = sourceCodeContext.CreateCopy();

      sw.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "using VelroLor.Core.Common.Repository;" );
      sw.WriteLine();

      // The doubled brace is a format escape that emits a single opening brace; lines written
      // without format arguments, such as the class header, keep single braces.
      sw.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "namespace {0}.Model {{", lookahead.Project.ProjectName );
      lookahead.IncreaseTab();

      sw.WriteLine( "".PadLeft( lookahead.CurrentIndentationAmount ) + "public class SequenceData {" );
      lookahead.IncreaseTab();

      sw.WriteLine( "".PadLeft( lookahead.CurrentIndentationAmount ) + "public string TableName { get; internal set; }" );
      sw.WriteLine( "".PadLeft( lookahead.CurrentIndentationAmount ) + "public int SequenceValue { get; set; }" );
      sw.WriteLine();

      sw.WriteLine( "".PadLeft( lookahead.CurrentIndentationAmount ) + "public static SequenceData CreateSequenceData( string tableName ) {" );
      lookahead.IncreaseTab();
      sw.WriteLine( "".PadLeft( lookahead.CurrentIndentationAmount ) + "return SequenceDataRepository.GetSequenceValue( tableName );" );
      lookahead.DecreaseTab();
      sw.WriteLine( "".PadLeft( lookahead.CurrentIndentationAmount ) + "}" );

      lookahead.DecreaseTab();
      sw.WriteLine( "".PadLeft( lookahead.CurrentIndentationAmount ) + "}" );

      lookahead.DecreaseTab();
      sw.WriteLine( "".PadLeft( lookahead.CurrentIndentationAmount ) + "}" );

      return sw.ToString();
    } //--- string GenerateSource
  } //--- class SequenceDataWriter
} //--- SequenceDataWriter
