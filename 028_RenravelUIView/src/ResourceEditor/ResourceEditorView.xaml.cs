/*
 * Code-behind for the resource editor: it builds the XAML content and exposes its view model
 * through DataContext. Setting a different model stores it as the DataContext and then registers
 * this control as that model's View.
 */
using Renravel.Infrastructure.Composition;
using Renravel.Infrastructure.UserInterface;
using MiriRa.View;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Runtime.CompilerServices;

namespace Renravel.UI.View.ResourceEditor
{
	/// <summary>
	/// Interaction logic for ResourceEditorView.xaml
	/// </summary>
	public partial class ResourceEditorView : ViewUserControlBase, IResourceEditorView
	{
		#region Constructor

		[MethodImpl(MethodImplOptions.NoInlining)]
		public ResourceEditorView()
		{
			InitializeComponent();
		}

		#endregion Constructor

		public IResourceEditorViewModel ViewModel
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return (IResourceEditorViewModel)DataContext; }
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				// An equal model is ignored, leaving View untouched.
				if (Object.Equals(ViewModel, value))
					return;
				DataContext = value;
				value.View = this;
			}
		}
	}
}
