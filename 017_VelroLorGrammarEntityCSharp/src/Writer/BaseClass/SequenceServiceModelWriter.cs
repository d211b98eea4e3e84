/*
 * Generates a data-contract Sequence class in the project's Service.Model namespace and writes it
 * to Library\<ProjectName>\Service\Model\Sequence.cs under the output path. The generated class
 * mirrors the model Sequence emitted by SequenceWriter: it can be built from one, and its static
 * Convert turns it back into one, copying SequenceValue each way. GenerateSource writes every line
 * into a StringWriter, using a copied context whose IncreaseTab and DecreaseTab calls set the
 * indentation of each nesting level, and OutputClass passes the finished text to FileWriter.
 */
using System;
using System.IO;
using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.Common.Utility;

namespace VelroLor.Grammar.Entity.CSharp.Writer.BaseClass {
  public class SequenceServiceModelWriter {
    public static void OutputClass( SourceCodeContext sourceCodeContext ) {
      // With OutputPath out and ProjectName Shop this yields
      // out\Library\Shop\Service\Model\Sequence.cs, with literal backslashes as separators.
      var path = String.Format( "{0}\\Library\\{1}\\Service\\Model\\Sequence.cs", sourceCodeContext.OutputPath, sourceCodeContext.Project.ProjectName );

      var code = GenerateSource( sourceCodeContext );

      FileWriter.Write( path, code );
    }

    static string GenerateSource( SourceCodeContext sourceCodeContext ) {
      var sw = new StringWriter();

      // Indentation changes go only to this copy, so the usings and the namespace line are written
      // at its starting amount, before the first IncreaseTab.
      var lookahead = sourceCodeContext.CreateCopy();

      sw.WriteLine( "".PadLeft( lookahead.CurrentIndentationAmount ) + "using System;" );
      sw.WriteLine( "".PadLeft( lookahead.CurrentIndentationAmount ) + "using System.Runtime.Serialization;" );
      sw.WriteLine();

      sw.WriteLine( "".PadLeft( lookahead.CurrentIndentationAmount ) + "namespace {0}.Service.Model {{", sourceCodeContext.Project.ProjectName );
      lookahead.IncreaseTab();
      // The alias is emitted inside the namespace block because the generated class is itself
      // named Sequence. For ProjectName Shop it reads using ShopSequence = Shop.Model.Sequence;,
      // which lets the members below name the model type without a clash.
      sw.WriteLine( "".PadLeft( lookahead.CurrentIndentationAmount ) + "using {0}Sequence = {0}.Model.Sequence;", sourceCodeContext.Project.ProjectName );
      sw.WriteLine();

      sw.WriteLine( "".PadLeft( lookahead.CurrentIndentationAmount ) + "/// <summary>" );
      sw.WriteLine( "".PadLeft( lookahead.CurrentIndentationAmount ) + "///" );
      sw.WriteLine( "".PadLeft( lookahead.CurrentIndentationAmount ) + "/// Sequence Data Contract" );
      sw.WriteLine( "".PadLeft( lookahead.CurrentIndentationAmount ) + "///" );
      sw.WriteLine( "".PadLeft( lookahead.CurrentIndentationAmount ) + "/// </summary>" );
      // DataContract relies on the System.Runtime.Serialization using written at the top. Under it
      // only members marked DataMember are serialized, and here that is SequenceValue alone.
      sw.WriteLine( "".PadLeft( lookahead.CurrentIndentationAmount ) + "[DataContract]" );
      sw.WriteLine( "".PadLeft( lookahead.CurrentIndentationAmount ) + "public class Sequence {" );
      lookahead.IncreaseTab();

      sw.WriteLine( "".PadLeft( lookahead.CurrentIndentationAmount ) + "/// <summary>" );
      sw.WriteLine( "".PadLeft( lookahead.CurrentIndentationAmount ) + "///" );
      sw.WriteLine( "".PadLeft( lookahead.CurrentIndentationAmount ) + "/// Default Parameterless Constructor" );
      sw.WriteLine( "".PadLeft( lookahead.CurrentIndentationAmount ) + "///" );
      sw.WriteLine( "".PadLeft( lookahead.CurrentIndentationAmount ) + "/// </summary>" );
      sw.WriteLine( "".PadLeft( lookahead.CurrentIndentationAmount ) + "public Sequence() {}" );
      sw.WriteLine();

      sw.WriteLine( "".PadLeft( lookahead.CurrentIndentationAmount ) + "/// <summary>" );
      sw.WriteLine( "".PadLeft( lookahead.CurrentIndentationAmount ) + "///" );
      sw.WriteLine( "".PadLeft( lookahead.CurrentIndentationAmount ) + "/// Parameterized Constructor" );
      sw.WriteLine( "".PadLeft( lookahead.CurrentIndentationAmount ) + "///" );
      sw.WriteLine( "".PadLeft( lookahead.CurrentIndentationAmount ) + "/// </summary>" );
      // Braces in this format string are doubled because it takes an argument, while lines without
      // arguments, such as the if below, emit single braces unescaped.
      sw.WriteLine( "".PadLeft( lookahead.CurrentIndentationAmount ) + "public Sequence( {0}Sequence sequence ) {{", sourceCodeContext.Project.ProjectName );
      lookahead.IncreaseTab();
      // The generated constructor checks for null, so a missing model Sequence leaves
      // SequenceValue at the int default of 0 and Initialize is not called.
      sw.WriteLine( "".PadLeft( lookahead.CurrentIndentationAmount ) + "if ( sequence != null ) {" );
      lookahead.IncreaseTab();
      sw.WriteLine( "".PadLeft( lookahead.CurrentIndentationAmount ) + "Initialize( sequence );" );
      lookahead.DecreaseTab();
      sw.WriteLine( "".PadLeft( lookahead.CurrentIndentationAmount ) + "}" );
      lookahead.DecreaseTab();
      sw.WriteLine( "".PadLeft( lookahead.CurrentIndentationAmount ) + "}" );
      sw.WriteLine();

      sw.WriteLine( "".PadLeft( lookahead.CurrentIndentationAmount ) + "/// <summary>" );
      sw.WriteLine( "".PadLeft( lookahead.CurrentIndentationAmount ) + "///" );
      sw.WriteLine( "".PadLeft( lookahead.CurrentIndentationAmount ) + "/// SequenceValue Auto-Property" );
      sw.WriteLine( "".PadLeft( lookahead.CurrentIndentationAmount ) + "///" );
      sw.WriteLine( "".PadLeft( lookahead.CurrentIndentationAmount ) + "/// </summary>" );
      // Order = 1 fixes this member's position in the contract, and it is the only data member the
      // class emits.
      sw.WriteLine( "".PadLeft( lookahead.CurrentIndentationAmount ) + "[DataMember( Order = 1 )]" );
      sw.WriteLine( "".PadLeft( lookahead.CurrentIndentationAmount ) + "public int SequenceValue { get; set; }" );
      sw.WriteLine();

      sw.WriteLine( "".PadLeft( lookahead.CurrentIndentationAmount ) + "/// <summary>" );
      sw.WriteLine( "".PadLeft( lookahead.CurrentIndentationAmount ) + "///" );
      sw.WriteLine( "".PadLeft( lookahead.CurrentIndentationAmount ) + "/// Initialize Sequence" );
      sw.WriteLine( "".PadLeft( lookahead.CurrentIndentationAmount ) + "///" );
      sw.WriteLine( "".PadLeft( lookahead.CurrentIndentationAmount ) + "/// </summary>" );
      // Initialize reads its argument without a check of its own, so the public constructor's null
      // guard is what keeps null from reaching it.
      sw.WriteLine( "".PadLeft( lookahead.CurrentIndentationAmount ) + "protected void Initialize( {0}Sequence sequence ) {{", sourceCodeContext.Project.ProjectName );
      lookahead.IncreaseTab();
      sw.WriteLine( "".PadLeft( lookahead.CurrentIndentationAmount ) + "SequenceValue = sequence.SequenceValue;" );
      lookahead.DecreaseTab();
      sw.WriteLine( "".PadLeft( lookahead.CurrentIndentationAmount ) + "}" );
      sw.WriteLine();

      sw.WriteLine( "".PadLeft( lookahead.CurrentIndentationAmount ) + "/// <summary>" );
      sw.WriteLine( "".PadLeft( lookahead.CurrentIndentationAmount ) + "///" );
      sw.WriteLine( "".PadLeft( lookahead.CurrentIndentationAmount ) + "/// Convert from Service Entity Sequence" );
      sw.WriteLine( "".PadLeft( lookahead.CurrentIndentationAmount ) + "///" );
      sw.WriteLine( "".PadLeft( lookahead.CurrentIndentationAmount ) + "/// </summary>" );
      sw.WriteLine( "".PadLeft( lookahead.CurrentIndentationAmount ) + "public static {0}Sequence Convert( Sequence sequence ) {{", sourceCodeContext.Project.ProjectName );
      lookahead.IncreaseTab();
      // Convert always returns a new model Sequence built with its parameterless constructor,
      // which in SequenceWriter's output allocates a fresh SequenceData. A null argument therefore
      // yields an instance whose SequenceValue is 0, and an input with SequenceValue 7 yields 7.
      sw.WriteLine( "".PadLeft( lookahead.CurrentIndentationAmount ) + "var rehydratedSequence = new {0}Sequence();", sourceCodeContext.Project.ProjectName );
      sw.WriteLine( "".PadLeft( lookahead.CurrentIndentationAmount ) + "if ( sequence != null ) {" );
      lookahead.IncreaseTab();
      sw.WriteLine( "".PadLeft( lookahead.CurrentIndentationAmount ) + "rehydratedSequence.SequenceValue = sequence.SequenceValue;" );
      lookahead.DecreaseTab();
      sw.WriteLine( "".PadLeft( lookahead.CurrentIndentationAmount ) + "}" );
      sw.WriteLine();
      sw.WriteLine( "".PadLeft( lookahead.CurrentIndentationAmount ) + "return rehydratedSequence;" );
      lookahead.DecreaseTab();
      sw.WriteLine( "".PadLeft( lookahead.CurrentIndentationAmount ) + "}" );

      // Two DecreaseTab calls close the class and then the namespace, which brings lookahead back
      // to the indentation it started with.
      lookahead.DecreaseTab();
      sw.WriteLine( "".PadLeft( lookahead.CurrentIndentationAmount ) + "}" );

      lookahead.DecreaseTab();
      sw.WriteLine( "".PadLeft( lookahead.CurrentIndentationAmount ) + "}" );

      return sw.ToString();
    } //--- string GenerateSource
  } //--- class SequenceServiceModelWriter
} //--- SequenceServiceModelWriter
