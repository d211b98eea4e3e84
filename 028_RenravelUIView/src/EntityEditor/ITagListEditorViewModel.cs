/*
 * Declares a model editor component that shows a tag list under one category, generic over the
 * model definition type it edits, with commands to add and delete tags and to edit the category
 * next to the bound state.
 */
namespace Renravel.UI.View.EntityEditor
{
    using System;
    using System.Collections.ObjectModel;
    using System.Linq;
    using Renravel.Common;
    using Renravel.Infrastructure.Composition;
    using Renravel.Infrastructure.Navigation;
    using Renravel.Infrastructure.UserInterface;
    using MiriRa.Common;
    using MiriRa.Taxonomy;
    using MiriRa.Enumeration;
    using Renravel.UI.Common.UserControls;
    using Renravel.UI.View.EntityEditor;
    using Prism.Commands;
    using Renravel.Infrastructure;

    /// <summary>
    /// Defines the view model for a model's tag list editor
    /// </summary>
    public interface ITagListEditorViewModel<TModelDefinition> : IModelEditorComponentViewModel<TModelDefinition>
        where TModelDefinition : class, IModelDefinition
    {
        /// <summary>
        /// Takes the Tag to delete as its command parameter.
        /// </summary>
        DelegateCommand<Tag> DeleteTagCommand { get; set; }
        DelegateCommand EditCategoryCommand { get; set; }
        DelegateCommand AddTagCommand { get; set; }
        /// <summary>
        /// Read-only through this interface, as are CategoryButtonText and IsOwnerEnumeration.
        /// </summary>
        bool IsViewRelated { get; }
        string CategoryButtonText { get; }
        Tag Category { get; set; }
        ObservableCollection<Tag> Tags { get; set; }
        bool IsOwnerEnumeration { get; }
    }
}
