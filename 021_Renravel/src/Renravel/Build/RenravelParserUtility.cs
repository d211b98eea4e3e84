/*
 * Static helpers that turn a website base URL into absolute URLs for the REST API documentation
 * and for a process's gRPC service. The relative part comes from parser gateways. Failures are
 * written to the console and then rethrown.
 */
#region Using Directives

using System;
using MiriRa.Common;
using MiriRa.Process;
using VelroLor.Grammar.Process.Gateway;

#endregion

namespace Renravel.Build
{
    public class RenravelParserUtility
    {
        public static string RetrieveRestApiDocumentsUri(string websiteUrl)
        {
            try
            {
                var websiteUri = new Uri(websiteUrl);

	            var parser = new ProcessParserGateway();
	            var restApiUri = new Uri(websiteUri, parser.GetRestApiDocsUri());

	            return Convert.ToString(restApiUri);
            }
            catch(Exception failure)
            {
                Console.WriteLine(failure);
                // A bare throw rethrows the exception with its original stack trace after it is
                // logged.
                throw;
            }
        }

        public static string RetrieveGrpcServiceUri(string websiteUrl, IProcessDefinition processDefinition)
        {
            try
            {
                string serviceUri;

                // Display, language and view processes take their gRPC path from the view process
                // parser. All other processes use the process parser.
                if(processDefinition.Classification.HasAnyFlag(ProcessClassificationType.Display, ProcessClassificationType.Language, ProcessClassificationType.View))
                {
					var parser = new ViewProcessParserGateway();
					serviceUri = parser.GetGrpcUri(processDefinition.LocalizedQualifiedName);
                }
                else
                {
	                var parser = new ProcessParserGateway();
	                serviceUri = parser.GetGrpcUri(processDefinition.LocalizedQualifiedName);
                }
	   
                var websiteUri = new Uri(websiteUrl);
                var serviceUrl = new Uri(websiteUri, serviceUri);

                return Convert.ToString(serviceUrl);
            }
            catch(Exception failure)
            {
                Console.WriteLine(failure);
                throw;
            }
        }
    }
}
