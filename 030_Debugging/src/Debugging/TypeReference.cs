/*
 * Holds a type's name and namespace as an immutable value, taken either from a reflected Type or
 * from two given strings. ToString shows only the name, wrapped in angle brackets.
 */
using System;
using System.Runtime.CompilerServices;

namespace Debugging
{
	public struct TypeReference
	{
		private readonly string _typeName;
		private readonly string _typeNamespace;

		/// <summary>
		/// Never assigned, so Null is the default struct, with both strings null.
		/// </summary>
		private static readonly TypeReference _null_tr;

		public static TypeReference Null
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return _null_tr;
			}
		}

		public string TypeNamespace
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return this._typeNamespace; }
		}

		public string TypeName
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return this._typeName; }
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public TypeReference(Type type)
		{
			this._typeName = type.Name;
			this._typeNamespace = type.Namespace;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public TypeReference(string typeName, string typeNamespace)
		{
			this._typeName = typeName;
			this._typeNamespace = typeNamespace;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override string ToString()
		{
			// The namespace is left out, so a type named String prints as <String> whatever its
			// namespace.
			return string.Format("<{0}>", this._typeName);
		}
	}
}
