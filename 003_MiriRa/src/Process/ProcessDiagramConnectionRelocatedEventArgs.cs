/*
 * Carries a ConnectionRelocationInfo as event data; the constructor sets it, but the public Info
 * setter can still replace it.
 */
using System;
using Renravel.Common;
using Mindscape.WpfDiagramming.Foundation;
using MiriRa.TypeDefinition;
using Prism.Events;

namespace MiriRa.Process
{
	public class ProcessDiagramConnectionRelocatedEventArgs : EventArgs
	{
		public ConnectionRelocationInfo Info { get; set; }

		public ProcessDiagramConnectionRelocatedEventArgs(ConnectionRelocationInfo info)
		{
			Info = info;
		}
	}

}
