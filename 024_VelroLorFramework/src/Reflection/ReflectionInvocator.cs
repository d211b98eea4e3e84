using System;
using System.Reflection;

namespace VelroLor.Framework.Reflection
{
    /// <summary>
    /// Helper class that encapsulate reflection logic.
    /// </summary>
    public static class ReflectionInvocator
    {
        /// <summary>
        /// Gets the instance field value.
        /// </summary>
        /// <param name="instance">The instance object.</param>
        /// <param name="fieldName">Name of the field.</param>
        /// <param name="withBasePrivate">Determines whether to look at base class or not.</param>
        /// <returns></returns>
        public static object GetFieldValue(object instance, string fieldName, bool withBasePrivate = false)
        {
            // A null instance throws NullReferenceException here, before any lookup happens.
            Type type = instance.GetType();
            // Only Instance is passed in. FindField adds Public and NonPublic, so both public and
            // private fields are found.
            FieldInfo field = FindField(type, BindingFlags.Instance, fieldName, withBasePrivate);
            GuardNotFound(field, fieldName, type.FullName, "field");

            return field.GetValue(instance);
        }

        /// <summary>
        /// Gets the static field value.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="fieldName">Name of the field.</param>
        /// <param name="withBasePrivate">Determines whether to look at base class or not.</param>
        /// <returns></returns>
        public static object GetFieldValue(Type type, string fieldName, bool withBasePrivate = false)
        {
            FieldInfo field = FindField(type, BindingFlags.Static, fieldName, withBasePrivate);
            GuardNotFound(field, fieldName, type.FullName, "field");

            // A static field is read with a null target.
            return field.GetValue(null);
        }

        /// <summary>
        /// With NonPublic, GetField does not return private fields declared on base classes. So
        /// when withBasePrivate is set, the search climbs BaseType until it finds a match or
        /// reaches object, whose base is null. The merged flags are passed down unchanged.
        /// </summary>
        private static FieldInfo FindField(Type type, BindingFlags bindingFlags, string fieldName, bool withBasePrivate)
        {
            // for faster approach, we ignore parameter and always try to load field using public and private.
            bindingFlags = BindingFlags.Public | BindingFlags.NonPublic | bindingFlags;
            FieldInfo field = type.GetField(fieldName, bindingFlags);

            if (field == null && type.BaseType != null && withBasePrivate)
            {
                field = FindField(type.BaseType, bindingFlags, fieldName, true);
            }
            return field;
        }

        public static object GetPropertyValue(object instance, string propertyName, object[] index = null,
            bool withBasePrivate = false)
        {
            Type type = instance.GetType();
            PropertyInfo property = FindProperty(type, BindingFlags.Instance, propertyName, withBasePrivate);
            GuardNotFound(property, propertyName, type.FullName, "property");

            // Leave index null for an ordinary property. An indexer needs one value per index
            // parameter.
            return property.GetValue(instance, index);
        }

        public static object GetPropertyValue(Type type, string propertyName, object[] index = null,
            bool withBasePrivate = false)
        {
            PropertyInfo property = FindProperty(type, BindingFlags.Static, propertyName, withBasePrivate);
            GuardNotFound(property, propertyName, type.FullName, "property");

            return property.GetValue(null, index);
        }

        private static PropertyInfo FindProperty(Type type, BindingFlags bindingFlags, string propertyName, bool withBasePrivate)
        {
            // for faster approach, we ignore parameter and always try to load property using public and private.
            bindingFlags = BindingFlags.Public | BindingFlags.NonPublic | bindingFlags;
            // This follows the same base-class climb as FindField, because private properties of
            // base classes are not returned directly.
            PropertyInfo property = type.GetProperty(propertyName, bindingFlags);

            if (property == null && type.BaseType != null && withBasePrivate)
            {
                property = FindProperty(type.BaseType, bindingFlags, propertyName, true);
            }
            return property;
        }

        public static object InvokeMethod(object instance, string methodName, object[] parameters,
            Type[] types = null, bool withBasePrivate = false)
        {
            Type type = instance.GetType();
            MethodInfo methodInfo = FindMethod(type, BindingFlags.Instance, methodName, types, withBasePrivate);
            GuardNotFound(methodInfo, methodName, type.FullName, "method");

            // Exceptions thrown inside the target method arrive wrapped in
            // TargetInvocationException.
            return methodInfo.Invoke(instance, parameters);
        }

        public static object InvokeMethod(Type type, string methodName, object[] parameters, 
            Type[] types = null, bool withBasePrivate = false)
        {
            MethodInfo methodInfo = FindMethod(type, BindingFlags.Static, methodName, types, withBasePrivate);
            GuardNotFound(methodInfo, methodName, type.FullName, "method");

            return methodInfo.Invoke(null, parameters);
        }

        private static MethodInfo FindMethod(Type type, BindingFlags bindingFlags, string methodName, Type[] types, bool withBasePrivate)
        {
            // for faster approach, we ignore parameter and always try to load method using public and private.
            bindingFlags = BindingFlags.Public | BindingFlags.NonPublic | bindingFlags;
            // Without types, GetMethod throws AmbiguousMatchException when the name is overloaded
            // under these flags. Pass types to select one overload.
            MethodInfo methodInfo = types == null ? type.GetMethod(methodName, bindingFlags) : 
                type.GetMethod(methodName, bindingFlags, null, types, null);

            if (methodInfo == null && type.BaseType != null && withBasePrivate)
            {
                methodInfo = FindMethod(type.BaseType, bindingFlags, methodName, types, true);
            }
            return methodInfo;
        }

        /// <summary>
        /// Every lookup ends here. A missing member therefore surfaces as an ApplicationException
        /// naming the member and the class, not as a NullReferenceException later.
        /// </summary>
        private static void GuardNotFound(MemberInfo memberInfo, string memberName, 
            string typeFullName, string memberTypeText)
        {
            if (memberInfo == null)
            {
                throw new ApplicationException(
                    $"Failed to find {memberTypeText} '{memberName}' on class '{typeFullName}'.");
            }
        }
    }
}
