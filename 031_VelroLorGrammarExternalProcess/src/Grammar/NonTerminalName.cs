/*
 * Names the external process grammar's nonterminal rules, and each string value is identical to
 * its identifier.
 */
namespace VelroLor.Grammar.ExternalProcess.Grammar
{
	public static class NonTerminalName
	{
		public const string external_process_definition = "external_process_definition";
		public const string external_process_declaration = "external_process_declaration";
		public const string external_process_body = "external_process_body";
		public const string qualified_name = "qualified_name";
		public const string qualified_name_segments = "qualified_name_segments";
		public const string qualified_name_segment = "qualified_name_segment";
		public const string generic_list = "generic_list";
		public const string uses_statements = "uses_statements";
		public const string uses_statement = "uses_statement";
		public const string external_process_inputs_declaration = "external_process_inputs_declaration";
		public const string external_process_outputs_declaration = "external_process_outputs_declaration";
		public const string variable_declarations = "variable_declarations";
		public const string variable_declaration = "variable_declaration";
		public const string variable_type = "variable_type";
		/// <summary>
		/// These last two are static fields rather than constants, so they can be reassigned at run
		/// time and cannot serve where a constant is required, such as a switch case label.
		/// </summary>
		public static string variable_assignments = "variable_assignments";
		public static string variable_assignment = "variable_assignment";
	}
}
