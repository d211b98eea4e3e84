using MiriRa.Process;

namespace Renravel.UI.View.ProcessEditor
{
	/// <summary>
	/// Represents the arguments for a process being updated
	/// </summary>
	public class ProcessUpdatedEventArgs : System.EventArgs
	{
		#region Properties

		/// <summary>
		/// The updated process definition
		/// </summary>
		/// <value>
		/// Gets a value indicating the process definition that was updated.
		/// </value>
		public IProcessDefinition ProcessDefinition
		{
			// The private setter is only used by the constructor, so the definition cannot be
			// swapped while handlers read it.
			get;
			private set;
		}

		#endregion
		#region Constructor

		/// <summary>
		/// Initializes a new instance of the ProcessUpdatedEventArgs class to the default values.
		/// </summary>
		/// <param name="processDefinition">The process definition to pass within the event argument</param>
		public ProcessUpdatedEventArgs(IProcessDefinition processDefinition)
		{
			// The definition is stored as given, with no null check, so a handler may receive a
			// null definition if the raiser passes one.
			ProcessDefinition = processDefinition;
		}

		#endregion
	}
}
