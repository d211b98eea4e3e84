/*
 * Parser for view process files (.vpil). It runs the shared base pipeline but first resets static
 * state on ViewProcessDeclarationNode before each file, and it resolves gRPC URIs through
 * GrpcServiceWriter.GetViewGrpcUri.
 */
namespace VelroLor.Grammar.Process.CSharp.Parser {
    using VelroLor.Grammar.Common.Interface;
    using VelroLor.Grammar.Process.CSharp.Writer;
    using VelroLor.Grammar.Process.Node;
    using VelroLor.Grammar.Process.Parser;

    public sealed class ViewProcessParser : ProcessParserBase {

        public ViewProcessParser() {
            this.BuildName = "View Process";
            this.FileExtension = ".vpil";
        }

        protected override bool ProcessFile(IParserSettings parserSettings, string file) {
            // These fields are static, so without this reset a registration user, a save or delete
            // flag, or an assignment index from the previous file would carry into the next one.
            // The reset must run before base.ProcessFile.
            ViewProcessDeclarationNode.EventRegistrationUser = null;
            ViewProcessDeclarationNode.ContainsSaveEntitiesMethodCallNode = false;
            ViewProcessDeclarationNode.ContainsDeleteEntitiesMethodCallNode = false;
            ViewProcessDeclarationNode.DelayedPropertyAssignmentIndex = 0;
            return base.ProcessFile(parserSettings, file);
        }

        protected override SourceCodeContext CreateSourceCodeContext(IParserSettings parserSettings) {
            return new SourceCodeContext(parserSettings);
        }

        public override string GetGrpcUri(string fullyQualifiedName) {
            return GrpcServiceWriter.GetViewGrpcUri(fullyQualifiedName);
        }
    }
}
