/*
 * Serializable data holder that carries only the name of an external behavior.
 */
using System;

namespace Renravel.Common.Utility.ExternalBehavior
{
	[Serializable]
	public class ExternalBehaviorInformation
	{
		public String Name { get; set; }
	}
}
