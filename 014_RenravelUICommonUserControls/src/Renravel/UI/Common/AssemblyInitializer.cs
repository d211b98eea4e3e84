using System;
using System.Reflection;
using Renravel.Common;
using Renravel.Common.Extension;
using MiriRa.View;
using Renravel.UI.Common.UserControls.MessageBox;
using Renravel.UI.Common.UserControls.ViewColorChooser;
using Renravel.UI.Common.UserControls.ViewEditor;
using Renravel.UI.Common.UserControls.ViewIconChooser;
using Renravel.UI.Common.UserControls.ViewMaskChooser;
using Unity;

namespace Renravel.UI.Common
{
	/// <summary>Registers the types of this assembly with the Unity container.</summary>
	public class AssemblyInitializer : IAssemblyInitializer
	{
		#region Fields

		private readonly IUnityContainer _unityContainer;

		#endregion


		#region Constructors

		/// <summary>Initializes a new instance of the <see cref="AssemblyInitializer" /> class.</summary>
		/// <param name="unityContainer">The Unity container.</param>
		public AssemblyInitializer(IUnityContainer unityContainer)
		{
			_unityContainer = unityContainer;
		}
		#endregion


		#region Methods

		/// <summary>Executes tasks necessary to initialize this assembly.</summary>
		/// <remarks>Registers the view diagram node builder, the confirmation message box and the chooser dialog views, then maps the remaining unregistered types.</remarks>
		/// <exception cref="Exception">Failed to initialize assembly.</exception>
		public void Initialize()
		{
			try
			{
				// The node builder is registered by interface so consumers resolve
				// IViewElementNodeBuilder and receive a new ViewDiagramNodeBuilder.
				_unityContainer.RegisterType<IViewElementNodeBuilder, ViewDiagramNodeBuilder>();

				_unityContainer.RegisterType<IConfirmationMessageBoxView, ConfirmationMessageBoxView>();
				// The view model is registered under its own type name as an object mapping, so it
				// can be resolved by that string name.
				_unityContainer.RegisterType(typeof(object), typeof(ConfirmationMessageBoxViewModel), typeof(ConfirmationMessageBoxViewModel).Name);

				_unityContainer.RegisterView(typeof (IViewIconChooserDialogViewModel));
				_unityContainer.RegisterView(typeof (IViewColorChooserDialogViewModel));
				_unityContainer.RegisterView(typeof (IViewMaskChooserDialogViewModel));

				// This runs last so that it maps only types the explicit registrations above have
				// not already claimed.
				_unityContainer.AutoMapUnregisteredTypes();
			}
			catch (Exception ex)
			{
				ExceptionLogger.LogException(ex, string.Format("initializing assembly {0}", System.Reflection.Assembly.GetExecutingAssembly().FullName));
				// The failure is logged with the assembly's full name and then rethrown, so the
				// caller still sees initialization fail.
				throw;
			}
		}
		#endregion
	}
}
