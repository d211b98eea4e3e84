/*
 * Describes one reflected property, parameter or return value by its simplified type name, its
 * member and variable names, and its list and nullable flags.
 */
using System;
using System.Linq;

namespace Renravel.Common.Utility.ExternalBehavior.ExternalReference
{
	[Serializable]
	public class ExternalProperty
	{
		public string PropertyType { get; set; }
		public string UnqualifiedPropertyType
		{
			get
			{ return this.PropertyType.IsNotEmpty() ? this.PropertyType.SplitString('.').LastOrDefault() : this.PropertyType; }
			
		}
		public string PropertyName { get; set; }
		public string VariableName { get; set; }
		public bool IsList { get; set; }
		public bool IsNullable { get; set; }

		public override string ToString()
		{
			return $"PropertyName: {this.PropertyName}, UnqualifiedPropertyType: {this.UnqualifiedPropertyType}, IsList: {this.IsList}";
		}
	}
}
