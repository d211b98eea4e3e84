/*
 * Holds the result of inspecting one assembly: the inherited information plus each entity found,
 * with the list starting empty.
 */
using System;
using System.Collections.Generic;

namespace Renravel.Common.Utility.ExternalBehavior.ExternalReference
{
	[Serializable]
	public class ExternalReferenceDetailInformation : ExternalBehaviorInformation
	{
		public List<ExternalEntity> ExternalEntities { get; set; }

		public ExternalReferenceDetailInformation()
		{
			this.ExternalEntities = new List<ExternalEntity>();
		}
	}
}
