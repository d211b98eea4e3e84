/*
 * Carries the license facts read by the proxy back from the temporary domain. Being serializable,
 * it crosses the domain boundary as a copy. The proxy fills each field only when the matching
 * library method exists and returns a value, so unset fields stay null, false or 0.
 */
using System;
using System.Runtime.CompilerServices;

namespace MiriRa.Project.Dependency
{
    [Serializable]
    public class ProjectDependencyResult
    {
        /// <summary>
        /// Null when the GetProductId method is missing or returns null.
        /// </summary>
        private string productIdentifier;
        private bool fullVersionLicense;
        private bool evaluationLicense;
        private bool evaluationLicenseExpired;
        /// <summary>
        /// Filled only when evaluationLicense is true and a day count was returned, so 0 can mean
        /// either no evaluation license or zero days left.
        /// </summary>
        private int remainingEvaluationDays;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ProjectDependencyResult()
        {

        }

        public string ProductIdentifier
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => productIdentifier;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => productIdentifier = value;
        }

        public bool IsFullVersionLicense
        {
	        [MethodImpl(MethodImplOptions.NoInlining)]
            get => fullVersionLicense;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => fullVersionLicense = value;
        }

        public bool IsEvaluationLicense
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => evaluationLicense;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => evaluationLicense = value;
        }

        public bool IsEvaluationLicenseExpired
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => evaluationLicenseExpired;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => evaluationLicenseExpired = value;
        }

        public int RemainingEvaluationDays
        {
	        [MethodImpl(MethodImplOptions.NoInlining)]
            get => remainingEvaluationDays;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => remainingEvaluationDays = value;
        }
    }
}
