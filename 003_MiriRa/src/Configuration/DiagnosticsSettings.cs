using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Xml.Linq;
using Renravel.Common;
using Renravel.Common.Configuration;
using Renravel.Common.Identifiers;
using Renravel.Common.Utility;
using MiriRa.Events;
using MiriRa.Project;
using MiriRa.Utility;
// ReSharper disable UseStringInterpolation

namespace MiriRa.Configuration
{
	/// <summary>
	/// Provides diagnostics configuration data.
	/// </summary>
	internal class DiagnosticsSettings
	{

		#region Constants

		private const string ConfigContainerElement = "Diagnostics";
		private const string DebuggingElementName = "Debugging";
		private const string LogFileNameAttribute = "Log";
		private const string LogFolderName = "Log";
		private const string ProcessElement = "Process";
		private const string ProcessIdAttribute = "ProcessId";
		private const string TraceProcessesElement = "TraceProcesses";
		private const string DebugProcessesElement = "DebugProcesses";
		private const string DebuggingPortAttribute = "Port";
		private const string DebuggingHostAttribute = "Host";
		private const string DefaultLocalHostName = "localhost";

		#endregion

		#region Fields

		private static string _defaultLogFilePath;
		private readonly Func<XElement> _buildElementRetreival;
		private readonly Action _persistConfiguration;
		private bool _hasInitializedLogPathVariable;
		private bool _debuggingEnabled;

		#endregion

		#region Constructors

		/// <summary>
		/// Constructor, internal instantiation to prevent out of scope data access
		/// without the ability to persist back to disk.
		/// </summary>
		/// <param name="buildElementRetreival">Delegate providing access to the local build element.</param>
		/// <param name="persistConfiguration">Delegate persisting the configuration to disk.</param>
		public DiagnosticsSettings(Func<XElement> buildElementRetreival, Action persistConfiguration)
		{
			_buildElementRetreival = buildElementRetreival;
			_persistConfiguration = persistConfiguration;
		}

		#endregion

		#region Methods

		/// <summary>
		/// Ensures the diagnostics configuration exists within the specified build element.
		/// </summary>
		/// <param name="buildElement">The build element.</param>
		public static void EnsureValidConfig(XElement buildElement)
		{
			try
			{
				// Only a missing Log attribute is filled in. An existing value is kept even if it
				// is empty.
				XElement diagnosticsElement = buildElement.FindOrCreateElement(ConfigContainerElement);
				if (diagnosticsElement.Attribute(LogFileNameAttribute) == null)
				{
					diagnosticsElement.SetAttributeValue(LogFileNameAttribute, DefaultLogFilePath);
				}
			}
			catch (Exception ex)
			{
				ExceptionLogger.LogException(ex, "ensuring the diagnostics section is valid");
				throw;
			}
		}

		/// <summary>
		/// Returns a value indicating whether diagnostics for the current process is enabled for the specified mode.
		/// </summary>
		/// <param name="diagnosticMode">The mode.</param>
		/// <param name="processId">The identifier of the process to check.</param>
		/// <returns>True if diagnostics is enabled for the process with the specified id; otherwise false.</returns>
		public bool IsDiagnosticModeEnabledForProcess(DiagnosticMode diagnosticMode, Identifier processId)
		{
			try
			{
				// Compares through the identifier's equality operator, so whether matching is by
				// value depends on that type. Any persistence or recursion in the enumeration runs
				// here.
				return GetProcessIdsWithDiagnosticsEnabled(diagnosticMode).Any(identifier => identifier == processId);
			}
			catch (Exception ex)
			{
				ExceptionLogger.LogException(ex, "determining if tracing is enabled for process with ID [{0}]", processId);
				throw;
			}
		}

		/// <summary>
		/// Gets the collection of process identifiers that are marked for trace.
		/// </summary>
		/// <param name="diagnosticMode">The diagnostic mode to check for.</param>
		/// <returns>A collection of process identifiers.</returns>
		public IEnumerable<Identifier> GetProcessIdsWithDiagnosticsEnabled(DiagnosticMode diagnosticMode)
		{
			try
			{
			    // None has no section of its own, and passing it on would make
			    // GetDiagnosticSectionElementName throw.
			    if (diagnosticMode == DiagnosticMode.None)
			        return Enumerable.Empty<Identifier>();

			    // The query is lazy. Creating a missing section, parsing and reading the required
			    // attribute all happen when the caller enumerates, outside this try block. A
			    // Process element without a ProcessId fails only at that point.
			    return DiagnosticsElement
                        .FindOrCreateElement(GetDiagnosticSectionElementName(diagnosticMode))
                        .Descendants(ProcessElement)
                        .Select(processElement => Identifier.Parse(processElement.RequiredAttribute(ProcessIdAttribute)));
			}
			catch (Exception ex)
			{
				ExceptionLogger.LogException(ex, "getting processes marked for trace");
				throw;
			}
		}

        /// <summary>
        /// Enables diagnostics for the process with the specified id.
        /// </summary>
        /// <param name="diagnosticMode">The diagnostic mode to use.</param>
        /// <param name="processId">The identifier of the trace process to enable.</param>
        public void EnableDiagnosticsForProcess(DiagnosticMode diagnosticMode, Identifier processId)
        {
            try
            {
                Guard.State(diagnosticMode == DiagnosticMode.None, "Invalid diagnostic mode");
                // Skipping an id that is already listed keeps the section free of duplicates and
                // avoids a second Add event for the same process.
                if (!GetProcessIdsWithDiagnosticsEnabled(diagnosticMode).Any(traceProcessId => traceProcessId == processId))
                {
                    // Creating the section on first use means a missing Trace or Debug section is
                    // never an error.
                    DiagnosticsElement
                        .FindOrCreateElement(GetDiagnosticSectionElementName(diagnosticMode))
                        .Add(new XElement(ProcessElement, new XAttribute(ProcessIdAttribute, processId)));

                    // The configuration is saved before subscribers are told, so a handler that
                    // reloads it sees the new entry.
                    _persistConfiguration();
                    ProcessDiagnosticsStatusChangedEvent.PublishEvent(new ProcessDiagnosticsStatusChangedEventData(
                        processId,
                        diagnosticMode,
                        ProcessDiagnosticsStatusChange.Add));
                }
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "enabling trace for process with ID [{0}]", processId);
                throw;
            }
        }

		/// <summary>
		/// Disables diagnostics for the process with the specified id.
		/// </summary>
        /// <param name="diagnosticMode">The diagnostic mode to use.</param>
		/// <param name="processId">The identifier of the trace process to disable.</param>
        public void DisableDiagnosticsForProcess(DiagnosticMode diagnosticMode, Identifier processId)
        {
            try
            {
                Guard.State(diagnosticMode == DiagnosticMode.None, "Invalid diagnostic mode");
                // Matching is on the raw attribute text against the identifier's Value, not on a
                // parsed identifier. A stored value written in a different text form will not
                // match.
                XElement traceProcessElement = DiagnosticsElement
                    .FindOrCreateElement(GetDiagnosticSectionElementName(diagnosticMode))
                    .Descendants(ProcessElement)
                    .FirstOrDefault(processElement => processElement.RequiredAttribute(ProcessIdAttribute) == processId.Value);

                // An unknown id is a silent no-op, with no save and no event.
                if (traceProcessElement != null)
                {
                    // Only the first match is removed. Duplicates written outside
                    // EnableDiagnosticsForProcess would stay listed.
                    traceProcessElement.Remove();
                    _persistConfiguration();

                    ProcessDiagnosticsStatusChangedEvent.PublishEvent(new ProcessDiagnosticsStatusChangedEventData(
                        processId,
                        diagnosticMode,
                        ProcessDiagnosticsStatusChange.Remove));
                }
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "disabling tracing for process with ID [{0}]", processId);
                throw;
            }
		}

        /// <summary>
        /// Disables diagnostics for all processes in the specified mode.
        /// </summary>
        /// <param name="diagnosticMode">The diagnostic mode to use.</param>
        public void DisableDiagnosticsForProcesses(DiagnosticMode diagnosticMode)
        {
            try
            {
                Guard.State(diagnosticMode == DiagnosticMode.None, "Invalid diagnostic mode");
                // The ids are materialised before the section is removed. The query is lazy, so
                // enumerating it afterwards would find a freshly created empty section and report
                // nothing.
                IReadOnlyList<Identifier> traceProcessIdentifiers = GetProcessIdsWithDiagnosticsEnabled(diagnosticMode).ToList();

                // The whole section element is dropped rather than emptied. The next read
                // recreates it empty through FindOrCreateElement.
                DiagnosticsElement
                    .FindOrCreateElement(GetDiagnosticSectionElementName(diagnosticMode))
                    .Remove();

                _persistConfiguration();

                // One Remove event is raised per previously listed process. An empty section still
                // saves but raises no events.
                foreach (Identifier processId in traceProcessIdentifiers)
                {
                    ProcessDiagnosticsStatusChangedEvent.PublishEvent(new ProcessDiagnosticsStatusChangedEventData(
                        processId,
                        diagnosticMode,
                        ProcessDiagnosticsStatusChange.Remove));
                }
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "disabling tracing for all processes");
                throw;
            }
        }

        /// <summary>
		/// Prepares the trace log file, ensuring its existence and appropriate file system permissions.
		/// </summary>
		public void PrepareTraceLogFile()
		{
			try
			{
				PrepareLogFileForAccess(TracingLogFilePath);
			}
			catch (Exception ex)
			{
				ExceptionLogger.LogException(ex, "preparing tracing log file");
				throw;
			}
		}

		#region Helpers

        /// <summary>
	    /// Gets the diagnostic xml configuration section name.
	    /// </summary>
	    /// <param name="diagnosticMode">The diagnostic mode requested.</param>
	    /// <returns>The section name.</returns>
	    /// <exception cref="ArgumentOutOfRangeException"><paramref name="diagnosticMode" /> does not fall within the expected range.</exception>
        private static string GetDiagnosticSectionElementName(DiagnosticMode diagnosticMode)
        {
            switch (diagnosticMode)
            {
                case DiagnosticMode.Trace:
                    return TraceProcessesElement;

                case DiagnosticMode.Debug:
                    return DebugProcessesElement;

                default:
                    // DiagnosticMode.None and any undefined value end up here.
                    throw new ArgumentOutOfRangeException("diagnosticMode");
            }
        }

        /// <summary>
		/// Prepares the specified log file for access.
		/// </summary>
		/// <param name="logFilePath">The log file's path.</param>
		private static void PrepareLogFileForAccess(string logFilePath)
		{
			// The file must exist before its rights can be set. Modify lets the process write and
			// append to it.
			FileSystemAccessService.Current.EnsureFileExists(logFilePath);
			FileSystemAccessService.Current.SetFileAccessRights(logFilePath, FileSystemRights.Modify);
		}

		/// <summary>
		/// Ensures the log path variable in the local build config is populated.
		/// </summary>
		/// <param name="currentLogPath">The currently configured log file path.</param>
		private void EnsureLocalLogPathVariableIsPopulated(string currentLogPath)
		{
			// The file is prepared only once per instance, so repeated reads of TracingLogFilePath
			// do not touch the file system again.
			if (!_hasInitializedLogPathVariable)
			{
				try
				{
					// If the configured path cannot be created or granted rights, it is replaced
					// with the default path and the change is saved. A failure on the default path
					// itself propagates and leaves the flag unset, so the next read tries again.
					PrepareLogFileForAccess(currentLogPath);
					_hasInitializedLogPathVariable = true;
				}
				catch (Exception)
				{
					DiagnosticsElement.SetAttributeValue(LogFileNameAttribute, DefaultLogFilePath);
					PrepareLogFileForAccess(DefaultLogFilePath);
					_hasInitializedLogPathVariable = true;
					_persistConfiguration();
				}
			}
		}

		#endregion

		#endregion

        #region Properties

        /// <summary>
        /// Gets the default path of the log file.
        /// </summary>
        private static string DefaultLogFilePath
        {
            get
            {
                // The folder is combined on every call, but only the first result is kept. Later
                // changes to the build path, project name or group do not change the returned path
                // for the life of the process.
                string buildLogFolder = Path.Combine(Settings.Current.BuildPath, LogFolderName);
                return _defaultLogFilePath ?? (_defaultLogFilePath = FileSystemPathService.Current.GetDefaultDebugLogPath(
                    buildLogFolder,
                    ProjectDefinition.Current.Name,
                    ProjectDefinition.Current.Group));
            }
        }

        /// <summary>
        /// Gets the local build configuration element.
        /// </summary>
        private XElement BuildConfigurationElement => _buildElementRetreival();

        /// <summary>
        /// Gets the debugging configuration element.
        /// </summary>
        private XElement DebuggingElement => DiagnosticsElement.FindOrCreateElement(DebuggingElementName);

        /// <summary>
        /// Gets the diagnostics configuration element.
        /// </summary>
        private XElement DiagnosticsElement => BuildConfigurationElement.FindOrCreateElement(ConfigContainerElement);

        /// <summary>Gets the trace debugging port.</summary>
        public int DebuggingPort
        {
            get
            {
                // A missing or empty port is filled with a random free port and saved. Later reads
                // then return the same port instead of picking a new one.
                if (string.IsNullOrEmpty(DebuggingElement.OptionalAttribute(DebuggingPortAttribute)))
                {
                    // Add throws if the attribute already exists, even when it is empty.
                    DebuggingElement.Add(new XAttribute(DebuggingPortAttribute, TcpUtil.FindRandomAvailablePort()));
                    _persistConfiguration();
                }

                // Throws if the stored value is not a valid integer.
                return DebuggingElement.RequiredAttribute<int>(DebuggingPortAttribute);
            }
        }

        /// <summary>
        /// Gets the trace debugging host.
        /// </summary>
        public string DebuggingHost
        {
            get
            {
                // The host is stored under an attribute named by DebuggingHostAttribute and
                // defaults to DefaultLocalHostName the first time it is read.
                if (string.IsNullOrEmpty(DebuggingElement.OptionalAttribute(DebuggingHostAttribute)))
                {
                    DebuggingElement.Add(new XAttribute(DebuggingHostAttribute, DefaultLocalHostName));
                    _persistConfiguration();
                }

                return DebuggingElement.RequiredAttribute<string>(DebuggingHostAttribute);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether trace/debugging is enabled.
        /// </summary>
        public bool DebuggingEnabled
        {
            // This value only lives in memory and is never written to the build configuration.
            get => _debuggingEnabled;
            set => _debuggingEnabled = value;
        }

        /// <summary>
        /// Gets the path of the trace log file.
        /// </summary>
        public string TracingLogFilePath
        {
            get
            {
                // The attribute is required. EnsureValidConfig is expected to have added it, and
                // without it this read throws.
                string currentLogPath = DiagnosticsElement.RequiredAttribute(LogFileNameAttribute);
                // The path is read again after the fallback, so the caller gets the default path
                // whenever the configuration now holds it.
                EnsureLocalLogPathVariableIsPopulated(currentLogPath);
                return DiagnosticsElement.RequiredAttribute(LogFileNameAttribute);
            }
        }

        #endregion
    }
}
