/*
 * Declares the contract for the element pack properties editor view and its WPF code-behind. The
 * view keeps no field of its own: its ViewModel is stored in and read from DataContext, so XAML
 * bindings and code see the same object.
 */
using Renravel.Infrastructure.Composition;
using System.Diagnostics.CodeAnalysis;

namespace Renravel.UI.View.ViewEditorCommon
{
#pragma warning disable 1591

    public interface IElementPackPropertiesEditorView : IView
    {
        IElementPackPropertiesEditorViewModel ViewModel { get; set; }
    }

    [SuppressMessage("ReSharper", "InconsistentNaming")]
    public partial class ElementPackPropertiesEditorView : ViewUserControlBase, IElementPackPropertiesEditorView
    {
        public IElementPackPropertiesEditorViewModel ViewModel
        {
            // The explicit cast throws if DataContext holds an object of another type. A null
            // DataContext passes through as null.
            get { return (IElementPackPropertiesEditorViewModel)DataContext; }
            set
            {
                // Returning early on an equal value keeps DataContext from being reassigned and
                // stops a redundant change notification.
                if (Equals(ViewModel, value))
                {
                    return;
                }

                DataContext = value;
                OnPropertyChanged(nameof(ViewModel));
            }
        }

        public ElementPackPropertiesEditorView()
        {
            InitializeComponent();
        }
    }
}
