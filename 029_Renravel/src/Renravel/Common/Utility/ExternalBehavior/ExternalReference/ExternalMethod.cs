/*
 * Describes one reflected method by its name, its parameters as Inputs and its return value as
 * Outputs; both lists start empty so callers can append to them.
 */
using System;
using System.Collections.Generic;

namespace Renravel.Common.Utility.ExternalBehavior.ExternalReference
{
	[Serializable]
	public class ExternalMethod
	{
		public string Name { get; set; }
		public List<ExternalProperty> Inputs { get; set; }
		public List<ExternalProperty> Outputs { get; set; }

		public ExternalMethod()
		{
			this.Inputs = new List<ExternalProperty>();
			this.Outputs = new List<ExternalProperty>();
		}

		public override string ToString()
		{
			return $"Name: {this.Name}";
		}
	}
}
