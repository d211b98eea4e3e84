/*
 * Defines the keyword and symbol terminals of an Irony grammar for service-process definitions,
 * together with the identifier terminal used for names. Each KeyTerm property is set in Initialize
 * by passing the literal of the same name from TerminalKeyWord to ToTerm. Until Initialize has
 * run, every property is null, so grammar rules that read these properties must be built
 * afterwards. CreateCSharpIdentifier is independent of the keywords and returns a new terminal on
 * each call.
 */
using Irony.Parsing;
using System.Collections.Generic;
using System.Globalization;

using VelroLor.Grammar.Common.Grammar;

namespace VelroLor.Grammar.ServiceProcess.Grammar
{
	public class ServiceProcessTerminal : TerminalBase
	{
		#region KeyTerm

		/// <summary>
		/// Each property holds the term for the TerminalKeyWord constant whose name is the property
		/// name without the Term suffix, for example CloseAngleTerm for CloseAngle.
		/// </summary>
		public KeyTerm CloseAngleTerm { get; set; }
		/// <summary>
		/// The Renravel forms cover the same sections as the plain forms: six Rest sections
		/// (content, form, header, path and query inputs, plus outputs), two Soap sections and two
		/// Grpc sections (inputs and outputs), each alongside its block keyword.
		/// </summary>
		public KeyTerm EndRenravelRestServiceProcessContentInputsTerm { get; set; }
		public KeyTerm EndRenravelRestServiceProcessFormInputsTerm { get; set; }
		public KeyTerm EndRenravelRestServiceProcessHeaderInputsTerm { get; set; }
		public KeyTerm EndRenravelRestServiceProcessOutputsTerm { get; set; }
		public KeyTerm EndRenravelRestServiceProcessPathInputsTerm { get; set; }
		public KeyTerm EndRenravelRestServiceProcessQueryInputsTerm { get; set; }
		public KeyTerm EndRenravelRestServiceProcessTerm { get; set; }
		public KeyTerm EndRenravelSoapServiceProcessInputsTerm { get; set; }
		public KeyTerm EndRenravelSoapServiceProcessOutputsTerm { get; set; }
		public KeyTerm EndRenravelSoapServiceProcessTerm { get; set; }
		public KeyTerm EndRenravelGrpcServiceProcessInputsTerm { get; set; }
		public KeyTerm EndRenravelGrpcServiceProcessOutputsTerm { get; set; }
		public KeyTerm EndRenravelGrpcServiceProcessTerm { get; set; }
		public KeyTerm EndRestServiceProcessContentInputsTerm { get; set; }
		public KeyTerm EndRestServiceProcessFormInputsTerm { get; set; }
		public KeyTerm EndRestServiceProcessHeaderInputsTerm { get; set; }
		public KeyTerm EndRestServiceProcessOutputsTerm { get; set; }
		public KeyTerm EndRestServiceProcessPathInputsTerm { get; set; }
		public KeyTerm EndRestServiceProcessQueryInputsTerm { get; set; }
		public KeyTerm EndRestServiceProcessTerm { get; set; }
		public KeyTerm EndSoapServiceProcessInputsTerm { get; set; }
		public KeyTerm EndSoapServiceProcessOutputsTerm { get; set; }
		public KeyTerm EndSoapServiceProcessTerm { get; set; }
		public KeyTerm EndGrpcServiceProcessInputsTerm { get; set; }
		public KeyTerm EndGrpcServiceProcessOutputsTerm { get; set; }
		public KeyTerm EndGrpcServiceProcessTerm { get; set; }
		/// <summary>
		/// Bound to the single character =, which is matched as a symbol rather than a word.
		/// </summary>
		public KeyTerm EqualTerm { get; set; }
		public KeyTerm RenravelGrpcServiceProcessInputsTerm { get; set; }
		public KeyTerm RenravelGrpcServiceProcessOutputsTerm { get; set; }
		public KeyTerm RenravelGrpcServiceProcessTerm { get; set; }
		public KeyTerm RenravelRestServiceProcessContentInputsTerm { get; set; }
		public KeyTerm RenravelRestServiceProcessFormInputsTerm { get; set; }
		public KeyTerm RenravelRestServiceProcessHeaderInputsTerm { get; set; }
		public KeyTerm RenravelRestServiceProcessOutputsTerm { get; set; }
		public KeyTerm RenravelRestServiceProcessPathInputsTerm { get; set; }
		public KeyTerm RenravelRestServiceProcessQueryInputsTerm { get; set; }
		public KeyTerm RenravelRestServiceProcessTerm { get; set; }
		public KeyTerm RenravelSoapServiceProcessInputsTerm { get; set; }
		public KeyTerm RenravelSoapServiceProcessOutputsTerm { get; set; }
		public KeyTerm RenravelSoapServiceProcessTerm { get; set; }
		public KeyTerm GrpcServiceProcessInputsTerm { get; set; }
		public KeyTerm GrpcServiceProcessOutputsTerm { get; set; }
		public KeyTerm GrpcServiceProcessTerm { get; set; }
		/// <summary>
		/// ListTerm, OpenAngleTerm and CloseAngleTerm bind the word List and the single characters
		/// &lt; and &gt;.
		/// </summary>
		public KeyTerm ListTerm { get; set; }
		/// <summary>
		/// Bound to the word MapsTo.
		/// </summary>
		public KeyTerm MapsToTerm { get; set; }
		public KeyTerm OpenAngleTerm { get; set; }
		public KeyTerm RestServiceProcessContentInputsTerm { get; set; }
		public KeyTerm RestServiceProcessFormInputsTerm { get; set; }
		public KeyTerm RestServiceProcessHeaderInputsTerm { get; set; }
		public KeyTerm RestServiceProcessOutputsTerm { get; set; }
		public KeyTerm RestServiceProcessPathInputsTerm { get; set; }
		public KeyTerm RestServiceProcessQueryInputsTerm { get; set; }
		public KeyTerm RestServiceProcessTerm { get; set; }
		public KeyTerm SoapServiceProcessInputsTerm { get; set; }
		public KeyTerm SoapServiceProcessOutputsTerm { get; set; }
		public KeyTerm SoapServiceProcessTerm { get; set; }
		/// <summary>
		/// Bound to the word Uses.
		/// </summary>
		public KeyTerm UsesTerm { get; set; }
		/// <summary>
		/// The security keywords come as three opener and End pairs: RestSecurity, BasicSecurity
		/// and ApiKeySecurity.
		/// </summary>
		public KeyTerm RestSecurityTerm { get; set; }
		public KeyTerm EndRestSecurityTerm { get; set; }
		public KeyTerm BasicSecurityTerm { get; set; }
		public KeyTerm EndBasicSecurityTerm { get; set; }
		public KeyTerm ApiKeySecurityTerm { get; set; }
		public KeyTerm EndApiKeySecurityTerm { get; set; }
		/// <summary>
		/// BasicTerm and ApiKeyTerm are bare words, separate literals from the BasicSecurity and
		/// ApiKeySecurity openers.
		/// </summary>
		public KeyTerm BasicTerm { get; set; }
		public KeyTerm ApiKeyTerm { get; set; }
		/// <summary>
		/// HeaderTerm and QueryTerm bind the bare words Header and Query, which are separate from
		/// the RestServiceProcessHeaderInputs and RestServiceProcessQueryInputs section keywords.
		/// </summary>
		public KeyTerm HeaderTerm { get; set; }
		public KeyTerm QueryTerm { get; set; }
		/// <summary>
		/// The only keyword bound to lowercase text, in; whether In also matches depends on the
		/// grammar's case setting.
		/// </summary>
		public KeyTerm InTerm { get; set; }

		#endregion KeyTerm

		/// <summary>
		/// Binds each keyword property to its literal text from TerminalKeyWord. Each opening block
		/// keyword (Rest, Soap, Grpc, their Renravel forms, and the security blocks) has a matching
		/// End keyword. Add a new block as a pair, or the grammar has no way to close it.
		/// </summary>
		public override void Initialize()
		{
			// The base setup runs before any keyword here is bound. A rule that is built before
			// this method finishes sees null for these properties.
			base.Initialize();

			// The assignments follow the declared property order. The one exception is near the
			// end, where ApiKey is bound before Basic; each line sets a different property from a
			// different constant.
			CloseAngleTerm= ToTerm(TerminalKeyWord.CloseAngle);
			// The Renravel End keywords close their sections one for one: for example,
			// EndRenravelRestServiceProcessPathInputs closes the block that
			// RenravelRestServiceProcessPathInputs opens.
			EndRenravelRestServiceProcessContentInputsTerm= ToTerm(TerminalKeyWord.EndRenravelRestServiceProcessContentInputs);
			EndRenravelRestServiceProcessFormInputsTerm= ToTerm(TerminalKeyWord.EndRenravelRestServiceProcessFormInputs);
			EndRenravelRestServiceProcessHeaderInputsTerm= ToTerm(TerminalKeyWord.EndRenravelRestServiceProcessHeaderInputs);
			EndRenravelRestServiceProcessOutputsTerm= ToTerm(TerminalKeyWord.EndRenravelRestServiceProcessOutputs);
			EndRenravelRestServiceProcessPathInputsTerm= ToTerm(TerminalKeyWord.EndRenravelRestServiceProcessPathInputs);
			EndRenravelRestServiceProcessQueryInputsTerm= ToTerm(TerminalKeyWord.EndRenravelRestServiceProcessQueryInputs);
			EndRenravelRestServiceProcessTerm= ToTerm(TerminalKeyWord.EndRenravelRestServiceProcess);
			EndRenravelSoapServiceProcessInputsTerm= ToTerm(TerminalKeyWord.EndRenravelSoapServiceProcessInputs);
			EndRenravelSoapServiceProcessOutputsTerm= ToTerm(TerminalKeyWord.EndRenravelSoapServiceProcessOutputs);
			EndRenravelSoapServiceProcessTerm= ToTerm(TerminalKeyWord.EndRenravelSoapServiceProcess);
			EndRenravelGrpcServiceProcessInputsTerm= ToTerm(TerminalKeyWord.EndRenravelGrpcServiceProcessInputs);
			EndRenravelGrpcServiceProcessOutputsTerm= ToTerm(TerminalKeyWord.EndRenravelGrpcServiceProcessOutputs);
			EndRenravelGrpcServiceProcessTerm= ToTerm(TerminalKeyWord.EndRenravelGrpcServiceProcess);
			EndRestServiceProcessContentInputsTerm= ToTerm(TerminalKeyWord.EndRestServiceProcessContentInputs);
			EndRestServiceProcessFormInputsTerm= ToTerm(TerminalKeyWord.EndRestServiceProcessFormInputs);
			EndRestServiceProcessHeaderInputsTerm= ToTerm(TerminalKeyWord.EndRestServiceProcessHeaderInputs);
			EndRestServiceProcessOutputsTerm= ToTerm(TerminalKeyWord.EndRestServiceProcessOutputs);
			EndRestServiceProcessPathInputsTerm= ToTerm(TerminalKeyWord.EndRestServiceProcessPathInputs);
			EndRestServiceProcessQueryInputsTerm= ToTerm(TerminalKeyWord.EndRestServiceProcessQueryInputs);
			EndRestServiceProcessTerm= ToTerm(TerminalKeyWord.EndRestServiceProcess);
			EndSoapServiceProcessInputsTerm= ToTerm(TerminalKeyWord.EndSoapServiceProcessInputs);
			EndSoapServiceProcessOutputsTerm= ToTerm(TerminalKeyWord.EndSoapServiceProcessOutputs);
			EndSoapServiceProcessTerm= ToTerm(TerminalKeyWord.EndSoapServiceProcess);
			EndGrpcServiceProcessInputsTerm= ToTerm(TerminalKeyWord.EndGrpcServiceProcessInputs);
			EndGrpcServiceProcessOutputsTerm= ToTerm(TerminalKeyWord.EndGrpcServiceProcessOutputs);
			EndGrpcServiceProcessTerm= ToTerm(TerminalKeyWord.EndGrpcServiceProcess);
			// Equal binds the symbol = rather than a word.
			EqualTerm = ToTerm(TerminalKeyWord.Equal);
			RenravelRestServiceProcessContentInputsTerm= ToTerm(TerminalKeyWord.RenravelRestServiceProcessContentInputs);
			RenravelRestServiceProcessFormInputsTerm= ToTerm(TerminalKeyWord.RenravelRestServiceProcessFormInputs);
			RenravelRestServiceProcessHeaderInputsTerm= ToTerm(TerminalKeyWord.RenravelRestServiceProcessHeaderInputs);
			RenravelRestServiceProcessOutputsTerm= ToTerm(TerminalKeyWord.RenravelRestServiceProcessOutputs);
			RenravelRestServiceProcessPathInputsTerm= ToTerm(TerminalKeyWord.RenravelRestServiceProcessPathInputs);
			RenravelRestServiceProcessQueryInputsTerm= ToTerm(TerminalKeyWord.RenravelRestServiceProcessQueryInputs);
			RenravelRestServiceProcessTerm= ToTerm(TerminalKeyWord.RenravelRestServiceProcess);
			RenravelSoapServiceProcessInputsTerm= ToTerm(TerminalKeyWord.RenravelSoapServiceProcessInputs);
			RenravelSoapServiceProcessOutputsTerm= ToTerm(TerminalKeyWord.RenravelSoapServiceProcessOutputs);
			RenravelSoapServiceProcessTerm= ToTerm(TerminalKeyWord.RenravelSoapServiceProcess);
			RenravelGrpcServiceProcessInputsTerm= ToTerm(TerminalKeyWord.RenravelGrpcServiceProcessInputs);
			RenravelGrpcServiceProcessOutputsTerm= ToTerm(TerminalKeyWord.RenravelGrpcServiceProcessOutputs);
			RenravelGrpcServiceProcessTerm= ToTerm(TerminalKeyWord.RenravelGrpcServiceProcess);
			// List binds a plain word, and OpenAngle below binds <, which is paired with the >
			// bound at the top of this method.
			ListTerm = ToTerm(TerminalKeyWord.List);
			MapsToTerm = ToTerm(TerminalKeyWord.MapsTo);
			OpenAngleTerm= ToTerm(TerminalKeyWord.OpenAngle);
			RestServiceProcessContentInputsTerm= ToTerm(TerminalKeyWord.RestServiceProcessContentInputs);
			RestServiceProcessFormInputsTerm= ToTerm(TerminalKeyWord.RestServiceProcessFormInputs);
			RestServiceProcessHeaderInputsTerm= ToTerm(TerminalKeyWord.RestServiceProcessHeaderInputs);
			RestServiceProcessOutputsTerm= ToTerm(TerminalKeyWord.RestServiceProcessOutputs);
			RestServiceProcessPathInputsTerm= ToTerm(TerminalKeyWord.RestServiceProcessPathInputs);
			RestServiceProcessQueryInputsTerm= ToTerm(TerminalKeyWord.RestServiceProcessQueryInputs);
			RestServiceProcessTerm= ToTerm(TerminalKeyWord.RestServiceProcess);
			SoapServiceProcessInputsTerm= ToTerm(TerminalKeyWord.SoapServiceProcessInputs);
			SoapServiceProcessOutputsTerm= ToTerm(TerminalKeyWord.SoapServiceProcessOutputs);
			SoapServiceProcessTerm= ToTerm(TerminalKeyWord.SoapServiceProcess);
			GrpcServiceProcessInputsTerm= ToTerm(TerminalKeyWord.GrpcServiceProcessInputs);
			GrpcServiceProcessOutputsTerm= ToTerm(TerminalKeyWord.GrpcServiceProcessOutputs);
			GrpcServiceProcessTerm= ToTerm(TerminalKeyWord.GrpcServiceProcess);
			// Uses, like MapsTo and List, is a single word and not one of the opener and End block
			// pairs.
			UsesTerm = ToTerm(TerminalKeyWord.Uses);
			// Each security opener is bound next to its End keyword so that the pairs stay
			// together.
			RestSecurityTerm = ToTerm(TerminalKeyWord.RestSecurity);
			EndRestSecurityTerm = ToTerm(TerminalKeyWord.EndRestSecurity);
			BasicSecurityTerm = ToTerm(TerminalKeyWord.BasicSecurity);
			EndBasicSecurityTerm = ToTerm(TerminalKeyWord.EndBasicSecurity);
			ApiKeySecurityTerm = ToTerm(TerminalKeyWord.ApiKeySecurity);
			EndApiKeySecurityTerm = ToTerm(TerminalKeyWord.EndApiKeySecurity);
			// ApiKey and Basic are bound in the reverse of their declaration order.
			ApiKeyTerm = ToTerm(TerminalKeyWord.ApiKey);
			BasicTerm = ToTerm(TerminalKeyWord.Basic);
			HeaderTerm = ToTerm(TerminalKeyWord.Header);
			QueryTerm = ToTerm(TerminalKeyWord.Query);
			// TerminalKeyWord.In has the lowercase text in, so the source must spell it that way
			// unless the grammar ignores case.
			InTerm = ToTerm(TerminalKeyWord.In);

		}

		/// <summary>
		/// Builds the terminal the grammar uses for names. Unicode escapes are allowed anywhere in
		/// a name, including its first character.
		/// </summary>
		public override IdentifierTerminal CreateCSharpIdentifier(string name)
		{
			// For simplicity, we approximate C# identifiers
			IdentifierTerminal cSharpIdentifier = new IdentifierTerminal(name, IdOptions.AllowsEscapes | IdOptions.CanStartWithEscape);
			// A leading @ marks the text as never a keyword, so @Uses is read as a name rather
			// than as the Uses keyword.
			cSharpIdentifier.AddPrefix("@", IdOptions.IsNotKeyword);
			// Letters of any case, modifier and other letters, and letter numbers may start a
			// name. Currency symbols and dash punctuation may also start one, so $total and -x
			// both begin names.
			cSharpIdentifier.StartCharCategories.AddRange(new UnicodeCategory[] {
					UnicodeCategory.UppercaseLetter, UnicodeCategory.LowercaseLetter, UnicodeCategory.TitlecaseLetter,UnicodeCategory.ModifierLetter
					, UnicodeCategory.OtherLetter, UnicodeCategory.LetterNumber
					, UnicodeCategory.CurrencySymbol
					, UnicodeCategory.DashPunctuation
					});
			// also add category of starting chars
			cSharpIdentifier.CharCategories.AddRange(cSharpIdentifier.StartCharCategories);
			//and identifier parts
			cSharpIdentifier.CharCategories.AddRange(new UnicodeCategory[] {
				UnicodeCategory.DecimalDigitNumber, UnicodeCategory.ConnectorPunctuation,
				UnicodeCategory.SpacingCombiningMark, UnicodeCategory.NonSpacingMark, UnicodeCategory.Format
			});
			// add chars to remove
			cSharpIdentifier.CharsToRemoveCategories.Add(UnicodeCategory.Format);
			// Digits, connector punctuation and combining marks may follow the first character but
			// not start a name. Format characters are accepted in a name but stripped from the
			// result, so a name typed as a, then a zero-width joiner, then b yields ab.
			return cSharpIdentifier;
		}
	}
}
