/*
 * Shared base for the C# process parsers. It supplies a single grammar-backed Irony parser and
 * routes generated-process lists, REST and gRPC URIs, and base-class writing to static writer
 * classes. Because that state lives in static members of ProcessWriterBase and GrpcServiceWriter,
 * Flush clears it between builds.
 */
namespace VelroLor.Grammar.Process.CSharp.Parser {
    using System;
    using System.Collections.Generic;

    using VelroLor.Grammar.Common.Interface;
    using VelroLor.Grammar.Common.Utility;
    using VelroLor.Grammar.Process.CSharp.Writer;
    using VelroLor.Grammar.Process.CSharp.Writer.BaseClass;
    using VelroLor.Grammar.Process.Grammar;
    using VelroLor.Grammar.Process.Parser;

    using Irony.Parsing;

    public abstract class ProcessParserBase : global::VelroLor.Grammar.Process.Parser.ProcessParserBase {

        /// <summary>
        /// Static, so every derived parser shares one instance, built on the first GetParser call.
        /// </summary>
        static Parser _parser;

        public override List<string> GetGeneratedProcesses(IParserSettings parserSettings) {
            // The settings argument is unused here; the static list held by ProcessWriterBase is
            // returned.
            return ProcessWriterBase.GeneratedProcesses;
        }

        public override void Flush() {
            ProcessWriterBase.FlushGeneratedProcessList();
            GrpcServiceWriter.FlushGrpcServiceList();
        }

        public override string GetRestApiDocsUri() {
            return GrpcServiceWriter.RestApiDocsUri;
        }

        public override string GetRestUri() {
            return GrpcServiceWriter.RestUri;
        }

        public override void WriteBaseClasses( IParserSettings parserSettings ) {
            try {
                BaseClassWriter.WriteBaseClasses( parserSettings );
            } catch ( Exception exception ) {
                ExceptionLogger.LogException( exception );
                // The exception is logged and then rethrown with a bare throw, so the caller still
                // sees the original exception and its stack trace.
                throw;
            }
        }

        protected override Parser GetParser() {
            return _parser ?? ( _parser = new Parser( new LanguageData( new ProcessGrammar<global::VelroLor.Grammar.Process.CSharp.Grammar.ProcessNonTerminal, ProcessTerminal>( ) ) ) );
        }
    }
}
