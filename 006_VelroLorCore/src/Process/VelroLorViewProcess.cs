/*
 * UI process base that seals StartProcessing and adds three abstract steps: registering event
 * listeners, processing UI parameters and storing entities. Every concrete view process must
 * implement all three. Type initialization fails when LicenseManager rejects the license.
 */
namespace VelroLor.Core.Process
{
    using System = global::System;
    using VelroLor.Core.Utility;
    /// <summary>
    /// This class helps simplify implementation of UI event processes.
    /// </summary>
    [System.ComponentModel.LicenseProvider(typeof(Licensing))]
    public abstract class VelroLorViewProcess : VelroLorProcess
    {
        protected abstract void RegisterEventListeners();

        protected abstract void ProcessUiParameters();

        protected abstract void StoreEntities();

        public sealed override VelroLorProcess StartProcessing()
        {
            return null;
        }

        protected VelroLorViewProcess()
        {
        }

        static VelroLorViewProcess()
        {
            if (!System.ComponentModel.LicenseManager.IsValid(typeof(VelroLorViewProcess))) { throw new System.ComponentModel.LicenseException( typeof(VelroLorViewProcess)); }
        }
    }
}
