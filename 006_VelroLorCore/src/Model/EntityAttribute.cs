namespace VelroLor.Core.Model
{
    using System = global::System;
    using VelroLor.Core.Utility;
    /// <summary>
    /// Attribute class used in service interactions
    /// </summary>
    [System.ComponentModel.LicenseProvider(typeof(Licensing))]
    public class EntityAttribute
    {
        /// <summary>
        /// Name of database column attribute
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Attribute value relative to its containing object's property.
        /// </summary>
        public object Value { get; set; }

        /// <summary>
        /// Factory pairing a column name with its value. Any object may be passed as the value.
        /// </summary>
        public static EntityAttribute CreateAttribute(string attributeName, object attributeValue)
        {
            return null;
        }

        public EntityAttribute()
        {
        }

        /// <summary>
        /// Licence check for the attribute type exchanged with services. It runs on first use,
        /// including through CreateAttribute.
        /// </summary>
        static EntityAttribute()
        {
            if (!System.ComponentModel.LicenseManager.IsValid(typeof(EntityAttribute))) { throw new System.ComponentModel.LicenseException( typeof(EntityAttribute)); }
        }
    }
}
