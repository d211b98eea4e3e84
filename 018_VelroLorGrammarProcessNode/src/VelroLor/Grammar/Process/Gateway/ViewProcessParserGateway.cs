using System.Collections.Generic;
using VelroLor.Grammar.Common.Interface;
using VelroLor.Grammar.Process.Factory;
using VelroLor.Grammar.Process.Interface;
using Microsoft.Build.Framework;

namespace VelroLor.Grammar.Process.Gateway
{
    /// <summary>
    /// Same shape as ProcessParserGateway, but every member resolves
    /// ParserFactory.GetViewProcessParser. View model state and process state live in separate
    /// parser objects.
    /// </summary>
    public class ViewProcessParserGateway : IProcessParserGateway
    { 
        /// <summary>
        /// Instructs the process parser object to parse C# source code to transpile into a view model
        /// </summary>
        public bool Parse (IParserSettings parserSettings)
        {
            // The first call to any member loads the view parser type by name and caches it for
            // later calls.
            return ParserFactory.GetViewProcessParser().Parse(parserSettings);
        }

        /// <summary>
        /// Instructs the process parser object to register its MSBuild Logger object that will be notified
        /// of the events while parsing the source code. The logger object will register, capture and log any parsing error
        /// with useful information about the error in the C# source code.
        /// </summary>
        public void RegisterLogger(ILogger parseLogger)
        {
            // The logger stays attached to the shared view parser until UnregisterLogger is
            // called. It does not reach the process parser.
            ParserFactory.GetViewProcessParser().RegisterLogger(parseLogger);
        }

        /// <summary>
        /// Instructs the process parser object to unregister its MSBuild Logger object. This clears any possible memory leak,
        /// and root cause for registering events from a different transpilation parsing process.
        /// </summary>
        public void UnregisterLogger()
        {
            ParserFactory.GetViewProcessParser().UnregisterLogger();
        }

        /// <summary>
        /// Hands base-class generation to the view parser, using the same settings object as Parse.
        /// </summary>
        public void WriteBaseClasses(IParserSettings parserSettings)
        {
            ParserFactory.GetViewProcessParser().WriteBaseClasses(parserSettings);
        }

        /// <summary>
        /// Returns whatever the shared view parser reports for these settings. Earlier calls on any
        /// gateway instance can affect the result.
        /// </summary>
        public List<string> GetGeneratedProcesses(IParserSettings parserSettings)
        {
            return ParserFactory.GetViewProcessParser().GetGeneratedProcesses(parserSettings);
        }

        /// <summary>
        /// Instructs the process parser object to flush out cached pipelines.
        /// </summary>
        public void Flush()
        {
            // Clears state only on the shared view parser. The process parser's cache is left
            // alone.
            ParserFactory.GetViewProcessParser().Flush();
        }

        /// <summary>
        /// The address getters are part of IProcessParserGateway, so the view gateway must expose
        /// them too. Values come from the view parser as-is.
        /// </summary>
        public string GetRestApiDocsUri()
        {
            return ParserFactory.GetViewProcessParser().GetRestApiDocsUri();
        }

        public string GetRestUri()
        {
            return ParserFactory.GetViewProcessParser().GetRestUri();
        }

        /// <summary>
        /// fullyQualifiedName is passed through unchanged.
        /// </summary>
        public string GetGrpcUri(string fullyQualifiedName)
        {
            return ParserFactory.GetViewProcessParser().GetGrpcUri(fullyQualifiedName);
        }
    }
}
