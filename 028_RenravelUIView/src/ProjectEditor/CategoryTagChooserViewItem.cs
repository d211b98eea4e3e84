/*
 * Builds a checkable, filterable list of the entity and view-element-pack models that carry one
 * tag. The constructor wraps each model in a ModelChooserViewItem, sorts them by name and hooks
 * the caller's change handler to each. The list is stored as the source of a CollectionViewSource
 * that runs the caller's filter. FilteredModels reads the filtered view, while Models and the
 * Selected properties read the full source, so a checked item still counts as selected when the
 * filter hides it. Refresh re-runs the filter after the caller's criteria change.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;
using MiriRa.Entity;
using MiriRa.Taxonomy;
using MiriRa.View;
using PropertyChanged;

namespace Renravel.UI.View.ProjectEditor
{
    [AddINotifyPropertyChangedInterface]
    public class CategoryTagChooserViewItem : INotifyPropertyChanged
    {
        /// <summary>
        /// Holds the sorted item list as Source and applies the caller's filter through its View;
        /// it is created once in the constructor.
        /// </summary>
        private readonly CollectionViewSource ModelsCollectionViewSource;

        public event PropertyChangedEventHandler PropertyChanged;

        public IEnumerable<ModelChooserViewItem> FilteredModels
        {
            get { return ModelsCollectionViewSource.View.OfType<ModelChooserViewItem>(); }
        }

        public IEnumerable<ModelChooserViewItem> Models
        {
            // Bypasses the view's filter, so hidden items are included as well.
            get { return ((IEnumerable<ModelChooserViewItem>) ModelsCollectionViewSource.Source); }
        }

        public string TagName { get; private set; }

        public IEnumerable<IEntityDefinition> SelectedEntities
        {
            get { return SelectedModels.OfType<IEntityDefinition>(); }
        }

        public IEnumerable<IViewElementPackDefinition> SelectedViewElementPacks
        {
            get { return SelectedModels.OfType<IViewElementPackDefinition>(); }
        }

        public IEnumerable<MiriRa.Common.IModelDefinition> SelectedModels
        {
            // Returns the wrapped definitions of checked items, in name order.
            get { return Models.Where(model => model.IsChecked).Select(model => model.ModelDefinition); }
        }

        public CategoryTagChooserViewItem(Tag tag, 
                                          PropertyChangedEventHandler modelPropertyChangedHandler,
                                          ITagAggregationService tagAggregationService,
                                          FilterEventHandler entityFilter)
        {
            TagName = tag.TagName;

            // Entities are added before view element packs, and the stable OrderBy keeps that
            // order among items with equal names.
            var models = new List<IPropertiesProviderModelDefinition>();
            models.AddRange(tagAggregationService.FindModelsWithTag(tag).OfType<IEntityDefinition>());
            models.AddRange(tagAggregationService.FindModelsWithTag(tag).OfType<IViewElementPackDefinition>());

            var modelChooserViewModels = models.Select(model => new ModelChooserViewItem(model)).OrderBy(modelChooserViewItem => modelChooserViewItem.Name).ToList();
            foreach (var modelChooserViewModel in modelChooserViewModels)
            {
                // The caller's handler receives the change events of every item, so one listener
                // can track checks across all tags.
                modelChooserViewModel.PropertyChanged += modelPropertyChangedHandler;
            }
           
            ModelsCollectionViewSource = new CollectionViewSource
            {
                Source = modelChooserViewModels
            };
            ModelsCollectionViewSource.Filter += entityFilter;
        }

        public void Refresh()
        {
            // The view does not re-filter by itself when the criteria change outside it, so
            // callers need this after they update them.
            ModelsCollectionViewSource.View.Refresh();
        }
    }
}
