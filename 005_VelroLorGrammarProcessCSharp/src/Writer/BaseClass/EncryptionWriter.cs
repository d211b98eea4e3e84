/*
 * Generates the source text of a static Encryption utility class for the target project and writes
 * it into the project's Utility folder. OutputClass fixes the output path and hands the context to
 * GenerateSource, which emits the class line by line into a StringWriter and returns the text for
 * FileWriter. The indentation of every emitted line comes from the context's
 * CurrentIndentationAmount. GenerateSource changes that value through IncreaseTab and DecreaseTab
 * as it writes, so an increase follows each opening brace and a decrease comes before each closing
 * brace. The identity alias and the body of DecodeIdentity are shaped by the settings in the
 * context's IdentityToken.
 */
#region

using System.IO;
using VelroLor.Grammar.Common.Extensions;
using VelroLor.Grammar.Common.Utility;

#endregion

namespace VelroLor.Grammar.Process.CSharp.Writer.BaseClass {
	/// <summary>
	/// Holds no state of its own. Both members are static, and all per-run data, including the
	/// changing indentation level, lives in the SourceCodeContext passed in.
	/// </summary>
	public class EncryptionWriter {
		#region Methods

		/// <summary>
		/// The path is built by concatenating with literal backslashes. For OutputPath "out" and
		/// ProjectName "Shop", the file is out\Library\Shop\Utility\Encryption.cs.
		/// </summary>
		public static void OutputClass( SourceCodeContext sourceCodeContext ) {
			string filePath = sourceCodeContext.OutputPath + "\\Library\\" + sourceCodeContext.Project.ProjectName + "\\Utility\\Encryption.cs";
			string sourceCode = GenerateSource( sourceCodeContext );
			FileWriter.Write( filePath, sourceCode );
		}

		/// <summary>
		/// Each IncreaseTab in this method is paired with a DecreaseTab before it returns, for the
		/// namespace, class, method, if and try/catch levels. The net tab change across the whole
		/// method is therefore zero.
		/// </summary>
		private static string GenerateSource( SourceCodeContext sourceCodeContext ) {
			var stringWriter = new StringWriter();

			// Each emitted line is prefixed by padding an empty string to CurrentIndentationAmount
			// spaces. The using directives take whatever level the context held on entry.
			stringWriter.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "using System;" );
			stringWriter.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "using VelroLor.Core.CustomException;" );
			stringWriter.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "using VelroLor.Core.Utility;" );
			// {0} is replaced with the project name, so for project Shop this emits "using
			// Shop.CustomException;".
			stringWriter.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "using {0}.CustomException;", sourceCodeContext.Project.ProjectName );
			stringWriter.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "using {0}.Model;", sourceCodeContext.Project.ProjectName );
			stringWriter.WriteLine();

			// This call passes an argument, so WriteLine treats the text as a format string and
			// "{{" becomes one brace. A literal brace on a line with no arguments, such as the
			// class header, must stay single.
			stringWriter.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "namespace {0}.Utility {{", sourceCodeContext.Project.ProjectName );
			// From here on, lines are one level deeper, so the alias and the class sit inside the
			// namespace block.
			sourceCodeContext.IncreaseTab();

			// Chooses which qualified name the project's User alias points at: DataTransfer uses
			// the data transfer name and Entity uses the model name. The match is exact, and any
			// other ModelType writes no alias line.
			switch ( sourceCodeContext.IdentityToken.ModelType ) {
				case "DataTransfer":
					// For project Shop this yields "using ShopUser = <qualified name>;".
					// DecodeIdentity returns and constructs this same type.
					stringWriter.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "using {0}User = {1};", sourceCodeContext.Project.ProjectName, sourceCodeContext.IdentityToken.QualifiedName.DataTransferSpecificQualifiedName );
					break;
				case "Entity":
					stringWriter.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "using {0}User = {1};", sourceCodeContext.Project.ProjectName, sourceCodeContext.IdentityToken.QualifiedName.ModelSpecificQualifiedName );
					break;
			}

			stringWriter.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
			stringWriter.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// The encryption." );
			stringWriter.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
			stringWriter.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "public class Encryption {" );
			sourceCodeContext.IncreaseTab();

			stringWriter.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
			stringWriter.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// The encode." );
			stringWriter.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
			stringWriter.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// <param name=\"value\">" );
			stringWriter.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// The value." );
			stringWriter.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// </param>" );
			stringWriter.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// <returns>" );
			stringWriter.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// The <see cref=\"string\"/>." );
			stringWriter.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// </returns>" );
			// The emitted Encode maps null or empty input to string.Empty and only passes other
			// values to Cryptographer.EncryptValue.
			stringWriter.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "public static string Encode( string value ) {" );
			sourceCodeContext.IncreaseTab();

			stringWriter.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "return string.IsNullOrEmpty( value ) ? string.Empty : Cryptographer.EncryptValue( value );" );

			// DecreaseTab runs before the closing brace is written, so the brace lines up with the
			// method header and not with the body.
			sourceCodeContext.DecreaseTab();
			stringWriter.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "}" );

			stringWriter.WriteLine();

			stringWriter.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
			stringWriter.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// The decode." );
			stringWriter.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
			stringWriter.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// <param name=\"value\">" );
			stringWriter.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// The value." );
			stringWriter.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// </param>" );
			stringWriter.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// <returns>" );
			stringWriter.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// The <see cref=\"string\"/>." );
			stringWriter.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// </returns>" );
			stringWriter.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "public static string Decode( string value ) {" );
			sourceCodeContext.IncreaseTab();

			// Decode mirrors Encode, so a null or empty value comes back as string.Empty without
			// reaching DecryptValue.
			stringWriter.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "return string.IsNullOrEmpty( value ) ? string.Empty : Cryptographer.DecryptValue( value );" );

			sourceCodeContext.DecreaseTab();
			stringWriter.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "}" );

			stringWriter.WriteLine();

			stringWriter.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
			stringWriter.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// The encode identity." );
			stringWriter.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
			stringWriter.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// <param name=\"baseEntity\">" );
			stringWriter.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// The base entity." );
			stringWriter.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// </param>" );
			stringWriter.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// <returns>" );
			stringWriter.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// The <see cref=\"string\"/>." );
			stringWriter.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// </returns>" );
			stringWriter.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "public static string EncodeIdentity( BaseEntity baseEntity ) {" );
			sourceCodeContext.IncreaseTab();

			// The emitted overload returns null for a null entity and otherwise encrypts the
			// entity's primary key value with TimeAwareCryptographer.
			stringWriter.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "return baseEntity == null ? null : TimeAwareCryptographer.Encrypt( baseEntity.GetPrimaryKeyIdValue() );" );

			sourceCodeContext.DecreaseTab();
			stringWriter.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "}" );

			stringWriter.WriteLine();

			stringWriter.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
			stringWriter.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// The encode identity." );
			stringWriter.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
			stringWriter.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// <param name=\"value\">" );
			stringWriter.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// The value." );
			stringWriter.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// </param>" );
			stringWriter.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// <returns>" );
			stringWriter.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// The <see cref=\"string\"/>." );
			stringWriter.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// </returns>" );
			stringWriter.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "public static string EncodeIdentity( string value ) {" );
			sourceCodeContext.IncreaseTab();

			// Unlike Encode, this emitted overload returns null rather than string.Empty for null
			// or empty input.
			stringWriter.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "return string.IsNullOrEmpty( value ) ? null : TimeAwareCryptographer.Encrypt( value );" );

			sourceCodeContext.DecreaseTab();
			stringWriter.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "}" );

			stringWriter.WriteLine();

			stringWriter.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
			stringWriter.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// The encode identity." );
			stringWriter.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
			stringWriter.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// <param name=\"value\">" );
			stringWriter.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// The value." );
			stringWriter.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// </param>" );
			stringWriter.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// <returns>" );
			stringWriter.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// The <see cref=\"string\"/>." );
			stringWriter.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// </returns>" );
			stringWriter.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "public static string EncodeIdentity( int? value ) {" );
			sourceCodeContext.IncreaseTab();

			// For the nullable int, null gives null and otherwise the unwrapped Value is
			// encrypted. All three EncodeIdentity overloads thus return null for missing input.
			stringWriter.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "return value == null ? null : TimeAwareCryptographer.Encrypt( value.Value );" );

			sourceCodeContext.DecreaseTab();
			stringWriter.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "}" );

			stringWriter.WriteLine();

			stringWriter.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
			stringWriter.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// The decode identity." );
			stringWriter.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
			stringWriter.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// <param name=\"identityToken\">" );
			stringWriter.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// The identity token." );
			stringWriter.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// </param>" );
			stringWriter.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// <returns>" );
			stringWriter.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// The <see cref=\"{0}User\"/>." , sourceCodeContext.Project.ProjectName );
			stringWriter.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// </returns>" );
			// The return type is the alias from the switch above, so for project Shop the header
			// reads "public static ShopUser DecodeIdentity( string identityToken ) {". The brace
			// is doubled because this line is formatted.
			stringWriter.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "public static {0}User DecodeIdentity( string identityToken ) {{" , sourceCodeContext.Project.ProjectName );
			sourceCodeContext.IncreaseTab();

			// With no UniqueIdentifierType, the emitted body is only a note and "return null;",
			// and none of the load behavior settings are consulted.
			if ( sourceCodeContext.IdentityToken.UniqueIdentifierType.IsEmpty() ) {
				stringWriter.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "// Unique Identifier Type was not specified." );
				stringWriter.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "return null;" );
			} else {
				// The local's type is the configured identifier type after it passes through
				// SyntaxReplacer.PerformKeywordReplacements. The switch below still compares the
				// value before replacement.
				stringWriter.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "{0} currentUserProperty;" , SyntaxReplacer.PerformKeywordReplacements( sourceCodeContext.IdentityToken.UniqueIdentifierType ) );

				stringWriter.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "try {" );
				sourceCodeContext.IncreaseTab();
				{
					// Only "Text" and "Integer" emit an assignment, calling DecryptString or
					// DecryptInteger. The comparison is exact and case-sensitive, and any other
					// value leaves the emitted try block empty.
					switch ( sourceCodeContext.IdentityToken.UniqueIdentifierType ) {
						case "Text":
							stringWriter.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "currentUserProperty = TimeAwareCryptographer.DecryptString( identityToken );" );
							break;
						case "Integer":
							stringWriter.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "currentUserProperty = TimeAwareCryptographer.DecryptInteger( identityToken );" );
							break;
					}
				}
				sourceCodeContext.DecreaseTab();
				stringWriter.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "}" );
				// In the emitted code, any exception from decryption is rethrown as
				// IdentityTokenException with the original as its inner exception, so callers see
				// one exception type for a token that cannot be decrypted.
				stringWriter.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "catch ( Exception exception ) {" );
				sourceCodeContext.IncreaseTab();
				{
					stringWriter.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "throw new IdentityTokenException( \"Error decrypting session token\", exception );" );
				}
				sourceCodeContext.DecreaseTab();
				stringWriter.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "}" );

				// Without a LoadBehavior, the emitted method still decrypts the token, so it can
				// still throw, but it then returns null without loading anything.
				if ( sourceCodeContext.IdentityToken.LoadBehavior.IsEmpty() ) {
					stringWriter.WriteLine();
					stringWriter.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "// Load Behavior was not specified." );
					stringWriter.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "return null;" );
				} else {
					// Emits construction of the alias type and reads the member named by the load
					// behavior's GetProcessSpecificName. For project Shop and a member name P,
					// this reads "var process = new ShopUser().P;".
					stringWriter.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "var process = new {0}User().{1};" , sourceCodeContext.Project.ProjectName , sourceCodeContext.IdentityToken.LoadBehavior.GetProcessSpecificName() );
					// When no input name is given, only a note is emitted, and the process runs
					// without the decrypted identifier being passed to it.
					if ( sourceCodeContext.IdentityToken.LoadBehaviorInput.IsEmpty() ) {
						stringWriter.WriteLine();
						stringWriter.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "// Load Behavior Input was not specified." );
					} else {
						// Assigns the decrypted identifier to the named input property, so that
						// property must accept the type declared from UniqueIdentifierType.
						stringWriter.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "process.Inputs.{0} = currentUserProperty;" , sourceCodeContext.IdentityToken.LoadBehaviorInput );
					}

					// StartProcessing is emitted inside try so that validation failures from the
					// process can be turned into an authorization error below.
					stringWriter.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "try {" );
					sourceCodeContext.IncreaseTab();
					{
						stringWriter.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "process.StartProcessing();" );
					}
					sourceCodeContext.DecreaseTab();
					stringWriter.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "}" );

					stringWriter.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "catch ( ValidationResultException validationResultException ) {" );
					sourceCodeContext.IncreaseTab();
					{
						// In the emitted catch, a ValidationResultException whose ContainsError is
						// true is logged through the project's logger and replaced by an
						// AuthorizationException that names the behavior. When ContainsError is
						// false, the exception is swallowed and control goes on to the return
						// below.
						stringWriter.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "if ( validationResultException.ContainsError() ) {" );
						sourceCodeContext.IncreaseTab();
						{
							stringWriter.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "{0}Logger.LogValidationResults( process.Outputs.Validations );" , sourceCodeContext.Project.ProjectName );
							stringWriter.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "throw new AuthorizationException( AuthorizationExceptionType.EntityBehavior, \"Processing {0} resulted in an error\" );" , sourceCodeContext.IdentityToken.LoadBehavior.GetProcessSpecificName() );
						}
						sourceCodeContext.DecreaseTab();
						stringWriter.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "}" );
					}
					sourceCodeContext.DecreaseTab();
					stringWriter.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "}" );

					// With no output name, the process still runs, but the emitted method returns
					// null instead of a loaded object.
					if ( sourceCodeContext.IdentityToken.LoadBehaviorOutput.IsEmpty() ) {
						stringWriter.WriteLine();
						stringWriter.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "// Load Behavior Output was not specified." );
						stringWriter.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "return null;" );
					} else {
						// Returns the named output property of the process, which must be
						// assignable to the alias return type.
						stringWriter.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "return process.Outputs.{0};" , sourceCodeContext.IdentityToken.LoadBehaviorOutput );
					}
				}
			}

			// Closes DecodeIdentity. All three configuration branches reach this point, and each
			// leaves the tab level at the method body, so this single decrease lines the brace up
			// with the header.
			sourceCodeContext.DecreaseTab();
			stringWriter.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "}" );

			stringWriter.WriteLine();

			stringWriter.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
			stringWriter.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// The encrypt model." );
			stringWriter.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
			stringWriter.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// <param name=\"objectToEncrypt\">" );
			stringWriter.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// The <see langword=\"object\"/> to encrypt." );
			stringWriter.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// </param>" );
			stringWriter.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// <returns>" );
			stringWriter.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// The <see cref=\"string\"/>." );
			stringWriter.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// </returns>" );
			stringWriter.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "public static string EncryptModel( object objectToEncrypt ) {" );
			sourceCodeContext.IncreaseTab();

			// The emitted EncryptModel returns null for a null argument before any type check or
			// reflection is attempted.
			stringWriter.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "if ( objectToEncrypt == null ) {" );
			sourceCodeContext.IncreaseTab();
			{
				stringWriter.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "return null;" );
			}
			sourceCodeContext.DecreaseTab();
			stringWriter.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "}" );

			stringWriter.WriteLine();
			
			stringWriter.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "// Check if the object is a base entity" );
			// A BaseEntity supplies its id through GetPrimaryKeyIdValue. Any other object has a
			// property named "Id" read by ReflectionHelper, and the value is converted with
			// Convert.ToInt32.
			stringWriter.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "var baseEntity = objectToEncrypt as BaseEntity;" );
			stringWriter.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "var id = baseEntity == null ? Convert.ToInt32( ReflectionHelper.GetPropertyValue( objectToEncrypt, \"Id\" ) ) : baseEntity.GetPrimaryKeyIdValue();" );

			stringWriter.WriteLine();
			
			// The id is encrypted together with DateTime.Now, taken when the emitted method runs,
			// using DateTimeAwareCryptographer rather than the TimeAwareCryptographer that the
			// identity methods use.
			stringWriter.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "return DateTimeAwareCryptographer.Encrypt( id, DateTime.Now );" );

			sourceCodeContext.DecreaseTab();
			stringWriter.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "}" );

			// Closes the Encryption class and then, below, the namespace. These two decreases undo
			// the increases made after the namespace and class headers.
			sourceCodeContext.DecreaseTab();
			stringWriter.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "}" );

			sourceCodeContext.DecreaseTab();
			stringWriter.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "}" );

			// Returns the accumulated text. OutputClass writes it to disk; this method touches no
			// file.
			return stringWriter.ToString();
		}
		#endregion
	}
}
