// Stand-in for Xilium.CefGlue (Chromium Embedded Framework binding) with no browser engine: CefRuntime.Load reports that
// no engine is present, so no browser, host or frame is ever made. The other types carry only the members the web
// viewer reads, sets or overrides.
using System;

namespace Xilium.CefGlue
{
    public sealed class CefRuntimeException : Exception
    {
        public CefRuntimeException(string message) : base(message)
        {
        }
    }

    public static class CefRuntime
    {
        /// <summary>
        /// Load, ExecuteProcess, Initialize, RegisterSchemeHandlerFactory and the registrar and
        /// command-line methods all throw this, where the library calls into the native engine.
        /// </summary>
        internal static CefRuntimeException NoEngine() => new CefRuntimeException("No Chromium Embedded Framework engine is installed here.");

        /// <summary>Loads the engine library; there is none here.</summary>
        public static void Load() => throw NoEngine();

        public static int ExecuteProcess(CefMainArgs args, CefApp application, IntPtr windowsSandboxInfo) => throw NoEngine();

        public static void Initialize(CefMainArgs args, CefSettings settings, CefApp application, IntPtr windowsSandboxInfo) => throw NoEngine();

        public static bool RegisterSchemeHandlerFactory(string schemeName, string domainName, CefSchemeHandlerFactory factory) => throw NoEngine();
    }

    public sealed class CefMainArgs
    {
        public CefMainArgs(string[] args)
        {
            Args = args;
        }

        public string[] Args { get; }
    }

    public sealed class CefSettings
    {
        public string BrowserSubprocessPath { get; set; }

        public bool WindowlessRenderingEnabled { get; set; }

        public bool MultiThreadedMessageLoop { get; set; }

        public bool NoSandbox { get; set; }

        public int RemoteDebuggingPort { get; set; }

        public CefLogSeverity LogSeverity { get; set; }

        public CefColor BackgroundColor { get; set; }
    }

    public sealed class CefBrowserSettings
    {
        public CefState FileAccessFromFileUrls { get; set; }
    }

    public sealed class CefWindowInfo
    {
        private CefWindowInfo()
        {
        }

        public static CefWindowInfo Create() => new CefWindowInfo();

        public IntPtr ParentHandle { get; private set; }

        public string Name { get; private set; }

        public bool WindowlessRenderingEnabled { get; private set; }

        /// <summary>
        /// The transparent argument is ignored in this stub.
        /// </summary>
        public void SetAsWindowless(IntPtr parentHandle, bool transparent)
        {
            ParentHandle = parentHandle;
            WindowlessRenderingEnabled = true;
        }

        public void SetAsPopup(IntPtr parentHandle, string name)
        {
            ParentHandle = parentHandle;
            Name = name;
        }
    }

    public abstract class CefApp
    {
        protected abstract void OnRegisterCustomSchemes(CefSchemeRegistrar registrar);

        protected abstract void OnBeforeCommandLineProcessing(string processType, CefCommandLine commandLine);
    }

    public sealed class CefSchemeRegistrar
    {
        private CefSchemeRegistrar()
        {
        }

        public bool AddCustomScheme(string schemeName, CefSchemeOptions options) => throw CefRuntime.NoEngine();
    }

    public sealed class CefCommandLine
    {
        private CefCommandLine()
        {
        }

        public void AppendSwitch(string name) => throw CefRuntime.NoEngine();
    }
}
