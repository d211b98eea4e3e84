namespace Renravel.Infrastructure.UserInterface
{
	// Imports
	using System;
	using Composition;
	
	/// <summary>
	/// Declares a data editor event args type object.
	/// </summary>
	public class DataEditorEventArgs : EventArgs
	{
		/// <summary>
		/// Gets or sets the <see cref="IViewModel"/> of the editor.
		/// </summary>
		public IViewModel EditorViewModel { get; private set; }

		/// <summary>
		/// Initializes an instance of <see cref="DataEditorEventArgs"/>.
		/// </summary>
		public DataEditorEventArgs(IViewModel editorViewModel)
		{
			// Initializations
			EditorViewModel = editorViewModel;
		}
	}
}
