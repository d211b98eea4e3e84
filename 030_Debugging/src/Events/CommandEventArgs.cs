/*
 * Event data wrapping one command, which is fixed at construction and returned by GetCommand.
 */
using System;
namespace Events
{
	internal class CommandEventArgs : EventArgs
	{
		private Debugging.ICommand m_Command;

		public Debugging.ICommand GetCommand()
		{
			return m_Command;
		}

		public CommandEventArgs(Debugging.ICommand commandReceived)
		{
			m_Command = commandReceived;
		}
	}
}
