using System;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;
using ActiproSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt;
using Renravel.Common;
using Renravel.Common.Extension;
using Renravel.Common.ServiceLocation;
using Renravel.DataManagement.Common;
using Renravel.Infrastructure;
using Renravel.Infrastructure.Composition;
using Renravel.Infrastructure.Navigation;
using Renravel.UI.Common;
using Renravel.UI.Common.UserControls.ExpressionEditor;
using Renravel.UI.View.Shell;
using Unity;
using Prism.Regions;
using Unity.Lifetime;

namespace Renravel.UI
{
	/// <summary>
	/// Derived responsible for bootstrapping UI dependencies.
	/// </summary>
	public class Bootstrapper : HeadlessBootstrapper
	{
		/// <summary>
		/// Create main shell which gets initialized in <see cref="InitializeShell()"/> by base class and thus implicitly shown.
		/// </summary>
		protected override System.Windows.DependencyObject CreateShell()
		{
			// Services queued for this point (the [AutoLoadedService] types) are created before the shell.
			ApplicationStartupActionRegistry.Initialize(InitializationPoint.PreInitializeShell);
			var shellView = Container.Resolve<IShellViewModel>().View;
			shellView.InitializeView();
			return (System.Windows.DependencyObject) shellView;
		}

		/// <summary>
		/// Create unity dependency-injection container.
		/// </summary>
		protected override IUnityContainer CreateContainer()
		{
			var container = base.CreateContainer();

			SplashScreenView.UpdateStatusMessage("Initializing modules");

			container.RegisterType<IShellView, Shell>();
			container.RegisterType<IShellViewModel, ShellViewModel>();

			// Register the views of all view-models declared in this assembly.
			RegisterAllViews(container);

			container.RegisterType<ICompletionProvider, CompletionProvider>();

			// The navigation service is held by the container, so every resolve shares one
			// instance.
			container.RegisterType<IModelNavigationService, ModelNavigationService>(new ContainerControlledLifetimeManager());

			// Auto-mapping is turned on only after the explicit registrations above, so it covers
			// only types still unregistered.
			container.AutoMapUnregisteredTypes();
			// The assembly initializers run in this order once all registrations exist, so they
			// can resolve any registered type.
			container.Resolve<Renravel.Common.AssemblyInitializer>().Initialize();
			container.Resolve<Renravel.UI.Common.AssemblyInitializer>().Initialize();
			container.Resolve<Renravel.DataManagement.Common.AssemblyInitializer>().Initialize();
			return container;
		}

		/// <summary>
		/// Called after the shell has been created; makes it the main window and shows it.
		/// </summary>
		protected override void InitializeShell()
		{
			base.InitializeShell();
			// The shell is made the main window before startup-initialized actions run, so those
			// actions can reach it.
			System.Windows.Application.Current.MainWindow = (System.Windows.Window) Shell;
			ApplicationStartupActionRegistry.Initialize(InitializationPoint.ApplicationStartupInitialized);

			// Status messages are bound to the splash only now, after the shell exists, and before
			// it is shown.
			SplashScreenView.BindStatusMessageEventHandler();

			System.Windows.Application.Current.MainWindow.Show();
		}
		/// <summary>
		/// Registers views for all <see cref="IViewModel"/> extending interfaces of the executing assembly that are not yet registered in the container.
		/// </summary>
		/// <param name="container">The container to register the views in.</param>
		static void RegisterAllViews(IUnityContainer container)
		{
			// Register all types implementing IViewModel and IView
			foreach (Type type in Assembly.GetExecutingAssembly().GetInterfacesExtending<IViewModel>().ToList())
			{
				// The shell view-model is skipped because it is paired with its view explicitly
				// above; types already registered are left as they are.
				if (type != typeof (IShellViewModel) && !container.IsRegistered(type))
				{
					container.RegisterView(type);
				}
			}
		}

		/// <summary>
		/// Registers the region adapters for the transitioning content control and the view-bound modal container.
		/// </summary>
		protected override RegionAdapterMappings ConfigureRegionAdapterMappings()
		{
			// The base mappings are kept and the two custom adapters are added on top, so regions
			// on these controls use the adapters given here.
			var regionAdapterMappings = base.ConfigureRegionAdapterMappings();

			IRegionBehaviorFactory regionBehaviorFactory = Container.Resolve<IRegionBehaviorFactory>();
			regionAdapterMappings.RegisterMapping(typeof (TransitioningContentControl), new TransitioningContentControlRegionAdapter(regionBehaviorFactory));
			regionAdapterMappings.RegisterMapping(typeof (ViewBoundModalContainerControl), new ViewBoundModalContainerRegionAdapter(regionBehaviorFactory));
			return regionAdapterMappings;
		}
	}
}
