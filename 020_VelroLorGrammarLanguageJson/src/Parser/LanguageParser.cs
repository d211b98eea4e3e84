/*
 * Builds a JSON-emitting variant of the Language grammar. The parser compiles one Irony parser
 * from a grammar whose non-terminals map rule names to the node subclasses below. It parses ".lil"
 * sources with a SourceCodeContext made from the parser settings. After parsing, the definition
 * node passes its body and qualified name to LanguageWriter, which writes the file. Each variable
 * assignment node renders a single indented "key": value entry.
 */
using VelroLor.Grammar.Common.Interface;
using VelroLor.Grammar.Common.Parser;
using VelroLor.Grammar.Common.Utility;
using VelroLor.Grammar.Language.Grammar;
using VelroLor.Grammar.Language.Json.Grammar;
using VelroLor.Grammar.Language.Json.Writer;
using VelroLor.Grammar.Language.Node;
using Irony.Parsing;

namespace VelroLor.Grammar.Language.Json.Parser
{
    public sealed class LanguageParser : ParserBase<SourceCodeContext>
    {
        private static Irony.Parsing.Parser _parser;

        public LanguageParser()
        {
            // Initialize the build name and file extension for the parser.
            BuildName = "Language";
            FileExtension = ".lil";
        }

        protected override Irony.Parsing.Parser GetParser()
        {
            // The static parser is built on the first call and then reused by every LanguageParser
            // instance, so the grammar is compiled only once per process.
            return _parser ??
                   (_parser = new Irony.Parsing.Parser(new LanguageData(new LanguageGrammar<Json.Grammar.LanguageNonTerminal, LanguageTerminal>())));
        }

        protected override SourceCodeContext CreateSourceCodeContext(IParserSettings parserSettings)
        {
            return new SourceCodeContext(parserSettings);
        }
    }
}

namespace VelroLor.Grammar.Language.Json.Node
{
    public class KeyValuesBlockNode : Language.Node.KeyValuesBlockNode
    {
    }

    public class LanguageBodyNode : Language.Node.LanguageBodyNode
    {
    }

    public class LanguageDefinitionNode : Language.Node.LanguageDefinitionNode
    {
        /// <summary>
        /// Generate logic source code for the language definition node.
        /// </summary>
        /// <returns>Logic source code as a string.</returns>
        public override string GenerateSource(SourceCodeContext sourceCodeContext)
        {
            // Output goes to a file through the writer rather than into the returned string. The
            // fully qualified name becomes the JSON file name, so a name such as a.b produces
            // a.b.json.
            Writer.LanguageWriter.OutputLanguage(sourceCodeContext, this.LanguageBodyNode, this.QualifiedNameNode.FullyQualifiedName);

            // The empty return means this node adds no text to whatever string its caller
            // concatenates.
            return string.Empty;
        }
    }

    public class QualifiedNameNode : Language.Node.QualifiedNameNode
    {
        /// <summary>
        /// Generate logic source code for the qualified name node.
        /// </summary>
        /// <returns>Logic source code as a string.</returns>
        public override string GenerateSource(SourceCodeContext sourceCodeContext)
        {
            return this.FullyQualifiedName;
        }
    }

    public class QualifiedNameSegmentNode : Language.Node.QualifiedNameSegmentNode
    {
    }

    public class QualifiedNameSegmentsNode : Language.Node.QualifiedNameSegmentsNode
    {
    }

    public class VariableAssignmentNode : Language.Node.VariableAssignmentNode
    {
        /// <summary>
        /// Generate logic source code for the variable assignment node.
        /// </summary>
        /// <returns>Logic source code as a string.</returns>
        public override string GenerateSource(SourceCodeContext sourceCodeContext)
        {
            var result = new System.IO.StringWriter();

            // The identifier is wrapped in quotes but Value is written verbatim, so with
            // indentation 4, identifier name and a Value of "x" including its quotes, the result
            // is     "name": "x". The separating comma and line break are added by LanguageWriter,
            // not here.
            result.Write("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "\"{0}\": {1}", this.VariableIdentifier, this.Value);

            return result.ToString();
        }
    }

    public class VariableAssignmentsNode : Language.Node.VariableAssignmentsNode
    {
    }
}

namespace VelroLor.Grammar.Language.Json.Grammar
{
    public class LanguageNonTerminal : Language.Grammar.LanguageNonTerminal
    {
        public LanguageNonTerminal() : base(false)
        {
            // Binding each rule name to a Json.Node subclass makes the parser create these
            // subclasses, so their GenerateSource overrides run instead of the base nodes'
            // versions.
            this.LanguageDefinition = new NonTerminal("language_definition", typeof(Node.LanguageDefinitionNode));

            this.LanguageBody = new NonTerminal("language_body", typeof(Node.LanguageBodyNode));

            this.KeyValuesBlock = new NonTerminal("key_values", typeof(Node.KeyValuesBlockNode));

            this.VariableAssignments = new NonTerminal("variable_assignments", typeof(Node.VariableAssignmentsNode));

            this.VariableAssignment = new NonTerminal("variable_assignment", typeof(Node.VariableAssignmentNode));

            this.QualifiedName = new NonTerminal("qualified_name", typeof(Node.QualifiedNameNode));

            this.QualifiedNameSegments = new NonTerminal("qualified_name_segments", typeof(Node.QualifiedNameSegmentsNode));

            this.QualifiedNameSegment = new NonTerminal("qualified_name_segment", typeof(Node.QualifiedNameSegmentNode));
        }
    }
}
