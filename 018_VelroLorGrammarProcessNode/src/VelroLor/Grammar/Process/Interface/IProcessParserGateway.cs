using System.Collections.Generic;

namespace VelroLor.Grammar.Process.Interface
{
    /// <summary>
    /// Interface used to talk to the main assembly
    /// </summary>
    public interface IProcessParserGateway : Common.Interface.IParserGateway
    { 
        /// <summary>
        /// The new modifier hides the inherited Flush. Code calling Flush through the base
        /// interface type binds to the base member, not this one.
        /// </summary>
        new void Flush();
        List<string> GetGeneratedProcesses(Common.Interface.IParserSettings parserSettings);
        string GetRestApiDocsUri();
        string GetRestUri();
        /// <summary>
        /// The gRPC address is looked up per fully qualified name, while the REST addresses take no
        /// argument.
        /// </summary>
        string GetGrpcUri(string fullyQualifiedName);
    }
}
