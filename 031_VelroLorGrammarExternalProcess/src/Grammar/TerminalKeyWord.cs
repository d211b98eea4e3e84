/*
 * Holds the grammar's terminal tokens: punctuation named by its shape, and keywords whose value
 * equals their name, except Var, whose value is lowercase.
 */
namespace VelroLor.Grammar.ExternalProcess.Grammar
{
	public static class TerminalKeyWord
	{
		public const string CloseAngle = ">";
		public const string CloseParenthesis = ")";
		public const string Comma = ",";
		public const string EndExternalProcess = "EndExternalProcess";
		public const string EndExternalProcessInputs = "EndExternalProcessInputs";
		public const string EndExternalProcessOutputs = "EndExternalProcessOutputs";
		/// <summary>
		/// A constant named Equals hides the inherited object.Equals member name, so
		/// TerminalKeyWord.Equals resolves to this string.
		/// </summary>
		public const string Equals = "=";
		public const string ExternalProcess = "ExternalProcess";
		public const string ExternalProcessInputs = "ExternalProcessInputs";
		public const string ExternalProcessOutputs = "ExternalProcessOutputs";
		public const string Inputs = "Inputs";
		public const string List = "List";
		public const string OpenAngle = "<";
		public const string OpenParenthesis = "(";
		public const string Outputs = "Outputs";
		public const string Var = "var";
		public const string Uses = "Uses";
		public const string Result = "Result";
		public const string MapsTo = "MapsTo";
	}
}
