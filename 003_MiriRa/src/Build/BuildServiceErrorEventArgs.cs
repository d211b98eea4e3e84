/*
 * Settable data an event handler receives about a build service error: model, owner, library,
 * message and exception.
 */
namespace MiriRa.Build
{
	using System;

	using MiriRa.Common;

	public class BuildServiceErrorEventArgs : EventArgs
	{
		public IModelDefinition ModelDefinition { get; set; }

		public Exception ThrownException { get; set; }

		public string Message { get; set; }

		public string LibraryName { get; set; }

		public IModelDefinition Owner { get; set; }
	}
}
