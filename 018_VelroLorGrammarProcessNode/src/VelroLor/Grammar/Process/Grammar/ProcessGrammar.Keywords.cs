/*
 * Configures how Irony treats the process grammar's tokens and rules, as one part of a partial
 * grammar class. One method marks keyword texts as punctuation so they are left out of parse-tree
 * nodes. One marks words as reserved so they cannot be read as identifiers. One marks
 * non-terminals as transient so they are folded away. Each method is a parameterless private
 * wrapper around the Irony base method of the same name, which takes the names as a params list.
 * Keyword texts come either as literals or from the `Text` of terminals exposed by `Terminal`, and
 * non-terminals come from `NonTerminal`.
 */
#region

using VelroLor.Grammar.Common.Grammar;
using Irony.Parsing;

#endregion

namespace VelroLor.Grammar.Process.Grammar
{
	public partial class ProcessGrammar<TNonTerminal, TTerminal> : GrammarBase<TNonTerminal, TTerminal>
		where TNonTerminal : ProcessNonTerminal, new()
		where TTerminal : ProcessTerminal, new()
	{
		#region Private Methods

		private void MarkPunctuation()
		{
			// Irony drops punctuation key terms from the child lists of the parse-tree nodes it
			// builds. So keywords such as "ForEach", "In" or "EndProcessInputs" shape a statement
			// without adding a child that later tree handling must skip. Several of these texts
			// also appear in the reserved-word list below. "ExistQuery", "NotExistQuery",
			// "ComplexQuery" and "Create" are marked only here. Irony resolves each string to its
			// key term by text, so a keyword used in a rule under the same text is the one
			// affected.
			MarkPunctuation("var", "Data", "ExistQuery", "NotExistQuery", "ComplexQuery", "ForEach", "In",
			                "ProcessInputs", "EndProcessInputs", "ProcessOutputs", "EndProcessOutputs", "Create", "While",
			                "ReversalProcessOutputs", "EndReversalProcessOutputs");
		}

		private void MarkReservedWords()
		{
			// Each text becomes a reserved key term, so the scanner will not accept it as an
			// identifier. This keeps names like "true", "nothing", "Today" or "IsA" from being
			// declared as variables. Entries written as `Terminal.XTerm.Text` reserve whatever
			// text that terminal was built with, so renaming a terminal's text changes what is
			// reserved here. "Paging.PageNumber" and "Paging.PageSize" are reserved as whole
			// texts, dot included. The list mixes literals and terminal texts, and a keyword added
			// to the grammar that should not be an identifier must be added here too.
			MarkReservedWords(Terminal.ValidationResultHandlerTerm.Text,
			                  Terminal.InputsTerm.Text,
			                  Terminal.OutputsTerm.Text,
			                  "Event",
			                  Terminal.ListTerm.Text,
			                  "UiList",
			                  "ExecuteProcess",
			                  "ExecuteServiceProcess",
			                  "ExecuteEntityProcess",
			                  "EndProcess",
			                  "ForEach",
			                  Terminal.ForTerm.Text, Terminal.IterationsTerm.Text,
			                  Terminal.MergeTerm.Text,
			                  "var",
			                  "Data",
			                  "Lookup",
			                  "LookupArray",
			                  "In",
			                  "true",
			                  "false",
			                  "nothing",
			                  "ProcessInputs",
			                  "EndProcessInputs",
			                  "ProcessOutputs",
			                  "EndProcessOutputs",
			                  "ReversalProcessOutputs",
			                  "EndReversalProcessOutputs",
			                  "IntegerIncreasedBy",
			                  "IntegerDecreasedBy",
			                  "DecimalIncreasedBy",
			                  "DecimalDecreasedBy",
			                  "IntegerDividedBy",
			                  "IntegerMultipliedBy",
			                  "DecimalDividedBy",
			                  "DecimalMultipliedBy",
			                  "Today",
			                  "Now",
			                  "SystemDate",
			                  "LookupTypes",
			                  "ScheduleEvent",
			                  "ExecuteAllScheduledEvents",
			                  "IsA",
			                  "IsNotA",
			                  "IsMissing",
			                  "While",
			                  Terminal.ElseIfTerm.Text,
			                  Terminal.ElseTerm.Text,
			                  Terminal.IfTerm.Text,

			                  Terminal.IsEqualToTerm.Text,
			                  Terminal.IsNotEqualToTerm.Text,
			                  Terminal.IsGreaterThanTerm.Text,
			                  Terminal.IsLessThanTerm.Text,


			                  "TextIsEqualTo",
			                  "TextIsNotEqualTo",
			                  "TextIsGreaterThan",
			                  "TextIsLessThan",
			                  "TextIsGreaterThanOrEqualTo",
			                  "TextIsLessThanOrEqualTo",
			                  Terminal.IsGreaterThanOrEqualToTerm.Text,
			                  Terminal.IsLessThanOrEqualToTerm.Text,

			                  Terminal.ContainsTerm.Text,
			                  Terminal.NullSafeContainsTerm.Text,
			                  Terminal.StartsWithTerm.Text,
			                  Terminal.EndsWithTerm.Text,
			                  Terminal.ThenTerm.Text,
			                  Terminal.IsTrueTerm.Text,
			                  Terminal.IsFalseTerm.Text,
			                  Terminal.ConcatenateTerm.Text,
			                  "Left",
			                  "PassesLuhnCheck",
			                  Terminal.ConvertToUiStringTerm.Text,
			                  Terminal.ConvertToIdStringTerm.Text,
			                  Terminal.MakeChoiceBasedOnTerm.Text,
			                  Terminal.WhenValueIsTerm.Text,
			                  Terminal.OptionalIntegerTerm.Text,
			                  Terminal.OptionalDecimalTerm.Text,
			                  Terminal.OptionalDateTerm.Text,
			                  Terminal.MaximumNumberOfResultsTerm.Text,
			                  "Paging.PageNumber",
			                  "Paging.PageSize",
			                  Terminal.ShapeCommentTerm.Text,
			                  Terminal.AppSettingTerm.Text,
			                  Terminal.ExecuteExternalProcessTerm.Text,
			                  Terminal.ExecuteAsyncTerm.Text,
			                  Terminal.AddYearsTerm.Text,
			                  Terminal.SubtractYearsTerm.Text,
			                  Terminal.AddMonthsTerm.Text,
			                  Terminal.SubtractMonthsTerm.Text,
			                  Terminal.AddDaysTerm.Text,
			                  Terminal.SubtractDaysTerm.Text,
			                  Terminal.AddHoursTerm.Text,
			                  Terminal.SubtractHoursTerm.Text,
			                  Terminal.AddMinutesTerm.Text,
			                  Terminal.SubtractMinutesTerm.Text,
			                  Terminal.AddSecondsTerm.Text,
			                  Terminal.SubtractSecondsTerm.Text,
			                  Terminal.AddMillisecondsTerm.Text,
			                  Terminal.SubtractMillisecondsTerm.Text,
			                  Terminal.YearsBetweenTerm.Text,
			                  Terminal.MonthsBetweenTerm.Text,
			                  Terminal.WeeksBetweenTerm.Text,
			                  Terminal.DaysBetweenTerm.Text,
			                  Terminal.HoursBetweenTerm.Text,
			                  Terminal.MinutesBetweenTerm.Text);
		}

		private void MarkTransient()
		{
			// Irony removes a transient non-terminal's node from the parse tree and puts its
			// single child in its place. After this, grouping rules such as operator sets, method
			// families and statement kinds never show up as nodes themselves. Consumers of the
			// tree then see the specific alternative that matched. A listed rule whose match
			// leaves more than one non-punctuation child cannot be collapsed this way. Irony
			// reports an error in that case, so any rule added here should resolve to one child.
			MarkTransient(NonTerminal.InputAnnotation,
			              NonTerminal.ProcessAnnotation,
			              NonTerminal.ProcessStatement,
			              NonTerminal.DateMathMethod,
			              NonTerminal.DataLookupMethod,
			              NonTerminal.EventLookupMethod,
			              NonTerminal.ListLookupMethod,
			              NonTerminal.ListMethod,
			              NonTerminal.VariableType,
			              NonTerminal.DateMethod,
			              NonTerminal.TestMethod,
			              NonTerminal.BooleanOperator,
			              NonTerminal.BinaryExpressionOperator,
			              NonTerminal.BooleanMethod,
			              NonTerminal.InitializerMethodCall,
			              NonTerminal.OrderByDirection,
			              NonTerminal.DecimalMethod,
			              NonTerminal.IntegerMethod,
			              NonTerminal.OptionalInputAssignment,
			              NonTerminal.GenericListType,
			              NonTerminal.ExecuteAttachedProcess,
			              NonTerminal.ExecuteDerivedProcess,
			              NonTerminal.RetrieveHistoryMethod,
			              NonTerminal.EventReverseMethod,
			              NonTerminal.ValidationResultHandlerLine,
			              NonTerminal.ValidationMethod,
			              NonTerminal.ValidationResultMethod,
			              NonTerminal.EventDetailMethod,
			              NonTerminal.CaseInsensitiveCompare,
			              NonTerminal.EntityDeclarationType,
			              NonTerminal.CalendarMathMethod,
			              NonTerminal.DebugMethod,
			              NonTerminal.DebugParameterizedMethod,
			              NonTerminal.NullableCompareTypes,
			              NonTerminal.NullableCompareOperations,
			              NonTerminal.TextNullableCompareOperations,
			              NonTerminal.EntityFactoryParameterValue,
			              NonTerminal.EntityFactoryMethod,
			              NonTerminal.DynamicCreateMethod,
			              NonTerminal.RetrieveAppSettingParameters,
			              NonTerminal.RetrieveAppSettingMethods,
			              NonTerminal.ExecutionPriorityParameter,
			              NonTerminal.ConvertMethod,
			              NonTerminal.EncryptionMethod,
			              NonTerminal.TextMethod,
			              NonTerminal.RandomMethod,
			              NonTerminal.CopyMethod);
		}

		#endregion
	}
}
