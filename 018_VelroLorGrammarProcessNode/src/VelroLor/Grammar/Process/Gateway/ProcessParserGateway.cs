using System.Collections.Generic;
using VelroLor.Grammar.Common.Interface;
using VelroLor.Grammar.Process.Factory;
using VelroLor.Grammar.Process.Interface;
using Microsoft.Build.Framework;

namespace VelroLor.Grammar.Process.Gateway
{
    /// <summary>
    /// Stateless gateway. Every call goes through ParserFactory.GetProcessParser, so all instances
    /// of this class share one cached parser. State such as a registered logger or cached pipelines
    /// outlives the gateway instance.
    /// </summary>
    public class ProcessParserGateway : IProcessParserGateway
    { 
        /// <summary>
        /// Instructs the process parser object to parse C# source code to transpile into REST API
        /// processes
        /// </summary>
        public bool Parse (IParserSettings parserSettings)
        {
            // The first call to any member loads the parser type by name. Later calls reuse the
            // same object.
            return ParserFactory.GetProcessParser().Parse(parserSettings);
        }

        /// <summary>
        /// Instructs the process parser object to register its MSBuild Logger object that will be notified
        /// of the events while parsing the source code. The logger object will register, capture and log any parsing error
        /// with useful information about the error in the C# source code.
        /// </summary>
        public void RegisterLogger(ILogger parseLogger)
        {
            // The logger stays attached to the shared parser until UnregisterLogger is called. Any
            // gateway instance will report through it.
            ParserFactory.GetProcessParser().RegisterLogger(parseLogger);
        }

        /// <summary>
        /// Instructs the process parser object to unregister its MSBuild Logger object. This clears any possible memory leak,
        /// and root cause for registering events from a different transpilation parsing process.
        /// </summary>
        public void UnregisterLogger()
        {
            ParserFactory.GetProcessParser().UnregisterLogger();
        }

        /// <summary>
        /// Hands base-class generation to the shared process parser, using the same settings object
        /// as Parse.
        /// </summary>
        public void WriteBaseClasses(IParserSettings parserSettings)
        {
            ParserFactory.GetProcessParser().WriteBaseClasses(parserSettings);
        }

        /// <summary>
        /// The list comes straight from the parser. What it holds depends on what the shared parser
        /// has parsed or cached before this call.
        /// </summary>
        public List<string> GetGeneratedProcesses(IParserSettings parserSettings)
        {
            return ParserFactory.GetProcessParser().GetGeneratedProcesses(parserSettings);
        }

        /// <summary>
        /// Instructs the process parser object to flush out cached pipelines.
        /// </summary>
        public void Flush()
        {
            // Clears state on the shared parser, so it affects every gateway that resolves to it,
            // not only this instance.
            ParserFactory.GetProcessParser().Flush();
        }

        /// <summary>
        /// Address values come from the shared parser as-is. This gateway adds no defaults or
        /// validation.
        /// </summary>
        public string GetRestApiDocsUri()
        {
            return ParserFactory.GetProcessParser().GetRestApiDocsUri();
        }

        public string GetRestUri()
        {
            return ParserFactory.GetProcessParser().GetRestUri();
        }

        /// <summary>
        /// fullyQualifiedName is passed through unchanged. Any null or format rule belongs to the
        /// parser.
        /// </summary>
        public string GetGrpcUri(string fullyQualifiedName)
        {
            return ParserFactory.GetProcessParser().GetGrpcUri(fullyQualifiedName);
        }
    }
}
