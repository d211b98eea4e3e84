/*
 * Collects translation keys for a library. Nothing is returned: keys go into the observable
 * collection the caller passes in, with a Dispatcher.
 */
using System.Collections.ObjectModel;
using System.Windows.Threading;
using MiriRa.BoundedContext;
using MiriRa.Project;

namespace MiriRa.View
{
    public interface ITranslationKeyAggregatorService
    {
        void CollectAggregateTranslationKeys(ObservableCollection<string> translationKeys, ILibraryDefinition libraryDefinition, Dispatcher dispatcher, IOperatingContext operatingContext);
    }
}
