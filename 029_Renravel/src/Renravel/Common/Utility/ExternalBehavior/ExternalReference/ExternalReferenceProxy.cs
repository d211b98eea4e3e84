/*
 * Loads an assembly file and its chosen dependencies by reflection and turns its public classes
 * into ExternalEntity descriptions, each with its declared public instance properties and public
 * static methods. Because it derives from MarshalByRefObject, an instance created in another
 * application domain is called through a proxy, so the loading happens there. GetAssembly loads
 * the files and fills the cache that the AssemblyResolve handler answers from. GetExternalEntities
 * then walks the root classes and, recursively, their subclasses. ParseUnwantedTypeExpressions
 * reduces each type name to a short form.
 */
using Renravel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Renravel.Common.Utility.ExternalBehavior.ExternalReference
{
	[Serializable]
	public class ExternalReferenceProxy : MarshalByRefObject
	{
		/// <summary>
		/// Maps an assembly's full name to a loaded dependency; GetAssembly fills it and
		/// CurrentDomainAssemblyResolve reads it.
		/// </summary>
		[NonSerialized]
		private readonly Dictionary<string, Assembly> _cache;

		public ExternalReferenceProxy()
		{
			this._cache = new Dictionary<string, Assembly>();
		}

		public ExternalReferenceDetailInformation GetExternalReferenceInformation(string referencePath, IList<string> dependencies)
		{
			Assembly assembly = this.GetAssembly(referencePath, dependencies);
			// If no file matched referencePath, GetAssembly returns null and this line throws
			// NullReferenceException.
			ExternalReferenceDetailInformation refInfo = new ExternalReferenceDetailInformation() { Name = assembly.ManifestModule.Name.RemoveAll(".dll") };
			refInfo.ExternalEntities.AddRange(GetExternalEntities(assembly));

			return refInfo;
		}

		private static List<ExternalEntity> GetExternalEntities(Assembly assembly)
		{
			List<ExternalEntity> externalEntities = new List<ExternalEntity>();
			// IsPublic is false for nested types, so only top-level public classes are considered.
			List<Type> types = assembly.GetTypes().Where(type => type.IsClass && type.IsPublic).ToList();

			// Roots are classes whose direct base is named Object. With class A, class B : A and
			// class C : B, the loop starts at A, and the recursion adds B and then C, each linked
			// to its parent.
			foreach (Type type in types.Where(type => type.BaseType != null && type.BaseType.Name == "Object"))
			{
				ExternalEntity tableEntity = new ExternalEntity(type.Namespace, type.Name);
				tableEntity.ExternalProperties.AddRange(GetExternalProperties(type));
				tableEntity.ExternalMethods.AddRange(GetExternalMethods(type));
				externalEntities.Add(tableEntity);
				AddAllInheritances(types, tableEntity, ref externalEntities);
			}

			return externalEntities;
		}

		private static void AddAllInheritances(List<Type> types, ExternalEntity parentEntity, ref List<ExternalEntity> externalEntities)
		{
			// Matches children by the base type's namespace and name rather than by type identity.
			// The search is depth-first, so each parent appears before its children.
			foreach (Type type in types.Where(type => type.BaseType != null && type.BaseType.Namespace == parentEntity.Namespace && type.BaseType.Name == parentEntity.EntityName))
			{
				ExternalEntity externalEntity = new ExternalEntity(type.Namespace, type.Name, parentEntity);
				externalEntity.ExternalProperties.AddRange(GetExternalProperties(type));
				externalEntity.ExternalMethods.AddRange(GetExternalMethods(type));
				externalEntities.Add(externalEntity);
				AddAllInheritances(types, externalEntity, ref externalEntities);
			}
		}

		private static List<ExternalProperty> GetExternalProperties(Type type)
		{
			List<ExternalProperty> externalProperties = new List<ExternalProperty>();
			// DeclaredOnly leaves out inherited properties, which the parent entity already lists.
			foreach (PropertyInfo propertyInfo in type.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
			{
				ExternalProperty externalProperty = new ExternalProperty()
				{
					PropertyName = propertyInfo.Name,
					VariableName = propertyInfo.Name.FirstCharToLower(),
					PropertyType = ParseUnwantedTypeExpressions(Convert.ToString(propertyInfo.PropertyType), out bool isListType, out bool isNullable),
					IsList = isListType,
					IsNullable = isNullable
				};

				externalProperties.Add(externalProperty);
			}

			return externalProperties;
		}

		/// <summary>
		/// String, Int32, DateTime, Decimal and Boolean map to short names, and their Nullable
		/// forms also set isNullable; any other name comes back unchanged.
		/// </summary>
		private static string ParseUnwantedTypeExpressions(string propertyType, out bool isListType, out bool isNullable)
		{
			isListType = false;
			isNullable = false;

			switch (propertyType)
			{
				case "System.String": return "string";

				case "System.Nullable`1[System.Int32]": isNullable = true; return "int";
				case "System.Int32": return "int";

				case "System.Nullable`1[System.DateTime]": isNullable = true; return "DateTime";
				case "System.DateTime": return "DateTime";

				case "System.Decimal": return "Decimal";
				case "System.Nullable`1[System.Decimal]": isNullable = true; return "Decimal";

				case "System.Boolean": return "bool";
				case "System.Nullable`1[System.Boolean]": isNullable = true; return "bool";
			}

			// The text between the first '[' and the last ']' is parsed again, and then isListType
			// is forced true. For example,
			// "System.Collections.Generic.List`1[System.Nullable`1[System.Int32]]" gives "int"
			// with both flags true.
			if (propertyType.Contains("System.Collections.Generic.List`1"))
			{
				int indexOfOpen = propertyType.IndexOf('[');
				int indexOfClose = propertyType.LastIndexOf(']');
				string listType = ParseUnwantedTypeExpressions(propertyType.Substring(indexOfOpen + 1, indexOfClose - (indexOfOpen + 1)), out isListType, out isNullable);
				isListType = true;
				return listType;
			}
			return propertyType;
		}

		private static List<ExternalMethod> GetExternalMethods(Type type)
		{
			List<ExternalMethod> externalMethods = new List<ExternalMethod>();
			// Only public static methods declared on the type itself are described; instance
			// methods are not listed.
			foreach (MethodInfo methodInfo in type.GetMethods(BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly))
			{
				ExternalMethod tableMethod = new ExternalMethod() { Name = methodInfo.Name };
				string returnType = ParseUnwantedTypeExpressions(Convert.ToString(methodInfo.ReturnType), out bool isListType, out bool isNullable);

				// A return value whose parsed name is not empty becomes a single output named
				// Result, carrying the same list and nullable flags.
				if (returnType.IsNotEmpty())
				{
					tableMethod.Outputs.Add(new ExternalProperty() { PropertyType = returnType, IsList = isListType, IsNullable = isNullable, PropertyName = "Result", VariableName = "Result" });
				}

				tableMethod.Inputs.AddRange(GetMethodInputParameters(methodInfo));
				externalMethods.Add(tableMethod);
			}

			return externalMethods;
		}

		/// <summary>
		/// Parameters are described like properties, in declaration order. A ref or out type ends
		/// in '&amp;', so it falls through the parse unchanged.
		/// </summary>
		private static List<ExternalProperty> GetMethodInputParameters(MethodInfo methodInfo)
		{
			List<ExternalProperty> externalProperties = new List<ExternalProperty>();

			foreach (ParameterInfo parameterInfo in methodInfo.GetParameters())
			{
				ExternalProperty externalProperty = new ExternalProperty()
				{
					PropertyName = parameterInfo.Name,
					VariableName = parameterInfo.Name.FirstCharToLower(),
					PropertyType = ParseUnwantedTypeExpressions(Convert.ToString(parameterInfo.ParameterType), out bool isListType, out bool isNullable),
					IsList = isListType,
					IsNullable = isNullable
				};

				externalProperties.Add(externalProperty);
			}

			return externalProperties;
		}

		/// <summary>
		/// Subscribes the resolve handler, then scans the folder of referencePath. The file equal
		/// to referencePath, ignoring case, is the result. Files whose path exactly matches an
		/// entry in dependencies are loaded and cached by full name, so the runtime can resolve
		/// them later.
		/// </summary>
		private Assembly GetAssembly(string referencePath, IList<string> dependencies)
		{
			AppDomain.CurrentDomain.AssemblyResolve += this.CurrentDomainAssemblyResolve;
			Assembly baseAssembly = null;
			string directory = Path.GetDirectoryName(referencePath);

			// GetDirectoryName returns null for a root path; then nothing is loaded and null is
			// returned.
			if (directory != null)
			{
				foreach (string dllFile in Directory.EnumerateFiles(directory, "*.dll"))
				{
					if (dllFile.Equals(referencePath, StringComparison.InvariantCultureIgnoreCase))
					{
						baseAssembly = Assembly.LoadFrom(dllFile);
					}
					else if (dependencies != null && dependencies.Contains(dllFile))
					{
						Assembly assembly = Assembly.LoadFrom(dllFile);
						this._cache[assembly.FullName] = assembly;
					}
				}
			}

			return baseAssembly;
		}

		/// <summary>
		/// Answers the runtime's request by looking up the requested name among the cached full
		/// names; null means this handler has no match.
		/// </summary>
		private Assembly CurrentDomainAssemblyResolve(object sender, ResolveEventArgs args)
		{
			if (this._cache.ContainsKey(args.Name))
			{
				return this._cache[args.Name];
			}

			return null;
		}
	}
}
