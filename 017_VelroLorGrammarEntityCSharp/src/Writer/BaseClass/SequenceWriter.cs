/*
 * Generates the model Sequence class, which wraps a SequenceData instance and orders sequences by
 * their value, and writes it to Library\<ProjectName>\Model\Sequence.cs under the output path. The
 * generated class reads and writes SequenceValue through its wrapped SequenceData. It gets that
 * instance either new and empty, or for a table name from SequenceData.CreateSequenceData, as
 * emitted by SequenceDataWriter. GenerateSource steps the indentation on a copied context and
 * returns the StringWriter text that OutputClass hands to FileWriter.
 */
using System;
using System.IO;
using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.Common.Utility;

namespace VelroLor.Grammar.Entity.CSharp.Writer.BaseClass {
  public class SequenceWriter {
    public static void OutputClass( SourceCodeContext sourceCodeContext ) {
      var path = String.Format( "{0}\\Library\\{1}\\Model\\Sequence.cs", sourceCodeContext.OutputPath, sourceCodeContext.Project.ProjectName );

      var code = GenerateSource( sourceCodeContext );

      FileWriter.Write( path, code );
    }

    static string GenerateSource( SourceCodeContext sourceCodeContext ) {
      var sw = new StringWriter();

      var lookahead = sourceCodeContext.CreateCopy();

      sw.WriteLine( "".PadLeft( lookahead.CurrentIndentationAmount ) + "using System;" );
      sw.WriteLine();

      sw.WriteLine( "".PadLeft( lookahead.CurrentIndentationAmount ) + "namespace {0}.Model {{", lookahead.Project.ProjectName );
      lookahead.IncreaseTab();

      sw.WriteLine( "".PadLeft( lookahead.CurrentIndentationAmount ) + "public class Sequence : IComparable {" );
      lookahead.IncreaseTab();

      // The field is readonly and both constructors assign it. The SequenceValue setter still
      // works because it changes the referenced SequenceData, not the field.
      sw.WriteLine( "".PadLeft( lookahead.CurrentIndentationAmount ) + "private readonly SequenceData _sequenceData;" );
      sw.WriteLine();

      sw.WriteLine( "".PadLeft( lookahead.CurrentIndentationAmount ) + "public int SequenceValue {" );
      lookahead.IncreaseTab();
      sw.WriteLine( "".PadLeft( lookahead.CurrentIndentationAmount ) + "get { return _sequenceData.SequenceValue; }" );
      sw.WriteLine( "".PadLeft( lookahead.CurrentIndentationAmount ) + "set { _sequenceData.SequenceValue = value; }" );
      lookahead.DecreaseTab();
      sw.WriteLine( "".PadLeft( lookahead.CurrentIndentationAmount ) + "}" );
      sw.WriteLine();

      sw.WriteLine( "".PadLeft( lookahead.CurrentIndentationAmount ) + "public Sequence() {" );
      lookahead.IncreaseTab();
      sw.WriteLine( "".PadLeft( lookahead.CurrentIndentationAmount ) + "_sequenceData = new SequenceData();" );
      lookahead.DecreaseTab();
      sw.WriteLine( "".PadLeft( lookahead.CurrentIndentationAmount ) + "}" );
      sw.WriteLine();

      // This constructor takes its SequenceData from SequenceData.CreateSequenceData, which
      // returns whatever SequenceDataRepository.GetSequenceValue gives for the table name.
      sw.WriteLine( "".PadLeft( lookahead.CurrentIndentationAmount ) + "public Sequence( string tableName ) {" );
      lookahead.IncreaseTab();
      sw.WriteLine( "".PadLeft( lookahead.CurrentIndentationAmount ) + "_sequenceData = SequenceData.CreateSequenceData( tableName );" );
      lookahead.DecreaseTab();
      sw.WriteLine( "".PadLeft( lookahead.CurrentIndentationAmount ) + "}" );
      sw.WriteLine();

      sw.WriteLine( "".PadLeft( lookahead.CurrentIndentationAmount ) + "#region IComparable" );
      sw.WriteLine();

      // The emitted CompareTo casts its argument straight to Sequence, so a non-null argument of
      // any other type throws InvalidCastException. A null argument returns -1, which places this
      // instance before null.
      sw.WriteLine( "".PadLeft( lookahead.CurrentIndentationAmount ) + "public int CompareTo( object obj ) {" );
      lookahead.IncreaseTab();
      sw.WriteLine( "".PadLeft( lookahead.CurrentIndentationAmount ) + "if( obj == null ) {" );
      lookahead.IncreaseTab();
      sw.WriteLine( "".PadLeft( lookahead.CurrentIndentationAmount ) + "return -1;" );
      lookahead.DecreaseTab();
      sw.WriteLine( "".PadLeft( lookahead.CurrentIndentationAmount ) + "}" );
      sw.WriteLine( "".PadLeft( lookahead.CurrentIndentationAmount ) + "var compareToSequenceValue = ( ( Sequence )obj ).SequenceValue;" );
      // The two tests give -1, 0 or 1: with this at 5 and the other at 7 the first returns -1,
      // both at 7 give 0, and 9 against 7 falls through to 1.
      sw.WriteLine( "".PadLeft( lookahead.CurrentIndentationAmount ) + "if( SequenceValue < compareToSequenceValue ) {" );
      lookahead.IncreaseTab();
      sw.WriteLine( "".PadLeft( lookahead.CurrentIndentationAmount ) + "return -1;" );
      lookahead.DecreaseTab();
      sw.WriteLine( "".PadLeft( lookahead.CurrentIndentationAmount ) + "}" );
      sw.WriteLine( "".PadLeft( lookahead.CurrentIndentationAmount ) + "if( SequenceValue == compareToSequenceValue ) {" );
      lookahead.IncreaseTab();
      sw.WriteLine( "".PadLeft( lookahead.CurrentIndentationAmount ) + "return 0;" );
      lookahead.DecreaseTab();
      sw.WriteLine( "".PadLeft( lookahead.CurrentIndentationAmount ) + "}" );
      sw.WriteLine( "".PadLeft( lookahead.CurrentIndentationAmount ) + "return 1;" );
      lookahead.DecreaseTab();
      sw.WriteLine( "".PadLeft( lookahead.CurrentIndentationAmount ) + "}" );
      sw.WriteLine();

      sw.WriteLine( "".PadLeft( lookahead.CurrentIndentationAmount ) + "#endregion" );

      // The closing braces of the class and the namespace follow the endregion line, each written
      // after a DecreaseTab so it lines up with its opener.
      lookahead.DecreaseTab();
      sw.WriteLine( "".PadLeft( lookahead.CurrentIndentationAmount ) + "}" );

      lookahead.DecreaseTab();
      sw.WriteLine( "".PadLeft( lookahead.CurrentIndentationAmount ) + "}" );

      return sw.ToString();
    } //--- string GenerateSource
  } //--- class SequenceWriter
} //--- SequenceWriter
