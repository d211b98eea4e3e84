/*
 * A WPF user control exposes its DataContext as a typed editor view model. A companion class
 * carries the library, service reference and service process identifiers for navigating to that
 * editor. It can be built directly, in which case a missing process identifier is replaced by a
 * newly generated one, or read back from navigation query parameters.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Renravel.Common.Identifiers;
using Renravel.Common.Utility;
using Renravel.Infrastructure.Composition;
using Renravel.Infrastructure.Navigation;
using Prism.Regions;

namespace Renravel.UI.View.ServiceProcess
{
    public partial class SoapServiceProcessEditorView : ViewUserControlBase, ISoapServiceProcessEditorView
    {
        public SoapServiceProcessEditorView()
        {
            InitializeComponent();
        }

        #region [ ...ViewModel... ]

        public ISoapServiceProcessEditorViewModel ViewModel
        {
            // Yields null whenever DataContext holds something other than this view model type.
            get => DataContext as ISoapServiceProcessEditorViewModel;
            set
            {
                // Setting the same model again skips both the DataContext assignment and the
                // change notification.
                if (Equals(ViewModel, value))
                    return;

                DataContext = value;
                OnPropertyChanged(nameof(ViewModel));
            }
        }

        #endregion
    }

    public class SoapServiceProcessEditorNavigationParameters : RenravelNavigationParameters
    {
        public Identifier LibraryId { get; private set; }
        public Identifier ServiceProcessId { get; set; }
        public Identifier ServiceReferenceId { get; private set; }

        public SoapServiceProcessEditorNavigationParameters(Identifier libraryId, Identifier serviceReferenceId)
            : this(libraryId, serviceReferenceId, null)
        {
        }

        public SoapServiceProcessEditorNavigationParameters(Identifier libraryId, Identifier serviceReferenceId, Identifier serviceProcessId)
        {
            LibraryId = libraryId;
            ServiceReferenceId = serviceReferenceId;
            // For example, the two-argument constructor passes null here, so the editor receives a
            // fresh GUID identifier rather than an existing one.
            ServiceProcessId = serviceProcessId ?? GuidIdentifier.NewGuid;
        }

        public SoapServiceProcessEditorNavigationParameters(NavigationParameters navigationUriQueryParameters) : base(navigationUriQueryParameters)
        {
            Guard.NullArgument(navigationUriQueryParameters, "navigationUriQueryParameters");

            var serviceProcessIdAsString = navigationUriQueryParameters.GetValue<string>("ServiceProcessId");
            var libraryIdAsString = navigationUriQueryParameters.GetValue<string>("LibraryId");
            var serviceReferenceIdAsString = navigationUriQueryParameters.GetValue<string>("ServiceReferenceId");

            // Only non-empty strings are parsed; an empty value leaves that property unassigned
            // here, and unlike the other constructors no new process identifier is generated.
            if (serviceReferenceIdAsString.IsNotEmpty())
                ServiceReferenceId = Identifier.Parse(serviceReferenceIdAsString);

            if (serviceProcessIdAsString.IsNotEmpty())
                ServiceProcessId = Identifier.Parse(serviceProcessIdAsString);

            if (libraryIdAsString.IsNotEmpty())
                LibraryId = Identifier.Parse(libraryIdAsString);
        }
    }
}
