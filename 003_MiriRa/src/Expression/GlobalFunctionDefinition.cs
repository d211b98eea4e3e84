/*
 * Holds a fixed static table of global functions and the data type each returns. The table is
 * built once in the static constructor and the constructor is private, so these entries are the
 * only instances; GetDataType maps a name to its return type and GlobalFunctionNames lists the
 * known names.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Renravel.Common;
using MiriRa.TypeDefinition;

namespace MiriRa.Expression
{
	public class GlobalFunctionDefinition
	{
		/// <summary>
		/// Keyed by exact name with the default case-sensitive string comparison, so "ismissing" is
		/// not found.
		/// </summary>
		private static readonly Dictionary<String, GlobalFunctionDefinition> _existingFunctions;

		private String _functionName;
		private ITypeDefinition _typeDefinition;

		/// <summary>
		/// Exposes the dictionary's live key collection rather than a copy.
		/// </summary>
		public static IEnumerable<String> GlobalFunctionNames
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return _existingFunctions.Keys; }
		}

		public String FunctionName
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return this._functionName; }
			
			[MethodImpl(MethodImplOptions.NoInlining)]
			private set { this._functionName = value; }
		}

		public ITypeDefinition TypeDefinition
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return this._typeDefinition; }

			[MethodImpl(MethodImplOptions.NoInlining)]
			private set { this._typeDefinition = value; }
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		static GlobalFunctionDefinition()
		{
			// IsMissing and IsNotMissing return boolean and TypeOf returns text; a name not
			// entered here is unknown to GetDataType.
			_existingFunctions = new Dictionary<String, GlobalFunctionDefinition>
			{
				{ "IsMissing", new GlobalFunctionDefinition("IsMissing", new BooleanTypeDefinition()) },
				{ "IsNotMissing", new GlobalFunctionDefinition("IsNotMissing", new BooleanTypeDefinition()) },				
				{ "TypeOf", new GlobalFunctionDefinition("TypeOf", new TextTypeDefinition()) }
			};			
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private GlobalFunctionDefinition(String functionName, ITypeDefinition typeDefinition)
		{
			this.FunctionName = functionName;
			this.TypeDefinition = typeDefinition;
		}

		/// <summary>
		/// Gets the data type returned by the specified global function.
		/// </summary>
		/// <param name="functionName">Name of the function.</param>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static ITypeDefinition GetDataType(String functionName)
		{
			try
			{
				GlobalFunctionDefinition result = null;
				// TryGetValue leaves result null for an unknown name; a null name makes the
				// dictionary throw, which is logged and rethrown.
				_existingFunctions.TryGetValue(functionName, out result);
					
				// Never returns null: "TypeOf" gives its text type, and an unknown name such as
				// "Foo" gives a new InvalidTypeDefinition.
				return null != result ? result.TypeDefinition : new InvalidTypeDefinition();
			}
			catch (Exception ex)
			{
				ExceptionLogger.LogException(ex, "Error retrieving data type for " + functionName);
				throw;
			}
		}
	}
}
