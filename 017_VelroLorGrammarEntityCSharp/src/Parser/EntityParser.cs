/*
 * Parses entity source text with an Irony parser and returns the root definition node typed as the
 * C# variant. The constructor sets the build name and the .eil file extension. WriteBaseClasses
 * delegates to BaseClassWriter and logs then rethrows any failure. Parse normalizes line endings,
 * parses with one grammar-backed parser shared by all instances, and fails with the parser's
 * messages when no root is produced. It then enumerates the declaration nodes before returning.
 */
using System;
using System.Linq;
using VelroLor.Grammar.Common.Interface;
using VelroLor.Grammar.Common.Parser;
using VelroLor.Grammar.Common.Utility;
using VelroLor.Grammar.Entity.CSharp.Grammar;
using VelroLor.Grammar.Entity.CSharp.Node;
using VelroLor.Grammar.Entity.CSharp.Writer.BaseClass;
using VelroLor.Grammar.Entity.Grammar;
using VelroLor.Grammar.Entity.Node;
using VelroLor.Grammar.Entity.Parser;
using Irony.Parsing;

namespace VelroLor.Grammar.Entity.CSharp.Parser
{
    public sealed class EntityParser : EntityParserBase
    {
        private static Irony.Parsing.Parser _parser;

        public EntityParser()
        {
            BuildName = "Entity";
            FileExtension = ".eil";
        }

        public override void WriteBaseClasses( IParserSettings parserSettings )
        {
            try 
            {
                BaseClassWriter.WriteBaseClasses( parserSettings );
            }
            catch( Exception exception )
            {
                ExceptionLogger.LogException( exception );
                // The bare throw rethrows the original exception with its stack trace after
                // logging.
                throw;
            }
        }

        public override void Flush()
        {
            BaseEntityDeclarationNode.Flush();
        }

        public override Entity.Node.EntityDefinitionNode Parse( string ilCode, IParserSettings parserSettings )
        {
            var parseTree = ParseIl(ilCode);
            // Each parser message becomes one "location: message" line in the exception text.
            if (parseTree.Root == null)
                throw new InvalidOperationException(string.Join(Environment.NewLine, parseTree.ParserMessages.Select(m => m.Location + ": " + m.Message)));
            // The cast throws InvalidCastException unless the grammar built the C#
            // EntityDefinitionNode as the root AST node.
            var entityDefinitionNode = ( CSharp.Node.EntityDefinitionNode)parseTree.Root.AstNode;
            WriterPreparation<CSharp.Node.ChangeTypeVariableDeclarationNode, CSharp.Node.VariableDeclarationNode, CSharp.Node.QualifiedNameNode, CSharp.Node.ChildEntityListDeclarationNode>.EnumerateEntityDeclarationNodes(new SourceCodeContext(parserSettings), entityDefinitionNode);
            return entityDefinitionNode;
        }

        protected override Irony.Parsing.Parser GetParser()
        {
            // Built once on first use and then reused through the static field.
            return _parser ?? (_parser = new Irony.Parsing.Parser(new LanguageData(new EntityGrammar<CSharp.Grammar.EntityNonTerminal, EntityTerminal>())));
        }

        protected override SourceCodeContext CreateSourceCodeContext(IParserSettings parserSettings)
        {
            return new SourceCodeContext(parserSettings);
        }

        private ParseTree ParseIl(string ilCode)
        {
            // CRLF pairs become LF before parsing; a lone CR is left as is.
            ilCode = ilCode.Replace("\r\n", "\n");

            var parser = GetParser();
            parser.Parse(ilCode, "<source>");

            return parser.Context.CurrentParseTree;
        }
    }
}
