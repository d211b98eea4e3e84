/*
 * Declares the view model for creating a view element. It accepts
 * ViewElementCreatorNavigationParameters and collects the name, category, library, namespace
 * parts, tags and several flags. It can base the element on an existing one, and it offers a
 * command to continue to the view element editor.
 */
using Renravel.Infrastructure.Composition;
using MiriRa;
using MiriRa.Project;
using MiriRa.Taxonomy;
using MiriRa.View;
using System.Collections.ObjectModel;
using Renravel.Infrastructure.Navigation;
using Prism.Commands;

namespace Renravel.UI.View.ViewElementCreator
{
    public interface IViewElementCreatorViewModel : 
        IViewModel, 
        IAcceptsParameters<ViewElementCreatorNavigationParameters>
    {
        string CategoryName { get; set; }
        string CountryCode { get; set; }
        ObservableCollection<string> CountryCodes { get; }
        bool IsAutoReferenced { get; set; }
        bool IsBuiltIn { get; set; }
        bool IsIgnoredOnPreview { get; set; }
        /// <summary>
        /// IsLocalizationAvailable is get-only, while IsLocalized and CountryCode are settable,
        /// with CountryCodes listing codes.
        /// </summary>
        bool IsLocalizationAvailable { get; }
        bool IsLocalized { get; set; }
        /// <summary>
        /// Pairs with ModeledFrom, which holds an IViewElementDefinition, while
        /// ViewElementDefinitions lists such definitions.
        /// </summary>
        bool IsModeledFromAnotherViewElement { get; set; }
        bool IsSystemElement { get; set; }
        ILibraryDefinition LibraryDefinition { get; set; }
        ObservableCollection<ILibraryDefinition> LibraryDefinitions { get; }
        IViewElementDefinition ModeledFrom { get; set; }
        /// <summary>
        /// The namespace is split into a root and an extension, each set on its own.
        /// </summary>
        string NamespaceExtension { get; set; }
        string NamespaceRoot { get; set; }
        DelegateCommand NavigateToViewElementEditorCommand { get; set; } 
        ITagAggregationService TagAggregationService { get; }
        ObservableCollection<string> TagSuggestions { get; }
        ObservableCollection<IViewElementDefinition> ViewElementDefinitions { get; }
        string ViewElementName { get; set; }
    }
}
