/*
 * Wraps the native bootstrapper engine and the launch command behind IBundleApplication, so a UI
 * can start detection and planning, read and write engine variables, log, and ask for or force
 * cancellation. SetBundleUI must be called before any method that touches the UI, because UIReady,
 * DetectAgain, the dialogs and the prompts all dereference the stored UI and its window handle.
 * Work meant for the UI goes through the stored SynchronizationContext, either blocking
 * (SendMessage) or queued (PostMessage), and an exception raised there is logged and turned into a
 * failure. Failure is latched in FinalErrorCode, so the first failing code wins, and a lock guards
 * the cancel flag shared between threads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using NativeEngine = Microsoft.Tools.WindowsInstallerXml.Bootstrapper.Engine;
using NativeRelationType = Microsoft.Tools.WindowsInstallerXml.Bootstrapper.RelationType;

namespace EvneVex.BundleApplicationFramework
{
    internal class BundleApplication : IBundleApplication
    {
        private readonly XDocument _bootstrapperApplicationDataManifest;
        private readonly string _logVariable;
        private readonly List<BundlePackage> _packages;
        /// <summary>
        /// Guards _canceled, which PromptCancel writes and CheckCanceled reads, possibly from
        /// different threads.
        /// </summary>
        private readonly object _canceledLock = new object();
        private bool _canceled;
        private IBundleUI _bundleUI;
        /// <summary>
        /// Null until SetBundleUI runs; while it is null, SendMessage and PostMessage run callbacks
        /// inline on the calling thread.
        /// </summary>
        private SynchronizationContext _syncContext;

        internal BundleApplication(Command command, NativeEngine engine, XDocument bootstrapperApplicationDataManifest, string logVariable, List<BundlePackage> packages)
        {
            this.Command = command;
            this.Engine = engine;
            // PlanAction starts as the launch action from the command line; ToBundleAction throws
            // for any launch action it does not map, so construction fails in that case.
            this.PlanAction = this.Command.Action.ToBundleAction();
            this.ResumeType = this.Command.Resume.ToBundleResumeType();
            this._bootstrapperApplicationDataManifest = bootstrapperApplicationDataManifest;
            this._logVariable = logVariable;
            this._packages = packages;
        }

        private Command Command { get; }

        private NativeEngine Engine { get; }

        /// <summary>
        /// Only DisallowRestart changes this through the public interface, and it can only clear
        /// the flag.
        /// </summary>
        public bool AllowRestart { get; internal set; }

        public bool RestartRequired { get; internal set; }

        public int PackageCount => this._packages.Count;

        public IEnumerable<BundlePackage> Packages => this._packages;

        public BundleAction PlanAction { get; internal set; }

        public BundleResumeType ResumeType { get; }

        public bool RollingBack { get; internal set; }

        /// <summary>
        /// Stays zero until TrySetFailure records a failing code; after that, later failures never
        /// overwrite it.
        /// </summary>
        internal int FinalErrorCode { get; private set; }

        /// <summary>
        /// Help and Layout launches only initialize the matching UI and never start detection;
        /// every other action starts engine detection parented to the UI window.
        /// </summary>
        public void UIReady()
        {
            if (this.Command.Action == LaunchAction.Help)
            {
                this._bundleUI.OnInitializeHelp();
            }
            else if (this.Command.Action == LaunchAction.Layout)
            {
                this._bundleUI.OnInitializeLayout();
            }
            else
            {
                this.Engine.Detect(this._bundleUI.WindowHandle);
            }
        }

        public void CloseSplashScreen()
        {
            this.Engine.CloseSplashScreen();
        }

        public bool CheckCanceled()
        {
            lock (this._canceledLock)
            {
                // While RollingBack is set this reports false, even after a cancel was recorded.
                return !this.RollingBack && this._canceled;
            }
        }

        public bool CheckFailed()
        {
            return Errors.Failed(this.FinalErrorCode);
        }

        public void Cancel()
        {
            // Forces the flag on without asking the user or the UI.
            this.PromptCancel(true, null, null);
        }

        public bool PromptCancel(string message, string caption = null)
        {
            return this.PromptCancel(false, message, caption);
        }

        public bool SendCancelPrompt()
        {
            return this.PromptCancel(false, null, null);
        }

        public bool Error(int errorCode)
        {
            // Shares the CheckFailed(int) path, so the error is latched and failure UI is posted
            // only on the first failure.
            return this.CheckFailed(errorCode);
        }

        public void DisallowRestart()
        {
            this.AllowRestart = false;
        }

        public void Go()
        {
            this.GoWithAction(BundleAction.Unknown);
        }

        public void GoWithAction(BundleAction action)
        {
            // BundleAction.Unknown keeps the current PlanAction, so Go() re-plans whatever was
            // last chosen; any other value replaces PlanAction before Plan is called.
            if (action != BundleAction.Unknown)
            {
                this.PlanAction = action;
            }

            this.Engine.Plan(this.PlanAction.ToLaunchAction());
        }

        public string[] GetCommandLineArguments()
        {
            return this.Command.GetCommandLineArgs();
        }

        public XDocument GetManifest()
        {
            return this._bootstrapperApplicationDataManifest;
        }

        public BundlePackage GetPackage(int index)
        {
            return this._packages[index];
        }

        public BundlePackage GetPackage(string id)
        {
            // Returns null when no package matches; ids are compared with ordinal string equality.
            return this._packages.Find(p => p.Id == id);
        }

        public long? GetNumericVariable(string name)
        {
            // Returns null rather than 0 when the variable is absent, so a missing variable can be
            // told apart from a stored zero.
            return this.TryGetVariable(name, out long value) ? value : (long?)null;
        }

        public string GetStringVariable(string name)
        {
            return this.TryGetVariable(name, out string value) ? value : null;
        }

        public Version GetVersionVariable(string name)
        {
            return this.TryGetVariable(name, out Version value) ? value : null;
        }

        public void SetVariable(string name, string value)
        {
            this.Engine.StringVariables[name] = value;
        }

        public void SetVariable(string name, long value)
        {
            this.Engine.NumericVariables[name] = value;
        }

        public void SetVariable(string name, Version value)
        {
            this.Engine.VersionVariables[name] = value;
        }

        public bool TryGetVariable(string name, out string value)
        {
            // Each TryGetVariable overload checks Contains before indexing; on a miss it sets the
            // out value to null or 0 and returns false.
            if (this.Engine.StringVariables.Contains(name))
            {
                value = this.Engine.StringVariables[name];
                return true;
            }

            value = null;
            return false;
        }

        public bool TryGetVariable(string name, out long value)
        {
            if (this.Engine.NumericVariables.Contains(name))
            {
                value = this.Engine.NumericVariables[name];
                return true;
            }

            value = 0;
            return false;
        }

        public bool TryGetVariable(string name, out Version value)
        {
            if (this.Engine.VersionVariables.Contains(name))
            {
                value = this.Engine.VersionVariables[name];
                return true;
            }

            value = null;
            return false;
        }

        public void SetPlanPackageRequestState(string packageId, BundleRequestState requestState)
        {
            // An unknown package id is ignored silently, because GetPackage returns null and the
            // call is skipped.
            var package = this.GetPackage(packageId);
            package?.SetRequestState(requestState);
        }

        public void SetPlanFeatureRequestState(string packageId, string featureId, BundleFeatureState requestState)
        {
            var package = this.GetPackage(packageId);
            // An unknown feature id is likewise ignored, as is a feature whose package is not
            // found.
            var feature = package?.Features.FirstOrDefault(f => f.Id == featureId);
            feature?.SetRequestState(requestState);
        }

        public int SendEmbeddedError(int code, string message, int uiHint)
        {
            return this.Engine.SendEmbeddedError(code, message, uiHint);
        }

        public string GetBundleLogPath()
        {
            // Reads the string variable named by the bundle's LogPathVariable attribute; returns
            // null if no string variable with that name exists.
            return this.GetStringVariable(this._logVariable);
        }

        public void LogMessage(string format, params string[] args)
        {
            var formatted = string.Format(format, args);
            this.Engine.Log(LogLevel.Standard, formatted);
        }

        public void LogError(int errorCode, string format, params string[] args)
        {
            var formatted = string.Format(format, args);
            // The code is written in uppercase hex, so error code 1603 with message "x" logs
            // "Error 0x643: x".
            this.Engine.Log(LogLevel.Error, string.Format("Error 0x{0:X}: {1}", errorCode, formatted));
        }

        public bool EvaluateCondition(string condition)
        {
            return this.Engine.EvaluateCondition(condition);
        }

        public BundleRelationType GetBundleRelationType()
        {
            return this.Command.Relation.ToBundleRelationType();
        }

        public string FormatString(string format)
        {
            return this.Engine.FormatString(format);
        }

        /// <summary>
        /// Arguments starting with '-' or '/' are skipped. Any other argument with an '=' after its
        /// first character becomes a string variable, split at the first '=': "A=B=C" sets A to
        /// "B=C", while "=X" is skipped because index 0 fails the &gt; 0 test. A later duplicate
        /// key overwrites an earlier one.
        /// </summary>
        public void ParseCommandLine()
        {
            var command = this.Command;
            var args = command.GetCommandLineArgs();

            foreach (var arg in args)
            {
                if (!arg.StartsWith("-") && !arg.StartsWith("/"))
                {
                    var indexEqual = arg.IndexOf('=');
                    if (indexEqual > 0)
                    {
                        var key = arg.Substring(0, indexEqual);
                        var value = arg.Substring(indexEqual + 1);
                        this.SetVariable(key, value);
                    }
                }
            }
        }

        public void DetectAgain()
        {
            this.Engine.Detect(this._bundleUI.WindowHandle);
        }

        internal bool CheckFailed(int errorCode)
        {
            // Failure is reported if either the new code or a previously stored code fails, so
            // once one failure is stored, every later call returns true.
            var failed = Errors.Failed(errorCode) || Errors.Failed(this.FinalErrorCode);
            // TrySetFailure succeeds only for the first failure, so OnCompleteFailure is posted
            // once and carries that first code; its last argument is true only for full display.
            if (failed && this.TrySetFailure(errorCode))
            {
                this.PostMessage(_ => this._bundleUI.OnCompleteFailure(this.RestartRequired, this.FinalErrorCode, this.Command.Display == Display.Full));
            }

            return failed;
        }

        internal void SetBundleUI(IBundleUI bundleUI, SynchronizationContext sc)
        {
            this._bundleUI = bundleUI;
            this._syncContext = sc;
        }

        /// <summary>
        /// Registers a related bundle as an extra package so it appears in Packages and GetPackage;
        /// relation types outside the four listed throw.
        /// </summary>
        internal void AddRelatedBundle(string bundleId, NativeRelationType relationType, Version version)
        {
            // Set up as a package.
            var packageType = BundlePackageType.Unknown;

            switch (relationType)
            {
                case NativeRelationType.Addon:
                    packageType = BundlePackageType.BundleAddon;
                    break;

                case NativeRelationType.Detect:
                    packageType = BundlePackageType.BundleDetect;
                    break;

                case NativeRelationType.Patch:
                    packageType = BundlePackageType.BundlePatch;
                    break;

                case NativeRelationType.Upgrade:
                    packageType = BundlePackageType.BundleUpgrade;
                    break;

                default:
                    throw new ArgumentOutOfRangeException(nameof(relationType), relationType, "Unknown related bundle type");
            }

            // The bundle id doubles as package id and product code; the package is not permanent,
            // not vital, shows no internal UI, uses cache type No and has no features.
            var package = new BundlePackage(bundleId, null, null, packageType, false, false, false, bundleId, null, version, null, BundlePackageCacheType.No, Enumerable.Empty<BundleFeature>());
            this._packages.Add(package);
        }

        internal DialogResult DisplayOpenFileDialog(string fileName, string filter, out string selectedPath)
        {
            // The dialog is handed the sync context and the UI window handle; the selected path is
            // read only after Open returns.
            var openFileDialog = new OpenFileDialogOnStaThread(this._syncContext, this._bundleUI.WindowHandle, fileName, filter);
            var result = openFileDialog.Open();
            selectedPath = openFileDialog.SelectedPath;

            return result;
        }

        internal DialogResult DisplayMessageBox(string message, string caption, int flags)
        {
            // The low three bits select the buttons and bits 4 to 6 select the icon, the same
            // layout as Win32 MessageBox flags. For example, 0x34 gives buttons 4 (YesNo) and icon
            // 0x30 (Exclamation).
            var buttons = (MessageBoxButtons)(flags & 0x00007);
            var icon = (MessageBoxIcon)(flags & 0x00070);

            return this.DisplayMessageBox(message, caption, buttons, icon);
        }

        internal DialogResult DisplayMessageBox(string message, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            // Without a window handle the box has no owner; otherwise the handle is wrapped so the
            // box is owned by the UI window.
            if (this._bundleUI.WindowHandle == IntPtr.Zero)
            {
                return MessageBox.Show(message, caption, buttons, icon);
            }

            // Wrap the current window handle as an IWin32Window for the MessageBox.Show.
            var wrapper = new WindowWrapper(this._bundleUI.WindowHandle);
            return MessageBox.Show(wrapper, message, caption, buttons, icon);
        }

        internal void SendMessage(SendOrPostCallback message, object state = null)
        {
            try
            {
                if (this._syncContext != null)
                {
                    // Send blocks until the callback has run on the context's thread, so the
                    // caller sees its effects on return.
                    this._syncContext.Send(message, state);
                }
                else
                {
                    message(state);
                }
            }
            catch (Exception e)
            {
                // Exceptions raised while dispatching, or while running the callback inline, are
                // logged and turned into a failure instead of propagating.
                this.FailOnException(e);
            }
        }

        internal void PostMessage(SendOrPostCallback message, object state = null)
        {
            try
            {
                if (this._syncContext != null)
                {
                    // Post returns at once, and the callback runs later on the context's thread,
                    // outside this try block.
                    this._syncContext.Post(message, state);
                }
                else
                {
                    message(state);
                }
            }
            catch (Exception e)
            {
                this.FailOnException(e);
            }
        }

        internal void FailOnException(Exception e)
        {
            this.Engine.Log(LogLevel.Error, "Unexpected exception: " + e.ToString());
            // Goes through Error, so the failure is latched and failure UI is posted just as for
            // any other failing code.
            this.Error(1603);
        }

        internal bool TrySetFailure(int errorCode)
        {
            // already failing, bail
            if (Errors.Failed(this.FinalErrorCode))
            {
                // The first failure wins: later codes are not stored, and the false result stops
                // CheckFailed from posting failure UI again.
                return false;
            }

            this.FinalErrorCode = errorCode;
            return true;
        }

        /// <summary>
        /// Has three modes: a forced cancel, a prompt through the UI, or a Yes/No message box with
        /// the given text. In both non-forced modes the answer overwrites _canceled, so answering
        /// No clears an earlier cancel request.
        /// </summary>
        private bool PromptCancel(bool forceCancel, string message, string caption)
        {
            lock (this._canceledLock)
            {
                if (forceCancel)
                {
                    this._canceled = true;
                }
                else if (string.IsNullOrEmpty(message) && string.IsNullOrEmpty(caption))
                {
                    // SendMessage blocks until the prompt is answered, or runs it inline, so
                    // _canceled holds the answer by the time of the return below.
                    this.SendMessage(_ => this._canceled = this._bundleUI.PromptCancel());
                }
                else
                {
                    if (this._bundleUI.WindowHandle == IntPtr.Zero)
                    {
                        this._canceled = DialogResult.Yes == MessageBox.Show(message, caption, MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation);
                    }
                    else
                    {
                        // Wrap the current window handle as an IWin32Window for the MessageBox.Show.
                        var wrapper = new WindowWrapper(this._bundleUI.WindowHandle);
                        this._canceled = DialogResult.Yes == MessageBox.Show(wrapper, message, caption, MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation);
                    }
                }

                return this._canceled;
            }
        }
    }
}
