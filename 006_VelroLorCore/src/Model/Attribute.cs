namespace VelroLor.Core.Model
{
    using System = global::System;
    using VelroLor.Core.Utility;
    using global::System;

    /// <summary>
    /// Deriving from MarshalByRefObject means instances used across AppDomain boundaries are
    /// reached through a proxy rather than copied.
    /// </summary>
    [System.ComponentModel.LicenseProvider(typeof(Licensing))]
    public class Attribute : MarshalByRefObject
    {
        /// <summary>
        /// Name of database column attribute
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Attribute value relative to its containing object's property.
        /// </summary>
        public object Value { get; set; }

        public Attribute()
        {
        }

        static Attribute()
        {
            // A failed licence check here makes Attribute unusable for the rest of the AppDomain.
            if (!System.ComponentModel.LicenseManager.IsValid(typeof(Attribute))) { throw new System.ComponentModel.LicenseException( typeof(Attribute)); }
        }
    }
}
