/*
 * Declares the view model for creating a service reference. It takes a category and reference
 * name, accepts ServiceReferenceCreatorNavigationParameters, raises property-change notifications,
 * and holds a tag aggregation service and tag suggestions, with a command leading to the service
 * reference editor.
 */
using Renravel.Infrastructure.Composition;
using MiriRa;
using MiriRa.Project;
using MiriRa.Taxonomy;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Renravel.Infrastructure.Navigation;
using Prism.Commands;

namespace Renravel.UI.View.ServiceReferenceCreator                                                                
{
    public interface IServiceReferenceCreatorViewModel : 
        INotifyPropertyChanged,
        IViewModel, 
        IAcceptsParameters<ServiceReferenceCreatorNavigationParameters>
    {
        string CategoryName { get; set; }
        DelegateCommand NavigateToServiceReferenceEditorCommand { get; set; } 
        string ServiceReferenceName { get; set; } 
        /// <summary>
        /// Both tag members are get-only here, so binders can read them but cannot replace them
        /// through this interface.
        /// </summary>
        ITagAggregationService TagAggregationService { get; } 
        ObservableCollection<string> TagSuggestions { get; } 
    }
}
