/*
 * Builds, when constructed, a private list of the string values of the runtime type's public
 * static properties that carry the IlKeyword attribute; the only such property here yields
 * "Entity".
 */
using MiriRa.Translation;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace MiriRa.Entity
{
    public class EntityIlKeywordProviderService : IlKeywordProviderService
    {
        public const string ENTITY = "Entity";
        private List<string> ilKeywordValues;

        [IlKeyword]
        public static string Entity
        {
            get { return ENTITY; }
        }

        public EntityIlKeywordProviderService()
        {
            InitIlKeywordValues();
        }

        void InitIlKeywordValues()
        {
            ilKeywordValues = new List<string>();
            var objectTypeInfo = GetType();
            // Without FlattenHierarchy, public static properties declared on base classes are not
            // returned, so only the runtime type's own keyword properties are collected.
            PropertyInfo[] properties = objectTypeInfo.GetProperties(BindingFlags.Public | BindingFlags.Static | BindingFlags.GetProperty);
            foreach (PropertyInfo prop in properties)
            {
                if (Attribute.IsDefined(prop, typeof(IlKeywordAttribute)))
                {
                    // A null target works because the properties are static; a keyword property
                    // returning null would make ToString throw.
                    ilKeywordValues.Add(prop.GetValue(null, null).ToString());
                }
            }
        }
    }
}
