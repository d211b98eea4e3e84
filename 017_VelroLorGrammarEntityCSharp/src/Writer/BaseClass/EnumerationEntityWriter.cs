/*
 * Generates the C# source text of an abstract EnumerationEntity base class and writes it to the
 * project's Model folder. OutputClass builds the target path and passes the text from
 * GenerateSource to FileWriter.Write. GenerateSource writes each line with left padding equal to
 * the context's current indentation, and raises or lowers that indentation around every brace it
 * opens or closes. The emitted class has spin-lock helpers, an implicit string conversion that
 * defers to an abstract text value, an ordinal comparison built on that conversion, and a
 * reflection-based display lookup.
 */
using System.IO;

using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.Common.Utility;

namespace VelroLor.Grammar.Entity.CSharp.Writer.BaseClass {
	public class EnumerationEntityWriter {

		public static void OutputClass( SourceCodeContext sourceCodeContext ) {
			// The path uses backslash separators and sits under
			// OutputPath\Library\<ProjectName>\Model, so a project named Shop yields
			// ...\Library\Shop\Model\EnumerationEntity.cs.
			string path =
				$"{sourceCodeContext.OutputPath}\\Library\\{sourceCodeContext.Project.ProjectName}\\Model\\EnumerationEntity.cs";

			string contents = GenerateSource( sourceCodeContext );
			FileWriter.Write( path, contents );
		}

		private static string GenerateSource( SourceCodeContext sourceCodeContext ) {
			StringWriter sourceBuilder = new StringWriter();
			// All IncreaseTab and DecreaseTab calls below go to the object returned by CreateCopy,
			// not to the sourceCodeContext argument.
			SourceCodeContext context = sourceCodeContext.CreateCopy();

			sourceBuilder.WriteLine( $"{"".PadLeft(context.CurrentIndentationAmount)}using System;" );
			sourceBuilder.WriteLine( $"{"".PadLeft(context.CurrentIndentationAmount)}using System.Threading;" );
			sourceBuilder.WriteLine();
      
			// In these interpolated strings a doubled brace emits one literal brace, so this line
			// ends the output with a single opening brace.
			sourceBuilder.WriteLine( $"{"".PadLeft(context.CurrentIndentationAmount)}namespace {context.Project.ProjectName}.Model {{" );
			// Every IncreaseTab needs a matching DecreaseTab before its closing brace is written,
			// or every later line comes out misindented.
			context.IncreaseTab();
      
			sourceBuilder.WriteLine( $"{"".PadLeft(context.CurrentIndentationAmount)}public abstract class EnumerationEntity : BaseEntity, IComparable<EnumerationEntity> {{" );
			context.IncreaseTab();
      
			sourceBuilder.WriteLine( $"{"".PadLeft(context.CurrentIndentationAmount)}#region Thread Safety" );
			sourceBuilder.WriteLine();
      
			sourceBuilder.WriteLine( $"{"".PadLeft(context.CurrentIndentationAmount)}/// <summary>" );
			sourceBuilder.WriteLine( $"{"".PadLeft(context.CurrentIndentationAmount)}/// Pauses execution until a lock has been acquired" );
			sourceBuilder.WriteLine( $"{"".PadLeft(context.CurrentIndentationAmount)}/// </summary>" );
      
			sourceBuilder.WriteLine( $"{"".PadLeft(context.CurrentIndentationAmount)}protected static void AcquireLock( ref int isLockAcquired ) {{" );
			context.IncreaseTab();
			
      // The emitted loop relies on CompareExchange storing 1 only when the flag is 0 and returning
      // the old value, so it spins until this caller turns the flag from 0 to 1.
      sourceBuilder.WriteLine( $"{"".PadLeft(context.CurrentIndentationAmount)}while ( Interlocked.CompareExchange( ref isLockAcquired, 1, 0 ) != 0 ) {{" );
			context.IncreaseTab();
			
      sourceBuilder.WriteLine( $"{"".PadLeft(context.CurrentIndentationAmount)}Thread.SpinWait( 1 );" );
			context.DecreaseTab();
      
			sourceBuilder.WriteLine( $"{"".PadLeft(context.CurrentIndentationAmount)}}}" );
			context.DecreaseTab();
			
      sourceBuilder.WriteLine( $"{"".PadLeft(context.CurrentIndentationAmount)}}}" );
			sourceBuilder.WriteLine();
      
			sourceBuilder.WriteLine( $"{"".PadLeft(context.CurrentIndentationAmount)}/// <summary>" );
			sourceBuilder.WriteLine( $"{"".PadLeft(context.CurrentIndentationAmount)}/// Releases the lock acquired via the AcquireLock method" );
			sourceBuilder.WriteLine( $"{"".PadLeft(context.CurrentIndentationAmount)}/// </summary>" );
			// The emitted release writes 0 to the flag with a plain assignment through an out
			// parameter, so the next AcquireLock loop can succeed.
			sourceBuilder.WriteLine( $"{"".PadLeft(context.CurrentIndentationAmount)}protected static void ReleaseLock( out int isLockAcquired ) {{" );
			context.IncreaseTab();
			sourceBuilder.WriteLine( $"{"".PadLeft(context.CurrentIndentationAmount)}isLockAcquired = 0;" );
			context.DecreaseTab();
			sourceBuilder.WriteLine( $"{"".PadLeft(context.CurrentIndentationAmount)}}}" );
			sourceBuilder.WriteLine();
			sourceBuilder.WriteLine( $"{"".PadLeft(context.CurrentIndentationAmount)}#endregion" );
			sourceBuilder.WriteLine();
			// The emitted conversion turns a null entity into an empty string and otherwise
			// returns the subclass's GetEnumerationTextValue result.
			sourceBuilder.WriteLine( $"{"".PadLeft(context.CurrentIndentationAmount)}public static implicit operator string( EnumerationEntity enumerationEntity ) {{" );
			context.IncreaseTab();
      
			sourceBuilder.WriteLine( $"{"".PadLeft(context.CurrentIndentationAmount)}if ( enumerationEntity == null ) {{" );
			context.IncreaseTab();
			sourceBuilder.WriteLine( $"{"".PadLeft(context.CurrentIndentationAmount)}return string.Empty;" );
			context.DecreaseTab();
			sourceBuilder.WriteLine( $"{"".PadLeft(context.CurrentIndentationAmount)}}}" );
			
      sourceBuilder.WriteLine( $"{"".PadLeft(context.CurrentIndentationAmount)}return enumerationEntity.GetEnumerationTextValue();" );
			context.DecreaseTab();
			sourceBuilder.WriteLine( $"{"".PadLeft(context.CurrentIndentationAmount)}}}" );
			sourceBuilder.WriteLine();
			sourceBuilder.WriteLine( $"{"".PadLeft(context.CurrentIndentationAmount)}protected abstract string GetEnumerationTextValue();" );
			sourceBuilder.WriteLine();
			sourceBuilder.WriteLine( $"{"".PadLeft(context.CurrentIndentationAmount)}public int CompareTo( EnumerationEntity other ) {{" );
			context.IncreaseTab();
			
      // Both arguments pass through the implicit string conversion, so a null other compares as an
      // empty string; text values "A" and "B" give a negative result.
      sourceBuilder.WriteLine( $"{"".PadLeft(context.CurrentIndentationAmount)}return String.CompareOrdinal( this, other );" );
			context.DecreaseTab();
			sourceBuilder.WriteLine( $"{"".PadLeft(context.CurrentIndentationAmount)}}}" );
			sourceBuilder.WriteLine();
			sourceBuilder.WriteLine( $"{"".PadLeft(context.CurrentIndentationAmount)}public static string GetDisplay( EnumerationEntity enumerationEntity, string displayProperty ) {{" );
			context.IncreaseTab();
			
      sourceBuilder.WriteLine( $"{"".PadLeft(context.CurrentIndentationAmount)}if( enumerationEntity == null ) {{" );
			context.IncreaseTab();
			sourceBuilder.WriteLine( $"{"".PadLeft(context.CurrentIndentationAmount)}return string.Empty;" );
			context.DecreaseTab();
			
      sourceBuilder.WriteLine( $"{"".PadLeft(context.CurrentIndentationAmount)}}}" );
			// The emitted line looks up a property by name on the entity's runtime type and
			// returns its value as text.
			sourceBuilder.WriteLine( $"{"".PadLeft(context.CurrentIndentationAmount)}return enumerationEntity.GetType().GetProperty( displayProperty ).GetValue( enumerationEntity ).ToString();" );
			context.DecreaseTab();
			
      sourceBuilder.WriteLine( $"{"".PadLeft(context.CurrentIndentationAmount)}}}" );
			// The two remaining closing braces end the class body and then the namespace, bringing
			// the indentation back to where the copy started.
			context.DecreaseTab();
			
      sourceBuilder.WriteLine( $"{"".PadLeft(context.CurrentIndentationAmount)}}}" );
			context.DecreaseTab();
			
      sourceBuilder.WriteLine( $"{"".PadLeft(context.CurrentIndentationAmount)}}}" );

			return sourceBuilder.ToString();
		}

	}
}
