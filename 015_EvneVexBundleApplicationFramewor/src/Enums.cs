/*
 * Enumerations shared by the bundle application and UI interfaces, covering actions, package and
 * feature states, apply phases, cache operations, progress actions, error kinds and callback
 * results. Most of them start at an explicit zero Unknown or None member, so a default value reads
 * as that member. BundleErrorType, BundleInstallMessage and BundlePackageCacheType instead start
 * at their first listed member.
 */
namespace EvneVex.BundleApplicationFramework
{
    public enum BundleAction
    {
        Unknown = 0,
        Help,
        Layout,
        Uninstall,
        Cache,
        Install,
        Modify,
        Repair,
        UpdateReplace,
        UpdateReplaceEmbedded,
    }

    public enum BundleActionState
    {
        None = 0,
        Uninstall,
        Install,
        AdminInstall,
        Modify,
        Mend,
        Repair,
        MinorUpgrade,
        MajorUpgrade,
        Patch,
    }

    public enum BundleApplyPhase
    {
        Unknown = 0,
        Acquire,
        Execute,
        Rollback,
    }

    public enum BundleCacheOperation
    {
        Unknown = 0,
        Copy,
        Download,
        Extract,
    }

    public enum BundleErrorType
    {
        Elevate,
        WindowsInstaller,
        ExePackage,
        HttpServerAuthentication,
        HttpProxyAuthentication,
        Apply,
    }

    public enum BundleFeatureState
    {
        Unknown = 0,
        Absent,
        Advertised,
        Local,
        Source,
    }

    public enum BundleInstallMessage
    {
        /// <summary>
        /// Members take implicit values from zero, so FatalExit is 0 and CommonData is 11, and the
        /// internally generated group continues from there with Initialize at 12 and RMFilesInUse
        /// at 15.
        /// </summary>
        FatalExit,
        Error,
        Warning,
        User,
        Info,
        FilesInUse,
        ResolveSource,
        OutOfDiskSpace,
        ActionStart,
        ActionData,
        Progress,
        CommonData,

        // Internally generated messages
        Initialize,
        Terminate,
        ShowDialog,
        RMFilesInUse,
    }

    public enum BundlePackageCacheType
    {
        /// <summary>
        /// No is 0, so a default value of this type means No.
        /// </summary>
        No,
        Yes,
        Always,
    }

    public enum BundlePackageState
    {
        Unknown = 0,
        Obsolete,
        Absent,
        Cached,
        Present,
        Superseded,
    }

    public enum BundlePackageType
    {
        Unknown = 0,
        Exe,
        Msi,
        Msp,
        Msu,
        BundleUpgrade,
        BundleAddon,
        BundlePatch,
        BundleDetect,
    }

    public enum BundleProgressAction
    {
        Unknown = 0,
        /// <summary>
        /// Each First and Last member shares its value with a real action: FirstCacheAction and
        /// CacheCopy are 1, LastCacheAction and CacheExtract are 3, FirstExecuteAction and
        /// ExecuteUninstall are 4, and LastExecuteAction and ExecutePatch are 12. Comparing against
        /// them therefore gives the cache range 1 to 3 and the execute range 4 to 12.
        /// </summary>
        FirstCacheAction,
        CacheCopy = 1,
        CacheDownload,
        LastCacheAction,
        CacheExtract = 3,
        FirstExecuteAction,
        ExecuteUninstall = 4,
        ExecuteInstall,
        ExecuteAdminInstall,
        ExecuteModify,
        ExecuteMend,
        ExecuteRepair,
        ExecuteMinorUpgrade,
        ExecuteMajorUpgrade,
        LastExecuteAction,
        ExecutePatch = 12,
    }

    public enum BundleRelatedOperation
    {
        None = 0,
        Downgrade,
        MinorUpgrade,
        MajorUpgrade,
        Remove,
        Install,
        Repair,
    }

    public enum BundleRelationType
    {
        None = 0,
        Detect,
        Upgrade,
        Addon,
        Patch,
        Dependent,
        Update,
    }

    public enum BundleRequestState
    {
        None = 0,
        ForceAbsent,
        Absent,
        Cache,
        Present,
        Repair,
    }

    public enum BundleResult
    {
        /// <summary>
        /// Error is the only negative value, None is 0, and the rest count up from Ok at 1 to
        /// Timeout at 15.
        /// </summary>
        Error = -1,
        None = 0,
        Ok,
        Cancel,
        Abort,
        Retry,
        Ignore,
        Yes,
        No,
        Close,
        Help,
        TryAgain,
        Continue,
        Download,
        Restart,
        Suspend,
        Timeout,
    }

    public enum BundleResumeType
    {
        None = 0,
        Invalid,
        Interrupted,
        RebootPending,
        Reboot,
        Suspend,
        Arp,
    }

    public enum BundleSameVersionAction
    {
        Unknown = 0,
        /// <summary>
        /// Obsolete alias of Unknown with the same value 0, so InstallSideBySide is still 1 and
        /// Upgrade 2.
        /// </summary>
        [System.Obsolete] Unkown = 0,
        InstallSideBySide,
        Upgrade,
    }
}
