/*
 * Holds, as string constants, the literal text of the service-process language's keywords and
 * symbols. ServiceProcessTerminal turns them into grammar terms by passing them to ToTerm in its
 * Initialize method. Because they are const, their values are copied into each assembly that uses
 * them at compile time, so changing one requires rebuilding those callers.
 */
namespace VelroLor.Grammar.ServiceProcess.Grammar
{
	/// <summary>
	/// Terms
	/// </summary>

	public static class TerminalKeyWord
	{
		/// <summary>
		/// CloseAngle, OpenAngle and Equal are single characters, matched as symbols rather than
		/// words.
		/// </summary>
		public const string CloseAngle = ">";
		/// <summary>
		/// Each End constant's text equals its own name. For example, EndRestServiceProcess is the
		/// text EndRestServiceProcess, so the keyword that closes a block is the opener's text with
		/// End prepended.
		/// </summary>
		public const string EndRenravelRestServiceProcessContentInputs = "EndRenravelRestServiceProcessContentInputs";
		public const string EndRenravelRestServiceProcessFormInputs = "EndRenravelRestServiceProcessFormInputs";
		public const string EndRenravelRestServiceProcessHeaderInputs = "EndRenravelRestServiceProcessHeaderInputs";
		public const string EndRenravelRestServiceProcessOutputs = "EndRenravelRestServiceProcessOutputs";
		public const string EndRenravelRestServiceProcessPathInputs = "EndRenravelRestServiceProcessPathInputs";
		public const string EndRenravelRestServiceProcessQueryInputs = "EndRenravelRestServiceProcessQueryInputs";
		public const string EndRenravelRestServiceProcess = "EndRenravelRestServiceProcess";
		public const string EndRenravelSoapServiceProcessInputs = "EndRenravelSoapServiceProcessInputs";
		public const string EndRenravelSoapServiceProcessOutputs = "EndRenravelSoapServiceProcessOutputs";
		public const string EndRenravelSoapServiceProcess = "EndRenravelSoapServiceProcess";
		public const string EndRenravelGrpcServiceProcessInputs = "EndRenravelGrpcServiceProcessInputs";
		public const string EndRenravelGrpcServiceProcessOutputs = "EndRenravelGrpcServiceProcessOutputs";
		public const string EndRenravelGrpcServiceProcess = "EndRenravelGrpcServiceProcess";
		public const string EndRestServiceProcessContentInputs = "EndRestServiceProcessContentInputs";
		public const string EndRestServiceProcessFormInputs = "EndRestServiceProcessFormInputs";
		public const string EndRestServiceProcessHeaderInputs = "EndRestServiceProcessHeaderInputs";
		public const string EndRestServiceProcessOutputs = "EndRestServiceProcessOutputs";
		public const string EndRestServiceProcessPathInputs = "EndRestServiceProcessPathInputs";
		public const string EndRestServiceProcessQueryInputs = "EndRestServiceProcessQueryInputs";
		public const string EndRestServiceProcess = "EndRestServiceProcess";
		public const string EndSoapServiceProcessInputs = "EndSoapServiceProcessInputs";
		public const string EndSoapServiceProcessOutputs = "EndSoapServiceProcessOutputs";
		public const string EndSoapServiceProcess = "EndSoapServiceProcess";
		public const string EndGrpcServiceProcessInputs = "EndGrpcServiceProcessInputs";
		public const string EndGrpcServiceProcessOutputs = "EndGrpcServiceProcessOutputs";
		public const string EndGrpcServiceProcess = "EndGrpcServiceProcess";
		public const string Equal = "=";
		/// <summary>
		/// The Renravel constants mirror the plain Rest, Soap and Grpc set with Renravel prefixed:
		/// RenravelSoapServiceProcessInputs has the same role as SoapServiceProcessInputs, in the
		/// Renravel form.
		/// </summary>
		public const string RenravelRestServiceProcessContentInputs = "RenravelRestServiceProcessContentInputs";
		public const string RenravelRestServiceProcessFormInputs = "RenravelRestServiceProcessFormInputs";
		public const string RenravelRestServiceProcessHeaderInputs = "RenravelRestServiceProcessHeaderInputs";
		public const string RenravelRestServiceProcessOutputs = "RenravelRestServiceProcessOutputs";
		public const string RenravelRestServiceProcessPathInputs = "RenravelRestServiceProcessPathInputs";
		public const string RenravelRestServiceProcessQueryInputs = "RenravelRestServiceProcessQueryInputs";
		public const string RenravelRestServiceProcess = "RenravelRestServiceProcess";
		public const string RenravelSoapServiceProcessInputs = "RenravelSoapServiceProcessInputs";
		public const string RenravelSoapServiceProcessOutputs = "RenravelSoapServiceProcessOutputs";
		public const string RenravelSoapServiceProcess = "RenravelSoapServiceProcess";
		public const string RenravelGrpcServiceProcessInputs = "RenravelGrpcServiceProcessInputs";
		public const string RenravelGrpcServiceProcessOutputs = "RenravelGrpcServiceProcessOutputs";
		public const string RenravelGrpcServiceProcess = "RenravelGrpcServiceProcess";
		/// <summary>
		/// List is the word form that ServiceProcessTerminal binds next to OpenAngle and
		/// CloseAngle.
		/// </summary>
		public const string List = "List";
		public const string MapsTo = "MapsTo";
		public const string OpenAngle = "<";
		/// <summary>
		/// The six Rest section words each pair with an End constant above. Adding a section means
		/// adding both constants and both terms in ServiceProcessTerminal.
		/// </summary>
		public const string RestServiceProcessContentInputs = "RestServiceProcessContentInputs";
		public const string RestServiceProcessFormInputs = "RestServiceProcessFormInputs";
		public const string RestServiceProcessHeaderInputs = "RestServiceProcessHeaderInputs";
		public const string RestServiceProcessOutputs = "RestServiceProcessOutputs";
		public const string RestServiceProcessPathInputs = "RestServiceProcessPathInputs";
		public const string RestServiceProcessQueryInputs = "RestServiceProcessQueryInputs";
		public const string RestServiceProcess = "RestServiceProcess";
		public const string SoapServiceProcessInputs = "SoapServiceProcessInputs";
		public const string SoapServiceProcessOutputs = "SoapServiceProcessOutputs";
		public const string SoapServiceProcess = "SoapServiceProcess";
		public const string GrpcServiceProcessInputs = "GrpcServiceProcessInputs";
		public const string GrpcServiceProcessOutputs = "GrpcServiceProcessOutputs";
		public const string GrpcServiceProcess = "GrpcServiceProcess";
		/// <summary>
		/// Uses and MapsTo are plain words, not opener and End pairs.
		/// </summary>
		public const string Uses = "Uses";
		public const string Entity = "Entity";
		public const string View = "View";

		/// <summary>
		/// The security keywords are three opener and End pairs: RestSecurity, BasicSecurity and
		/// ApiKeySecurity.
		/// </summary>
		public const string RestSecurity = "RestSecurity";
		public const string EndRestSecurity = "EndRestSecurity";
		public const string BasicSecurity = "BasicSecurity";
		public const string EndBasicSecurity = "EndBasicSecurity";
		public const string ApiKeySecurity = "ApiKeySecurity";
		public const string EndApiKeySecurity = "EndApiKeySecurity";
		/// <summary>
		/// Basic, ApiKey, Header and Query are single words, kept apart from the longer block
		/// keywords that contain them.
		/// </summary>
		public const string Basic = "Basic";
		public const string ApiKey = "ApiKey";
		public const string Header = "Header";
		public const string Query = "Query";
		/// <summary>
		/// This is the only alphabetic constant whose text differs from its name. Its text is
		/// lowercase in while the name is capitalized, so the source keyword stays in whatever the
		/// constant is called.
		/// </summary>
		public const string In = "in";
	}
}
