/*
 * Contract through which a bundle UI reaches the running bundle. Through it the UI reads packages,
 * variables, the manifest and the command line, sets plan request states, starts applying with Go,
 * and handles cancel, errors, logging and condition or string evaluation. A UI receives an
 * implementation through IBundleUIFactory.CreateBundleUI.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace EvneVex.BundleApplicationFramework
{
    public interface IBundleApplication
    {
        bool AllowRestart { get; }
        bool RestartRequired { get; }
        int PackageCount { get; }
        IEnumerable<BundlePackage> Packages { get; }

        BundleAction PlanAction { get; }
        BundleResumeType ResumeType { get; }
        bool RollingBack { get; }

        /// <summary>
        /// The overloads look up a package either by its position or by its string id.
        /// </summary>
        BundlePackage GetPackage(int index);
        BundlePackage GetPackage(string id);

        bool CheckCanceled();
        bool CheckFailed();
        void CloseSplashScreen();
        void Cancel();
        bool PromptCancel(string message, string caption);
        bool SendCancelPrompt();
        bool Error(int errorCode);

        void DisallowRestart();

        void Go();

        void GoWithAction(BundleAction action);

        string[] GetCommandLineArguments();
        XDocument GetManifest();
        string GetStringVariable(string name);
        /// <summary>
        /// Returns a nullable long, so a missing value can be reported as null rather than as a
        /// sentinel number.
        /// </summary>
        long? GetNumericVariable(string name);
        Version GetVersionVariable(string name);

        void UIReady();

        void SetVariable(string name, string value);
        void SetVariable(string name, long value);
        void SetVariable(string name, Version value);
        /// <summary>
        /// Each value kind (string, long, Version) has a matching setter and try-get overload, and
        /// the try form reports success through its bool result.
        /// </summary>
        bool TryGetVariable(string name, out string value);
        bool TryGetVariable(string name, out long value);
        bool TryGetVariable(string name, out Version value);
        void SetPlanPackageRequestState(string packageId, BundleRequestState requestState);
        void SetPlanFeatureRequestState(string packageId, string featureId, BundleFeatureState requestState);

        int SendEmbeddedError(int code, string message, int uiHint);

        string GetBundleLogPath();
        void LogMessage(string format, params string[] args);
        void LogError(int errorCode, string format, params string[] args);

        bool EvaluateCondition(string condition);
        string FormatString(string format);

        void ParseCommandLine();

        void DetectAgain();
    }
}
