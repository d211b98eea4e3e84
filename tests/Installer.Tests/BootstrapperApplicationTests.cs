/*
 * Drives the bundle's managed bootstrapper application through the callbacks Burn would make. The
 * tests check the decisions of its internal BundleApplication, what RecordingEngine is asked to
 * log, plan and apply, and the failure code RecordingUI receives. Start writes the application
 * data file beside the framework assembly, creates the application with the factory, and wires in
 * the recording UI through private members before any callback runs, so every test calls it first.
 * Each test gets its own engine and UI, because xUnit creates a new class instance per test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using EvneVex.BundleApplicationFramework;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Xunit;
using FrameworkBA = EvneVex.BundleApplicationFramework.BootstrapperApplication;

namespace Installer.Tests
{
    /// <summary>
    /// Tests in one xUnit collection do not run in parallel, which matters because Start rewrites
    /// the same data file in a shared folder.
    /// </summary>
    [Collection("BootstrapperApplicationData.xml")]
    public class BootstrapperApplicationTests
    {
        /// <summary>
        /// Private instance members of the framework class are reached through reflection with
        /// these flags.
        /// </summary>
        private const BindingFlags Private = BindingFlags.Instance | BindingFlags.NonPublic;
        private readonly RecordingEngine _engine = new RecordingEngine();
        private readonly RecordingUI _ui = new RecordingUI();
        /// <summary>
        /// Set by Start from the framework's private _fgba field; tests read the planned action and
        /// package states from it.
        /// </summary>
        private BundleApplication _fgba;

        /// <summary>
        /// As Burn's managed host: the factory reads BootstrapperCore.config (this assembly's config) and gives the
        /// application the engine and the native command; then what Run does before the UI loop, with the UI that
        /// BundleUI.dll would give (039 needs WPF, which Mono lacks).
        /// </summary>
        private IBootstrapperApplication Start(LaunchAction action)
        {
            // The folder comes from the framework assembly's CodeBase URI, converted to a local
            // path.
            var folder = Path.GetDirectoryName(new Uri(typeof(BundlePackage).Assembly.CodeBase).LocalPath);
            // The data declares a per-machine bundle with one MSI package, StudioMsi, which the
            // package tests refer to by that id.
            File.WriteAllText(Path.Combine(folder, "BootstrapperApplicationData.xml"),
                "<BootstrapperApplicationData xmlns='http://schemas.microsoft.com/wix/2010/BootstrapperApplicationData'>" +
                "<WixBundleProperties PerMachine='yes' /><WixPackageProperties Package='StudioMsi' PackageType='Msi' />" +
                "</BootstrapperApplicationData>");

            // The Command is built through unmanaged memory. A zeroed block of its size gets the
            // launch action as the Int32 at offset 0 and Display.Full at offset 4. It is then read
            // back into the struct, and the block is freed.
            var native = Marshal.AllocHGlobal(Marshal.SizeOf<Command>());
            Marshal.Copy(new byte[Marshal.SizeOf<Command>()], 0, native, Marshal.SizeOf<Command>());
            Marshal.WriteInt32(native, 0, (int)action);
            Marshal.WriteInt32(native, 4, (int)Display.Full);
            var command = Marshal.PtrToStructure<Command>(native);
            Marshal.FreeHGlobal(native);

            // The factory receives the recording engine, and the command by reference, in place of
            // what the native host would pass.
            var ba = new BootstrapperApplicationFactory().Create(_engine, ref command);
            // Initialize runs before _fgba is read. The recording UI is placed both in the private
            // _bundleUI field and on the BundleApplication through SetBundleUI.
            typeof(FrameworkBA).GetMethod("Initialize", Private).Invoke(ba, null);
            typeof(FrameworkBA).GetField("_bundleUI", Private).SetValue(ba, _ui);
            _fgba = (BundleApplication)typeof(FrameworkBA).GetField("_fgba", Private).GetValue(ba);
            _fgba.SetBundleUI(_ui, null);
            return ba;
        }

        [Fact]
        public void InstallOnAnInstalledBundle_PlansAndAppliesModify()
        {
            var ba = Start(LaunchAction.Install);

            // The bundle is reported as installed with one package. An Install request then plans
            // Modify and, once planning completes, is applied.
            ba.OnDetectBegin(true, 1);
            ba.OnDetectComplete(0);
            ba.OnPlanComplete(0);

            Assert.Equal(BundleAction.Modify, _fgba.PlanAction);
            Assert.Equal(LaunchAction.Modify, _engine.Planned);
            Assert.True(_engine.Applied);
            Assert.Null(_ui.FailureCode);
        }

        [Fact]
        public void UninstallWhenNotInstalled_Fails1605AndPlansNothing()
        {
            var ba = Start(LaunchAction.Uninstall);

            // Uninstalling a bundle that is not installed fails already in detection: the callback
            // returns Error, the UI gets 1605, the log carries the message, and nothing is
            // planned.
            Assert.Equal(Result.Error, ba.OnDetectBegin(false, 1));
            ba.OnDetectComplete(0);

            Assert.Equal(1605, _ui.FailureCode);
            Assert.Contains("Error 0x645: Attempt to uninstall valid only when bundle is installed.", _engine.Messages);
            Assert.Null(_engine.Planned);
        }

        [Fact]
        public void NewerBundleInstalled_DowngradeRefusedByTheUI_Fails1638()
        {
            var ba = Start(LaunchAction.Install);
            ba.OnDetectBegin(false, 1);

            // A related bundle is reported with a Downgrade operation; its version is 4 shifted
            // into the top 16 bits of the 64-bit value.
            Assert.Equal(Result.Error, ba.OnDetectRelatedBundle("{B0}", RelationType.Upgrade, "", true, 4L << 48, RelatedOperation.Downgrade));
            Assert.Equal(1638, _ui.FailureCode);
        }

        [Fact]
        public void PlanPackageBegin_TakesTheRequestStateTheUIChose()
        {
            var ba = Start(LaunchAction.Install);
            // The request state set on the BundleApplication beforehand replaces the Present
            // passed in through the ref argument.
            _fgba.SetPlanPackageRequestState("StudioMsi", BundleRequestState.Absent);
            var state = RequestState.Present;

            ba.OnPlanPackageBegin("StudioMsi", ref state);

            Assert.Equal(RequestState.Absent, state);
        }

        [Fact]
        public void DetectPackageComplete_FailedDetection_KeepsTheStatusAndUnknownState()
        {
            var ba = Start(LaunchAction.Install);
            // A failing status arrives with state Unknown, and the package keeps both the raw
            // status and the Unknown state.
            ba.OnDetectPackageComplete("StudioMsi", unchecked((int)0x80070002), PackageState.Unknown);

            Assert.Equal(unchecked((int)0x80070002), _fgba.GetPackage("StudioMsi").DetectResult);
            Assert.Equal(BundlePackageState.Unknown, _fgba.GetPackage("StudioMsi").State);
        }

        private class RecordingUI : UILessBundleUIBase
        {
            public int? FailureCode;

            public override void OnCompleteFailure(bool restartRequired, int errorCode, bool fullUI) => FailureCode = errorCode;
        }

        /// <summary>
        /// Burn's side of the engine interface: no variables, records the log and what it is asked to plan and apply.
        /// </summary>
        private class RecordingEngine : IBootstrapperEngine
        {
            /// <summary>
            /// Every variable query answers E_NOTFOUND with a zero value, so the application finds
            /// no variables set.
            /// </summary>
            private const int E_NOTFOUND = unchecked((int)0x80070490);
            public readonly List<string> Messages = new List<string>();
            public LaunchAction? Planned;
            public bool Applied;

            public void Log(LogLevel level, string message) => Messages.Add(message);
            public void Plan(LaunchAction action) => Planned = action;
            public void Apply(IntPtr hwndParent) => Applied = true;
            public int GetVariableNumeric(string name, out long value) { value = 0; return E_NOTFOUND; }
            public int GetVariableString(string name, IntPtr value, ref int length) => E_NOTFOUND;
            public int GetVariableVersion(string name, out long value) { value = 0; return E_NOTFOUND; }
            /// <summary>
            /// Calls the tests do not expect throw NotSupportedException, so they fail the test
            /// rather than pass unnoticed.
            /// </summary>
            public void GetPackageCount(out int count) => throw new NotSupportedException();
            public int FormatString(string wzIn, StringBuilder wzOut, ref int length) => throw new NotSupportedException();
            public int EscapeString(string wzIn, StringBuilder wzOut, ref int length) => throw new NotSupportedException();
            public void EvaluateCondition(string condition, out bool result) => throw new NotSupportedException();
            public void SendEmbeddedError(int errorCode, string message, int uiHint, out int result) => throw new NotSupportedException();
            public void SendEmbeddedProgress(int progress, int overall, out int result) => throw new NotSupportedException();
            public void SetUpdate(string local, string download, long size, UpdateHashType hashType, byte[] hash, int hashLength) => throw new NotSupportedException();
            public void SetLocalSource(string id, string payloadId, string path) => throw new NotSupportedException();
            public void SetDownloadSource(string id, string payloadId, string url, string user, string password) => throw new NotSupportedException();
            public void SetVariableNumeric(string name, long value) => throw new NotSupportedException();
            public void SetVariableString(string name, IntPtr value) => throw new NotSupportedException();
            public void SetVariableVersion(string name, long value) => throw new NotSupportedException();
            public void CloseSplashScreen() => throw new NotSupportedException();
            public void Detect(IntPtr hwndParent) => throw new NotSupportedException();
            public int Elevate(IntPtr hwndParent) => throw new NotSupportedException();
            public void Quit(int exitCode) => throw new NotSupportedException();
            public void LaunchApprovedExe(IntPtr hwndParent, string id, string arguments, int waitForInputIdleTimeout) => throw new NotSupportedException();
        }
    }
}
