using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using JetBrains.Annotations;
using Type = System.Type;

namespace Renravel.UI.View.ProcessEditor
{
	/// <summary>
	/// Defines a display item within the process node toolbox
	/// </summary>
	public class ProcessNodeToolboxDisplayItem : INotifyPropertyChanged
	{
		#region Events

		/// <summary>
		/// Occurs when a property value changes
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;

		#endregion
		#region Properties

		/// <summary>
		/// Gets the name of the node instance represented by the toolbox item
		/// </summary>
		[UsedImplicitly]
		public string NodeName
		{
			// Set only in the constructor, so PropertyChanged is never raised for this value and a
			// binding reads it once.
			get;
			private set;
		}

		/// <summary>
		/// Gets the friendly name of the node instance represented by the toolbox item
		/// </summary>
		[UsedImplicitly]
		public string FriendlyName
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets the group of the node instance represented by the toolbox item
		/// </summary>
		[UsedImplicitly]
		public string Group
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets the type of the node instance represented by the toolbox item
		/// </summary>
		[UsedImplicitly]
		public Type NodeType
		{
			get;
			private set;
		}

		#endregion
		#region Constructor

		/// <summary>
		/// Assigns the values for the process node toolbox display item as specific by the arguments
		/// </summary>
		/// <param name="nodeName">The node name of the process node toolbox item</param>
		/// <param name="group">The group of the process node toolbox item</param>
		/// <param name="type">The type of the process node toolbox item</param>
		/// <param name="friendlyName">The name to be displayed within the user interface representing the toolbox item</param>
		[SuppressMessage ("ReSharper", "UnusedMethodReturnValue.Local")]
		public ProcessNodeToolboxDisplayItem(string nodeName, string group, Type type, string friendlyName)
		{
			// Values are stored exactly as given, with no null or empty check, so the toolbox
			// shows whatever the caller supplies for each of the four fields.
			NodeName = nodeName;
			Group = group;
			NodeType = type;
			// FriendlyName is the last constructor argument but the text shown in the interface;
			// NodeName keeps the node's own name.
			FriendlyName = friendlyName;
		}

		#endregion
	}
}
