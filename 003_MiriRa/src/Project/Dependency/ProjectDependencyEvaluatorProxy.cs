/*
 * Runs inside a separate application domain and inspects a core library assembly by reflection. It
 * finds two types by simple name, sets three static identity properties on the first, and calls
 * parameterless static methods on the second. Each method's result is turned into text and parsed
 * back into a product identifier or a license result. Deriving from MarshalByRefObject lets the
 * service call it across the domain boundary, so the assembly loads only in that domain.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Renravel.Common;

namespace MiriRa.Project.Dependency
{
    [Serializable]
    public class ProjectDependencyEvaluatorProxy : MarshalByRefObject
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string LoadProductIdentifier(string groupName, string projectName, string projectId, string dependencyAssemblyPath)
        {
            try
            {
                // LoadFrom loads into the domain this object lives in. When the service creates
                // the proxy, that is the temporary domain, so the assembly is released when that
                // domain unloads.
                var assembly = Assembly.LoadFrom(dependencyAssemblyPath);
                var types = assembly.GetTypes();

                // Types are matched by simple name only, ignoring namespace, and the first match
                // wins.
                var systemType = types.FirstOrDefault(type => type != null && type.Name == "ALDENORSystem");
                var licensingType = types.FirstOrDefault(type => type != null && type.Name == "Licensing");

                // Both types are needed. Otherwise nothing is set and null is returned.
                if (systemType != null && licensingType != null)
                {
	                // These static properties are set before any call, because the methods are
	                // invoked with no arguments and this static state is the only input this code
	                // gives them.
	                SetProperty("Group", groupName, systemType);
					SetProperty("Name", projectName, systemType);
					SetProperty("Value", projectId, systemType);

	                return GetMethodResult("GetProductId", licensingType);
                }

                return null;
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, $"loading product identifier for project [{projectName}]");
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ProjectDependencyResult LoadProjectLicense(string groupName, string projectName, string projectId, string dependencyAssemblyPath)
        {
            try
            {
                var assembly = Assembly.LoadFrom(dependencyAssemblyPath);
                var types = assembly.GetTypes();

                Type baseType = types.FirstOrDefault(t => t?.Name == "ALDENORSystem");
                Type derivedType = types.FirstOrDefault(t => t?.Name == "Licensing");

                // The result starts at null, false, false, false and 0. A field keeps its default
                // when a type or method is missing or a method returns null.
                var result = new ProjectDependencyResult();

                if (baseType != null && derivedType != null)
                {
	                SetProperty("Group", groupName, baseType);
                    SetProperty("Name", projectName, baseType);
                    SetProperty("Value", projectId, baseType);

                    result.ProductIdentifier = GetMethodResult("GetProductId", derivedType);

                    var fullVersionLicenseResultString = GetMethodResult("IsFullVersionLicense", derivedType);

                    // Convert.ToString of a bool gives "True" or "False", which bool.Parse reads
                    // back: true becomes "True" and then true again.
                    if (fullVersionLicenseResultString.IsNotEmpty())
                    {
	                    result.IsFullVersionLicense = bool.Parse(fullVersionLicenseResultString);
                    }

					var isEvaluationLicenseResultString = GetMethodResult("IsEvaluationLicense", derivedType);

                    if (isEvaluationLicenseResultString.IsNotEmpty())
                    {
	                    result.IsEvaluationLicense = bool.Parse(isEvaluationLicenseResultString);

                        // Remaining days are requested only for an evaluation license. A returned
                        // 14 becomes "14" and parses to 14; otherwise the field stays 0.
                        if (result.IsEvaluationLicense)
                        {
							var remainingEvaluationDaysResultString = GetMethodResult("RemainingEvaluationDays", derivedType);

							if (remainingEvaluationDaysResultString.IsNotEmpty())
							{
                                result.RemainingEvaluationDays = int.Parse(remainingEvaluationDaysResultString);
                            }
                        }
                    }

                    var isEvaluationLicenseExpiredResultString = GetMethodResult("IsEvaluationLicenseExpired", derivedType);

                    if (isEvaluationLicenseExpiredResultString.IsNotEmpty())
                    {
	                    result.IsEvaluationLicenseExpired = bool.Parse(isEvaluationLicenseExpiredResultString);
                    }
                }

                return result;
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, $"loading project license for project [{projectName}]");
                throw;
            }
        }

        /// <summary>
        /// Sets a public static property, passing null as the target. A property that is not found
        /// is skipped without error.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SetProperty(string propertyName, string value, Type type)
        {
            PropertyInfo property = type.GetProperty(propertyName, BindingFlags.Static | BindingFlags.Public | BindingFlags.GetProperty);

            if (property != null)
            {
                property.SetValue(null, value, null);
            }
        }

        /// <summary>
        /// Invokes a static method, public or non-public, with no arguments. Returns its result as
        /// text, or null when the method is missing or returns null.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private string GetMethodResult(string methodName, Type type)
        {
            var method = type.GetMethod(methodName, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);

            if (method != null)
            {
	            var result = method.Invoke(null, null);

	            if (result == null)
	            {
		            return null;
	            }

                return Convert.ToString(result);
            }

            return null;
        }
    }
}
