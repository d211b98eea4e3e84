/*
 * Configures the behavior-process parser. It names the build "Behavior", handles .pil files,
 * creates a new SourceCodeContext from the parser settings and resolves gRPC URIs through
 * GrpcServiceWriter.GetGrpcUri.
 */
namespace VelroLor.Grammar.Process.CSharp.Parser {
    using VelroLor.Grammar.Process.CSharp.Writer;
    using VelroLor.Grammar.Process.Parser;

    public sealed class ProcessParser : ProcessParserBase {

        public ProcessParser() {
            this.BuildName = "Behavior";
            this.FileExtension = ".pil";
        }

        protected override SourceCodeContext CreateSourceCodeContext(Common.Interface.IParserSettings parserSettings) {
            return new SourceCodeContext(parserSettings);
        }

        public override string GetGrpcUri(string fullyQualifiedName) {
            return GrpcServiceWriter.GetGrpcUri(fullyQualifiedName);
        }
    }
}
