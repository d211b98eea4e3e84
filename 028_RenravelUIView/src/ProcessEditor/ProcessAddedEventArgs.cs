/*
 * Event data that carries the process definition of an added process, set only through the
 * constructor.
 */
namespace Renravel.UI.View.ProcessEditor
{
	using System;

	using MiriRa.Process;

	public class ProcessAddedEventArgs : EventArgs
    {
        public IProcessDefinition ProcessDefinition { get; private set; }

        public ProcessAddedEventArgs(IProcessDefinition processDefinition)
        {
			ProcessDefinition = processDefinition;
        }
    }
}
