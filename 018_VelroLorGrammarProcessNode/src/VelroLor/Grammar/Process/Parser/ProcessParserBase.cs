/*
 * Declares the abstract process parser on top of ParserBase. It adds members that list the
 * generated processes for given settings, a Flush step, and the REST, REST docs and gRPC
 * addresses.
 */
using VelroLor.Grammar.Common.Interface;
using VelroLor.Grammar.Common.Parser;
using System.Collections.Generic;

namespace VelroLor.Grammar.Process.Parser
{
    public abstract class ProcessParserBase : ParserBase<SourceCodeContext>
    {
        #region Abstract Methods

        public abstract List<string> GetGeneratedProcesses(IParserSettings parserSettings);

        public abstract void Flush();

        public abstract string GetRestApiDocsUri();

        public abstract string GetRestUri();

        public abstract string GetGrpcUri(string fullyQualifiedName);
        
        #endregion Abstract Methods
    }
}
