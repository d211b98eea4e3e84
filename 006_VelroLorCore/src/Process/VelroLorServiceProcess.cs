/*
 * Service-side process base that seals StartProcessing, so concrete service processes plug in only
 * through the protected VelroLorProcess hooks. Like its base, it fails type initialization when
 * LicenseManager rejects its license.
 */
namespace VelroLor.Core.Process
{
    using System = global::System;
    using VelroLor.Core.Utility;
    /// <summary>
    /// This class helps simplify implementation of service (non UI) event processes.
    /// </summary>
    [System.ComponentModel.LicenseProvider(typeof(Licensing))]
    public abstract class VelroLorServiceProcess : VelroLorProcess
    {
        public sealed override VelroLorProcess StartProcessing()
        {
            return null;
        }

        protected VelroLorServiceProcess()
        {
        }

        static VelroLorServiceProcess()
        {
            if (!System.ComponentModel.LicenseManager.IsValid(typeof(VelroLorServiceProcess))) { throw new System.ComponentModel.LicenseException( typeof(VelroLorServiceProcess)); }
        }
    }

}
