/*
 * Holds the property values of a complex-type instance, keyed by property name. Lookups on plain
 * names read this collection directly. A dotted name is treated as a path: each segment is
 * resolved in the nested instance's own PropertyValues collection, so one value can be reached
 * through several levels of nested instances.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Renravel.Common;
using Renravel.Common.Collection;

namespace MiriRa.TypeDefinition
{
    /// <summary>  Provides a collection of type definition instances. </summary>
    public class TypeDefinitionInstancePropertyValueCollection : IEnumerable<KeyValuePair<string, TypeDefinitionInstance>>
    {
        private readonly OrderedDictionary<string, TypeDefinitionInstance> r_propertyValues;
        
        public TypeDefinitionInstancePropertyValueCollection()
        {
            r_propertyValues = new OrderedDictionary<string, TypeDefinitionInstance>();
        }

        /// <summary>
        /// The getter returns null for an unknown plain name instead of throwing. Dotted names are
        /// handed to the path resolver.
        /// </summary>
        public TypeDefinitionInstance this[string propertyName]
        {
            get
            {
                // Any dot marks a qualified path, so a key that itself contains a dot cannot be
                // read back through this check.
                if(propertyName.Contains("."))
                {
                    return GetPropertyValueWithQualifiedName(propertyName);
                }

                if(!r_propertyValues.TryGetValue(propertyName, out TypeDefinitionInstance typeDefinitionInstance))
                {
                    return null;
                }
                return typeDefinitionInstance;
            }
            // The setter stores the key exactly as given and does not split dotted names.
            set => r_propertyValues[propertyName] = value;
        }

        /// <summary> Gets an IEnumerator of all of the TypeDefinitionInstances. </summary>
        public IEnumerator<KeyValuePair<string, TypeDefinitionInstance>> GetEnumerator()
        {
            return r_propertyValues.GetEnumerator();
        }
        
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary> Returns true if a property instance with the supplied name exists in the collection. </summary>
        /// <param name="propertyName">The name of the property to check for</param>
        public bool ContainsValueForProperty(string propertyName)
        {
            try
            {
                // Only keys stored in this collection are checked; a dotted path is not followed
                // into nested instances.
                return r_propertyValues.ContainsKey(propertyName);
            }
            catch(Exception ex)
            {
                ExceptionLogger.LogException(ex, string.Format("checking if collection [{1}] contains the property [{0}]", 
                                             propertyName, GetType()));
                throw;
            }
        }

        /// <summary> Removes a property with the supplied name from the collection. </summary>
        /// <param name="propertyName">The name of the property to remove</param>
        public bool RemoveValueForProperty(string propertyName)
        {
            try
            {
                // Like the check above, this works only on keys stored in this collection and
                // never on nested paths.
                return r_propertyValues.Remove(propertyName);
            }
            catch(Exception ex)
            {
                ExceptionLogger.LogException(ex, string.Format("removing property [{0}] from collection [{1}]", 
                                             propertyName, GetType()));
                throw;
            }
        }

        /// <summary>
        /// Walks a dotted path one segment at a time. For example, "Address.City" splits into
        /// ["Address", "City"]: "Address" is read here, then "City" is read from that instance's
        /// PropertyValues.
        /// </summary>
        private TypeDefinitionInstance GetPropertyValueWithQualifiedName(string propertyName)
        {
            string[] propertyNames = propertyName.Split('.');
            TypeDefinitionInstance typeDefinitionInstance = this[propertyNames[0]];
            for (int i = 1; i < propertyNames.Length; i++)
            {
                typeDefinitionInstance = typeDefinitionInstance.PropertyValues[propertyNames[i]];
                // A missing later segment throws here, whereas a missing plain name makes the
                // indexer return null.
                if (typeDefinitionInstance == null)
                {
                    throw new InvalidOperationException($"Cannot find property {propertyNames[i]} in {propertyName}");
                }
            }
            return typeDefinitionInstance;
        }
    }
}
