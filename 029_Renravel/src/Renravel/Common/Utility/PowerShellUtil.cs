/*
 * Runs PowerShell script files that query or create Azure resources and turns their output into
 * application objects. Each call creates its own PowerShell instance, loads the file's text as the
 * script, adds any parameters and invokes it synchronously. It checks HadErrors before reading
 * results. Subscription queries map output objects into AzureSubscription models with nested SQL
 * servers. App creation returns the script's last output object as a string.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Collections;
using Renravel.Common.Configuration;
using System.Management.Automation;
using Namotion.Reflection;

namespace Renravel.Common.Utility
{
    public static class PowerShellUtil
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ObservableCollection<AzureSubscription> GetAzureSubscriptions(string azureGetSubscriptionsScriptName)
        {
            using var powerShell = PowerShell.Create();
            var localScript = azureGetSubscriptionsScriptName;
            // The argument is a file path whose contents are run; File.ReadAllText throws if the
            // file is missing.
            powerShell.AddScript(File.ReadAllText(localScript));
            var resultCollection = powerShell.Invoke();
            // Any error record discards all output and returns null, so callers must treat null as
            // failure rather than as an empty list.
            if (!powerShell.HadErrors)
            {
                var subscriptions = new ObservableCollection<AzureSubscription>();
                foreach (var result in resultCollection)
                {
                    // Objects lacking SubscriptionId, checked on the wrapped BaseObject, are
                    // skipped. Those that have it must also expose SubscriptionName, since its
                    // Value is dereferenced.
                    if (result == null || !result.BaseObject.HasProperty("SubscriptionId"))
                    {
                        continue;
                    }

                    var subscription = new AzureSubscription
                    {
                        SubscriptionId = result.Properties["SubscriptionId"].Value.ToString(),
                        SubscriptionName = result.Properties["SubscriptionName"].Value.ToString(),
                        AzureSqlServers = new ObservableCollection<AzureSqlServer>()
                    };
                    // A null AzureSqlServers value yields an empty server list, but any
                    // non-ArrayList value fails the cast.
                    var sqlServers = (ArrayList)result.Properties["AzureSqlServers"].Value;
                    if (sqlServers != null && sqlServers.Count > 0)
                    {
                        foreach (var sqlServer in sqlServers)
                        {
                            var azureSqlServer = new AzureSqlServer
                            {
                                ServerDisplayName = string.Format("{0} - {1}",
                                    subscription.SubscriptionName,
                                    sqlServer.PropertyValue("ServerName")),
                                ServerName = sqlServer.PropertyValue("ServerName").ToString()
                            };
                            subscription.AzureSqlServers.Add(azureSqlServer);
                        }
                    }

                    subscriptions.Add(subscription);
                }

                return subscriptions;
            }

            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string CreateWebApp(string azureCreateAppServiceScriptName, string subscriptionId, string projectGroup, string appName)
        {
            using var powerShell = PowerShell.Create();
            var localScript = azureCreateAppServiceScriptName;
            powerShell.AddScript(File.ReadAllText(localScript));
            powerShell.AddParameter("subscriptionId", subscriptionId);
            // Resource names derive from the project group, so group Shop gives Shop-RG and
            // Shop-SP.
            powerShell.AddParameter("resourceGroupName", projectGroup + "" + "-RG");
            powerShell.AddParameter("servicePlanName", projectGroup + "" + "-SP");
            powerShell.AddParameter("appName", appName);
            var resultCollection = powerShell.Invoke();
            if (powerShell.HadErrors)
            {
                // Error records are flattened to their exception messages, one per line, so the
                // availability check below can search the joined text.
                var errors = string.Join(System.Environment.NewLine, powerShell.Streams.Error.Select(message => message.Exception.Message));
                ExceptionLogger.LogException(new System.Exception(errors), "Error occurred while creating Azure resources");
                // An unavailable app name yields an empty string so callers can ask for another
                // name; other errors are logged and fall through to the last result, or give null
                // when the script wrote no output.
                if (errors.Contains("Website name '" + appName + "' is not available.  Please try a different name."))
                {
                    return string.Empty;
                }

                if (resultCollection.Count == 0)
                {
                    return null;
                }
            }

            // Reached on success, or on errors that left output. The script must write at least
            // one object, because Last throws on an empty collection.
            return resultCollection.Last().BaseObject.ToString();
        }
    }
}
