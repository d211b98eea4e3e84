/*
 * Defines an Irony grammar for entity definition text. A source holds zero or more Entity or
 * ReadOnlyEntity blocks, each with a qualified name and a body of lines. A body can hold typed
 * variables, nested child, derived and list entities, data values, and process or enumeration
 * maps. EntityNonTerminal creates the named non-terminals and binds most of them to an AST node
 * class, while EntityTerminal adds the keyword and literal terminals. The generic grammar
 * constructor works on those two sets: it flags punctuation, reserved words and transient nodes,
 * wires every production, and sets the root last.
 */
using Irony.Parsing;
using VelroLor.Grammar.Common.Grammar;
using VelroLor.Grammar.Entity.Node;

namespace VelroLor.Grammar.Entity.Grammar
{
	/// <summary>
	/// Irony reads this attribute as the language name, version and description metadata.
	/// </summary>
	[Language("VelroLor.Grammar.Entity", "1.0", "VelroLor Entity Grammar")]
	public class EntityGrammar<TNonTerminal, TTerminal> : GrammarBase<TNonTerminal, TTerminal>
		where TNonTerminal : EntityNonTerminal, new()
		where TTerminal : EntityTerminal, new()
	{
		public EntityGrammar() : base()
		{
			// The marking helpers run before the rules are wired. They work on term texts and the
			// non-terminal objects, and these already exist once the base constructor has run.
			this.MarkPunctuation();
			this.MarkReservedWords();
			this.MarkTransient();

			//Define Rules
			NonTerminal.EntityDefinition.Rule = this.MakeStarRule(NonTerminal.EntityDefinition, null, NonTerminal.EntityType);
			// Both entity forms share one alternative. Because EntityType is transient, the tree
			// shows the declaration node directly.
			NonTerminal.EntityType.Rule = NonTerminal.EntityDeclaration | NonTerminal.ReadOnlyEntityDeclaration;
			// A read-only entity carries a query literal instead of a description comment, and its
			// body only accepts variable declarations.
			NonTerminal.ReadOnlyEntityDeclaration.Rule = ToTerm("ReadOnlyEntity") + NonTerminal.QualifiedName + Terminal.QueryStringLiteral + NonTerminal.ReadOnlyEntityDeclarationBody + ToTerm("EndReadOnlyEntity");
			NonTerminal.ReadOnlyEntityDeclarationBody.Rule = this.MakeStarRule(NonTerminal.ReadOnlyEntityDeclarationBody, null, NonTerminal.ReadOnlyDeclarationLine);
			NonTerminal.ReadOnlyDeclarationLine.Rule = NonTerminal.VariableDeclaration;
			// Example: "Entity A.B // EntityDescription: text" followed by lines and "EndEntity"
			// parses a name, an optional comment and a body of zero or more lines.
			NonTerminal.EntityDeclaration.Rule = ToTerm("Entity") + NonTerminal.QualifiedName + NonTerminal.EntityDescriptionComment + NonTerminal.EntityDeclarationBody + ToTerm("EndEntity");
			NonTerminal.EntityDeclarationBody.Rule = this.MakeStarRule(NonTerminal.EntityDeclarationBody, null, NonTerminal.EntityDeclarationLine);
			// These are the line kinds a body may contain. Child, derived and child-list entities
			// recurse back into EntityDeclarationBody, so nesting has no fixed depth.
			NonTerminal.EntityDeclarationLine.Rule = NonTerminal.BaseProcessMap
				| NonTerminal.DerivedProcessMap
				| NonTerminal.ProcessMap
				| NonTerminal.EnumerationEntityMap
				| NonTerminal.DerivedEnumerationEntityMap
				| NonTerminal.VariableDeclaration
				| NonTerminal.ChangeTypeVariableDeclaration
				| NonTerminal.ChildEntityDeclaration
				| NonTerminal.ChildEntityListDeclaration
				| NonTerminal.DataValuesDeclaration
				| NonTerminal.DerivedEntityDeclaration
				| NonTerminal.EntityListDeclaration;
			// The + operator binds tighter than |, so the comment is either the description marker
			// plus free text, or nothing at all.
			NonTerminal.EntityDescriptionComment.Rule = Terminal.EntityDescriptionTerm + Terminal.FreeTextLiteral | Empty;
			NonTerminal.DerivedEntityDeclaration.Rule = ToTerm("DerivedEntity") + NonTerminal.QualifiedName + NonTerminal.EntityDescriptionComment + NonTerminal.EntityDeclarationBody + ToTerm("EndDerivedEntity");
			NonTerminal.ChildEntityDeclaration.Rule = ToTerm("ChildEntity") + NonTerminal.QualifiedName + Terminal.Identifier + NonTerminal.EntityDescriptionComment + NonTerminal.EntityDeclarationBody + ToTerm("EndChildEntity");
			// The element type sits between the "<" and ">" terms, followed by the member
			// identifier. Unlike EntityList, a child list also has its own body.
			NonTerminal.ChildEntityListDeclaration.Rule = ToTerm("ChildEntityList") + ToTerm("<") + NonTerminal.QualifiedName + ToTerm(">") + Terminal.Identifier + NonTerminal.EntityDescriptionComment + NonTerminal.EntityDeclarationBody + ToTerm("EndChildEntityList");
			NonTerminal.EntityListDeclaration.Rule = ToTerm("EntityList") + ToTerm("<") + NonTerminal.QualifiedName + ToTerm(">") + Terminal.Identifier;
			NonTerminal.DataValuesDeclaration.Rule = ToTerm("DataValues") + NonTerminal.DataValuesDeclarationBody + ToTerm("EndDataValues");
			NonTerminal.DataValuesDeclarationBody.Rule = this.MakeStarRule(NonTerminal.DataValuesDeclarationBody, null, NonTerminal.ValueAssignmentDeclaration);
			// A DataValue block holds zero or more lines and is closed by the EndDataValue
			// keyword. Its body may be empty.
			NonTerminal.ValueAssignmentDeclaration.Rule = Terminal.DataValue + NonTerminal.ValueAssignmentDeclarationBody + Terminal.EndDataValue;
			NonTerminal.ValueAssignmentDeclarationBody.Rule = this.MakeStarRule(NonTerminal.ValueAssignmentDeclarationBody, null, NonTerminal.ValueAssignmentDeclarationLine);
			// An assignment takes either a string or a number. A line can also be a process map or
			// an enumeration map, so those rules are reused inside data values.
			NonTerminal.ValueAssignmentDeclarationLine.Rule = (Terminal.Identifier + ToTerm("=") + Terminal.StringLiteral) | (Terminal.Identifier + ToTerm("=") + Terminal.Number) | NonTerminal.ProcessMap | NonTerminal.EnumerationEntityMap;
			NonTerminal.BaseProcessMap.Rule = ToTerm("BaseProcessMap") + Terminal.Identifier + Terminal.ToProcess + NonTerminal.QualifiedName + ToTerm("RootProcess") + NonTerminal.QualifiedName;
			NonTerminal.DerivedProcessMap.Rule = ToTerm("DerivedProcessMap") + Terminal.Identifier + Terminal.FromProcess + NonTerminal.QualifiedName + Terminal.ToProcess + NonTerminal.QualifiedName + ToTerm("RootProcess") + NonTerminal.QualifiedName;
			NonTerminal.ProcessMap.Rule = ToTerm("ProcessMap") + Terminal.Identifier + Terminal.ToProcess + NonTerminal.QualifiedName + ToTerm("RootProcess") + NonTerminal.QualifiedName;
			NonTerminal.DerivedEnumerationEntityMap.Rule = ToTerm("DerivedEnumerationEntityMap") + Terminal.Identifier + ToTerm("Returns") + NonTerminal.QualifiedName;
			NonTerminal.EnumerationEntityMap.Rule = ToTerm("EnumerationEntityMap") + Terminal.Identifier + ToTerm("Returns") + NonTerminal.QualifiedName;
			// ChangeType takes one type name and two identifiers. ChangeListItemType takes two
			// qualified names before the same two identifiers.
			NonTerminal.ChangeTypeVariableDeclaration.Rule = (ToTerm("ChangeType") + NonTerminal.QualifiedName + Terminal.Identifier + Terminal.Identifier) 
				| (ToTerm("ChangeListItemType") + NonTerminal.QualifiedName + NonTerminal.QualifiedName + Terminal.Identifier + Terminal.Identifier);
			// A variable is a type name, an identifier and an optional "Default = literal" tail.
			NonTerminal.VariableDeclaration.Rule = NonTerminal.QualifiedName + Terminal.Identifier + NonTerminal.DefaultValueAssignment;
			// Example: "Default = 5" yields the Default term, the equals term and an
			// InitializerValue holding the literal. If the tail is left out, the Empty branch
			// applies.
			NonTerminal.DefaultValueAssignment.Rule = Terminal.DefaultTerm + Terminal.EqualTerm + NonTerminal.InitializerValue | Empty;
			NonTerminal.InitializerValue.Rule = NonTerminal.Literal;

			// Parsing starts at EntityDefinition. Since that is a star rule, input with no
			// entities still parses.
			this.Root = NonTerminal.EntityDefinition;
		}

		private void MarkPunctuation()
		{
			// Irony leaves punctuation terms out of the child nodes it builds, so AST nodes see
			// only the meaningful parts of a match.
			this.MarkPunctuation("Entity", "EndEntity", "ChildEntity", "EndChildEntity", "ChildEntityList", "EndChildEntityList",
				"DataValues", "EndDataValues", "List", "DerivedEntity", "EndDerivedEntity", "BaseProcess", "RootProcess", "Returns",
				"EntityList");
		}

		private void MarkReservedWords()
		{
			// Reserved words cannot lex as identifiers. The DataValue, EndDataValue, FromProcess
			// and ToProcess texts are read from the terminal objects, so this list follows their
			// spelling.
			this.MarkReservedWords(
					"Entity", 
					"EndEntity", 
					"ChildEntity", 
					"EndChildEntity", 
					"ChildEntityList", 
					"EndChildEntityList",
					"DataValues", 
					"EndDataValues", 
					Terminal.DataValue.Text, 
					Terminal.EndDataValue.Text, 
					"List", 
					"DerivedEntity", 
					"EndDerivedEntity", 
					"BaseProcess", 
					"BaseProcessMap",
					"DerivedProcessMap",
					"ProcessMap",
					Terminal.FromProcess.Text,
					Terminal.ToProcess.Text, 
					"RootProcess", 
					"EnumerationEntityMap", 
					"Returns",
					"EntityList"
				);
		}

		private void MarkTransient()
		{
			// These four non-terminals have no AST node type. Marking them transient lets Irony
			// replace each with its single child.
			this.MarkTransient(
				NonTerminal.EntityDeclarationLine,
				NonTerminal.VariableType,
				NonTerminal.EntityType,
				NonTerminal.ReadOnlyDeclarationLine);
		}
	}

	/// <summary>
	/// Holds every non-terminal object the grammar uses. Most are created with an AST node type, so
	/// parsing yields typed nodes.
	/// </summary>
	public class EntityNonTerminal : NonTerminalBase
	{
		public NonTerminal EntityDefinition { get; set; }

		public NonTerminal EntityType { get; set; }

		public NonTerminal EntityDeclaration { get; set; }

		public NonTerminal EntityDeclarationBody { get; set; }

		public NonTerminal EntityDeclarationLine { get; set; }

		public NonTerminal DerivedEntityDeclaration { get; set; }

		public NonTerminal ChildEntityDeclaration { get; set; }

		public NonTerminal ChildEntityListDeclaration { get; set; }

		public NonTerminal EntityListDeclaration { get; set; }

		public NonTerminal ReadOnlyEntityDeclaration { get; set; }

		public NonTerminal ReadOnlyEntityDeclarationBody { get; set; }

		public NonTerminal ReadOnlyDeclarationLine { get; set; }

		public NonTerminal EntityDescriptionComment { get; set; }

		public NonTerminal DataValuesDeclaration { get; set; }

		public NonTerminal DataValuesDeclarationBody { get; set; }

		public NonTerminal ValueAssignmentDeclaration { get; set; }

		public NonTerminal ValueAssignmentDeclarationBody { get; set; }

		public NonTerminal ValueAssignmentDeclarationLine { get; set; }

		public NonTerminal VariableType { get; set; }

		public NonTerminal VariableDeclaration { get; set; }

		public NonTerminal DefaultValueAssignment { get; set; }

		public NonTerminal InitializerValue { get; set; }

		public NonTerminal ChangeTypeVariableDeclaration { get; set; }

		public NonTerminal BaseProcessMap { get; set; }

		public NonTerminal DerivedProcessMap { get; set; }

		public NonTerminal ProcessMap { get; set; }

		public NonTerminal DerivedEnumerationEntityMap { get; set; }

		public NonTerminal EnumerationEntityMap { get; set; }

		public NonTerminal VariableAssignment { get; set; }

		/// <summary>
		/// Passing false leaves every property null until Initialize is called.
		/// </summary>
		public EntityNonTerminal(bool initialize) : base()
		{
			if (initialize)
			{
				this.Initialize();
			}
		}

		/// <summary>
		/// The grammar's new() constraint creates this set through this constructor, so it always
		/// initializes.
		/// </summary>
		public EntityNonTerminal() : base()
		{
			this.Initialize();
		}

		/// <summary>
		/// Calling this again replaces every non-terminal with a fresh instance. Rules attached to
		/// the old objects are then lost.
		/// </summary>
		public void Initialize()
		{
			this.EntityDefinition = new NonTerminal("entity_definition", typeof(EntityDefinitionNode));
			this.EntityType = new NonTerminal("entity_type");
			this.EntityDeclaration = new NonTerminal("entity_declaration", typeof(EntityDeclarationNode));
			this.EntityDeclarationBody = new NonTerminal("entity_declaration_body", typeof(EntityDeclarationBodyNode));
			this.EntityDeclarationLine = new NonTerminal("entity_declaration_line");
			this.DerivedEntityDeclaration = new NonTerminal("derived_entity_declaration", typeof(DerivedEntityDeclarationNode));
			this.ChildEntityDeclaration = new NonTerminal("child_entity_declaration", typeof(ChildEntityDeclarationNode));
			this.ChildEntityListDeclaration = new NonTerminal("child_entity_list_declaration", typeof(ChildEntityListDeclarationNode));
			this.EntityListDeclaration = new NonTerminal("entity_list_declaration", typeof(EntityListDeclarationNode));
			this.ReadOnlyEntityDeclaration = new NonTerminal("read_only_entity_declaration", typeof(ReadOnlyEntityDeclarationNode));
			this.ReadOnlyEntityDeclarationBody = new NonTerminal("read_only_entity_declaration_body", typeof(ReadOnlyEntityDeclarationBodyNode));
			this.ReadOnlyDeclarationLine = new NonTerminal("read_only_declaration_line");
			this.EntityDescriptionComment = new NonTerminal("entity_description_comment", typeof(EntityDescriptionCommentNode));
			this.DataValuesDeclaration = new NonTerminal("data_values_declaration", typeof(DataValuesDeclarationNode));
			this.DataValuesDeclarationBody = new NonTerminal("data_values_declaration_body", typeof(DataValuesDeclarationBodyNode));
			this.ValueAssignmentDeclaration = new NonTerminal("value_assignment_declaration", typeof(ValueAssignmentDeclarationNode));
			this.ValueAssignmentDeclarationBody = new NonTerminal("value_assignment_declaration_body", typeof(ValueAssignmentDeclarationBodyNode));
			this.ValueAssignmentDeclarationLine = new NonTerminal("value_assignment_declaration_line", typeof(ValueAssignmentDeclarationLineNode));
			this.VariableType = new NonTerminal("variable_type");
			this.VariableDeclaration = new NonTerminal("variable_declaration", typeof(VariableDeclarationNode));
			this.DefaultValueAssignment = new NonTerminal("default_value_assignment", typeof(DefaultValueAssignmentNode));
			this.InitializerValue = new NonTerminal("initializer_value", typeof(InitializerValueNode));
			this.ChangeTypeVariableDeclaration = new NonTerminal("change_type_variable_declaration", typeof(ChangeTypeVariableDeclarationNode));
			// The qualified-name non-terminals are not declared in this class, but they are still
			// assigned here alongside the others.
			this.QualifiedName = new NonTerminal("qualified_name", typeof(QualifiedNameNode));
			this.QualifiedNameSegments = new NonTerminal("qualified_name_segments", typeof(QualifiedNameSegmentsNode));
			this.QualifiedNameSegment = new NonTerminal("qualified_name_segment", typeof(QualifiedNameSegmentNode));
			this.BaseProcessMap = new NonTerminal("base_process_map", typeof(BaseProcessMapNode));
			this.DerivedProcessMap = new NonTerminal("derived_process_map", typeof(DerivedProcessMapNode));
			this.ProcessMap = new NonTerminal("process_map", typeof(ProcessMapNode));
			this.DerivedEnumerationEntityMap = new NonTerminal("derived_enumeration_entity_map", typeof(DerivedEnumerationEntityMapNode));
			this.EnumerationEntityMap = new NonTerminal("enumeration_entity_map", typeof(EnumerationEntityMapNode));
			this.VariableAssignment = new NonTerminal("variable_assignment", typeof(VariableAssignmentNode));
		}
	}

	/// <summary>
	/// Adds the entity-specific keywords and literals on top of the shared terminal set.
	/// </summary>
	public class EntityTerminal : TerminalBase
	{
		public KeyTerm ToProcess { get; set; }

		public KeyTerm FromProcess { get; set; }

		public KeyTerm DataValue { get; set; }

		public KeyTerm EndDataValue { get; set; }

		public KeyTerm DefaultTerm { get; set; }

		public KeyTerm EqualTerm { get; set; }

		public KeyTerm EntityDescriptionTerm { get; set; }

		public StringLiteral QueryStringLiteral { get; set; }

		public FreeTextLiteral FreeTextLiteral { get; set; }

		/// <summary>
		/// Runs the base setup first, then creates the terms below. The grammar reads their Text
		/// when it marks reserved words.
		/// </summary>
		public override void Initialize()
		{
			base.Initialize();

			this.DefaultTerm = ToTerm("Default");
			this.EqualTerm = ToTerm("=");
			// The whole marker is one key term, so a description comment is recognized as a token
			// rather than skipped as an ordinary comment.
			this.EntityDescriptionTerm = ToTerm("// EntityDescription:");

			this.ToProcess = ToTerm("ToProcess");
			this.FromProcess = ToTerm("FromProcess");
			this.DataValue = ToTerm("DataValue");
			this.EndDataValue = ToTerm("EndDataValue");
			// Builds on a C# string literal but uses the name QueryString. NoAstNode keeps the
			// token from getting its own AST node.
			this.QueryStringLiteral = TerminalFactory.CreateCSharpString("QueryString");
			this.QueryStringLiteral.Flags = TermFlags.NoAstNode;
			// This adds StartQuery and EndQuery as a second pair of delimiters. Query text inside
			// them may span several lines.
			this.QueryStringLiteral.AddStartEnd("StartQuery", "EndQuery", StringOptions.AllowsLineBreak);

			// The free text runs until a "\n" or "\r\n" terminator. AllowEof also accepts a
			// description on the last line when no newline follows.
			var freeTextLiteral = new FreeTextLiteral("Free_Text", FreeTextOptions.AllowEof, "\n", "\r\n");
			freeTextLiteral.Flags = TermFlags.NoAstNode;
			this.FreeTextLiteral = freeTextLiteral;
		}
	}
}
