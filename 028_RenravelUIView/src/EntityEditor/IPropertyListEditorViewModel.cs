/*
 * Declares the property list editor for any model definition that provides properties. Each row is
 * an IEntityDataItem. The delete, navigate and edit commands receive the row they act on, while
 * the add command takes no parameter. Two read-only members describe whether the owning model is
 * an extended enumeration, together with a related key.
 */
namespace Renravel.UI.View.EntityEditor
{
    using Renravel.Common.Events;
    using Renravel.Common.Identifiers;
    using Renravel.Infrastructure.Composition;
    using MiriRa.Entity;
    using MiriRa.Enumeration;
    using Renravel.UI.Common.UserControls;
    using Prism.Commands;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;

    /// <summary>
    /// Defines the view model for a model's property list editor
    /// </summary>
    public interface IPropertyListEditorViewModel<TModelDefinition> : IModelEditorComponentViewModel<TModelDefinition>
        where TModelDefinition : class, IPropertiesProviderModelDefinition
    {
        DelegateCommand<IEntityDataItem> DeletePropertyCommand { get; set; }
        DelegateCommand<IEntityDataItem> NavigateToModelCommand { get; set; }
        DelegateCommand<IEntityDataItem> EditPropertyCommand { get; set; }
        DelegateCommand AddPropertyCommand { get; set; }
        /// <summary>
        /// Settable, so the whole list can be replaced instead of changed item by item.
        /// </summary>
        ObservableCollection<IEntityDataItem> Properties { get; set; }
        bool IsOwnerAnExtendedEnumeration { get; }
        string EnumerationEntriesKey { get; }
    }
}
