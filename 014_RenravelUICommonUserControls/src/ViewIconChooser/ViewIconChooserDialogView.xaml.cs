/*
 * Hosts a web-based icon viewer that previews the file named by the view model's
 * CurrentPreviewPath and lets the user pick an icon from the loaded page. After InitializeView, a
 * change to CurrentPreviewPath reloads the viewer, and the first Loaded event queues the first
 * preview. While a page loads, IsIconViewLoading stays true. When the page-loaded handler runs, it
 * clears the flag, injects the selection script and re-marks any icon already chosen.
 */
namespace Renravel.UI.Common.UserControls.ViewIconChooser
{
    using System;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;
    using System.Web;
    using System.Windows.Input;

    using Renravel.Infrastructure.Composition;

    using Renravel.Common.Extension;

    using Prism.Commands;
    /// <summary>
    /// Interaction logic for ViewIconChooserDialogView.xaml
    /// </summary>
    public partial class ViewIconChooserDialogView : ViewUserControlBase, IViewIconChooserDialogView
    {
        /// <summary>
        /// The view model lives in DataContext, so bindings and this property share one instance;
        /// the setter returns early on an equal value, so OnViewModelChanged runs only on a real
        /// change.
        /// </summary>
        public IViewIconChooserDialogViewModel ViewModel
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => (IViewIconChooserDialogViewModel) DataContext;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                if( Equals( ViewModel, value ) )
                {
                    return;
                }

                // DataContext is assigned first so the ViewModel getter already returns the new
                // instance when OnViewModelChanged receives it.
                DataContext = value;
                OnViewModelChanged( ViewModel );
            }
        }
        
        /// <summary>
        /// Constructor of the <see cref="ViewIconChooserDialogView"/> class.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ViewIconChooserDialogView()
        {
            InitializeComponent();
        }

        /// <inheritdoc />
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void InitializeView()
        {
            base.InitializeView();

            // ViewModel must be set before this runs, or these lines throw a
            // NullReferenceException.
            ViewModel.PropertyChanged += OnViewModelPropertyChanged;
            // The unsubscription is registered with the view model's cleanup actions, so the view
            // model's event stops referencing this view once those actions run.
            ViewModel.CleanupActions.Add( () => ViewModel.PropertyChanged -= OnViewModelPropertyChanged );
            // Setup that needs the view in the visual tree waits for Loaded.
            Loaded += OnLoaded;
        }

        /// <inheritdoc/>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Dispose() 
        {
            base.Dispose();
            // The icon viewer is disposed after the base cleanup.
            IconViewer.Dispose();
        }

        /// <summary>
        /// This method gets called when the preview must be updated.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void UpdatePreview()
        {
            // With a null or empty path, nothing is loaded and IsIconViewLoading keeps its current
            // value.
            if( !string.IsNullOrEmpty( ViewModel.CurrentPreviewPath ) )
            {
                IconViewer.LoadFile( ViewModel.CurrentPreviewPath );
                // HandleIconViewPageLoadedEvent sets this flag back to false.
                ViewModel.IsIconViewLoading = true;
            }
        }

        /// <summary>
        /// This method gets called when the view has been loaded.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnLoaded( object sender, System.Windows.RoutedEventArgs eventArgs )
        {
            // Loaded can fire again in WPF, so the handler detaches itself and the key binding is
            // added only once.
            Loaded -= OnLoaded;

            // Add support for debugging the web view
            InputBindings.Add( new KeyBinding( new DelegateCommand( () => IconViewer.ShowDeveloperTools() ), Key.J, ModifierKeys.Control | ModifierKeys.Shift ) );
            
            // The first preview goes to the dispatcher at Background priority, which in WPF ranks
            // below layout and rendering work.
            this.Dispatcher.QueueAction( System.Windows.Threading.DispatcherPriority.Background, UpdatePreview );
        }

        /// <summary>
        /// Only a CurrentPreviewPath change triggers a reload; other property changes are ignored.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnViewModelPropertyChanged( Object sender, PropertyChangedEventArgs eventArgs )
        {
            if (eventArgs.PropertyName == ViewModel.GetPropertyName(viewModel => viewModel.CurrentPreviewPath))
            {
                UpdatePreview();
            }
        }

        /// <summary>
        /// This method handles the page loaded event of the icon viewer.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void HandleIconViewPageLoadedEvent( object sender, System.Windows.RoutedEventArgs eventArgs )
        {
            // The injected script defines IconChooser. markSelectedIcon moves the data-selected
            // attribute to the given element. selectIcon marks that element, then sends an
            // asynchronous GET with the escaped element id and icon name so the host side learns
            // of the choice.
            ViewModel.IsIconViewLoading = false;

            // Send the javascript code for the icon chooser
            IconViewer.ExecuteJavaScript( @"
                    var IconChooser = {
                        selectedIconElement: null,
                        xmlHttpRequest: new XMLHttpRequest(),
                        markSelectedIcon: function( iconElement ) {
                            if( iconElement == undefined ) {
                                return;
                            }
                
                            // If we already have a selected item, unselect it
                            if( this.selectedIconElement != null ){
                                this.selectedIconElement.removeAttribute( ""data-selected"" );
                            }
                
                            // Set the current icon and mark it with a data attribute
                            this.selectedIconElement = iconElement;
                            this.selectedIconElement.setAttribute( ""data-selected"", ""true"" );
                        },
                        selectIcon: function ( iconElement, iconName ) {
                            if( iconElement == undefined || iconElement.id == undefined  ) {
                                return;
                            }
                
                            // Mark the icon as selected
                            this.markSelectedIcon( iconElement );
                
                            // Send request to Renravel
                            this.xmlHttpRequest.open( ""GET"", ""renravel:\\\callback?selectedIconId="" + escape( iconElement.id ) + ""&selectedIconName="" + escape( iconName ), true );
                            this.xmlHttpRequest.send();
                        }
                    };");

            // Check if we have an id of a currently selected icon
            if( !string.IsNullOrEmpty( ViewModel.SelectedIconId ) )
            {
                // The id is passed through JavaScriptStringEncode so quotes in it cannot end the
                // script's string literal. If no element has that id, getElementById returns null,
                // which compares loosely equal to undefined, so markSelectedIcon returns without
                // changing anything.
                IconViewer.ExecuteJavaScript( "IconChooser.markSelectedIcon( document.getElementById('" + HttpUtility.JavaScriptStringEncode( ViewModel.SelectedIconId ) + "' ) );" );
            }
        }
    }
}
