/*
 * Backs a grid editor for the entries of an enumeration entity: each model entry becomes an
 * EnumerationEntryViewItem row and each simple property of the entity becomes a PropertyColumn.
 * When the base class calls SynchronizeData, it hooks the editor's pre-save event and builds the
 * columns, then the rows, then one trailing placeholder row for new input. PropertyUpdatedEvent
 * messages for this entity keep the columns and every row's values in step with added, deleted or
 * edited properties. Row edits pass through ValidatePropertyUpdate, which turns a filled
 * placeholder into a real row, warns on duplicate key values and reports the change. Just before
 * saving, SynchronizeEnumerations rewrites the model's unmerged entries from the rows.
 */
namespace Renravel.UI.View.EnumerationEntityEditor
{
    using Renravel.Common.Events;
    using Renravel.Common.Identifiers;
    using Renravel.Infrastructure.Navigation;
    using Renravel.Infrastructure.UserInterface;
    using MiriRa.Entity;
    using MiriRa.Enumeration;
    using MiriRa.TypeDefinition;
    using Renravel.UI.Common.UserControls;
    using Renravel.UI.Common.UserControls.EntityEditorComponent;
    using Renravel.UI.View.EntityEditor;
    using Prism.Commands;
    using System;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.Linq;
    using System.Text.RegularExpressions;

    public class EnumerationEntryListEditorViewModel : EntityEditorComponentViewModel, IEnumerationEntryListEditorViewModel
    {
        #region Fields


        /// <summary>
        /// Created once by CreateEnumerationIndicatorTypeDefinition and compared with each
        /// property's data type to decide which columns are enumeration descriptions.
        /// </summary>
        private ITypeDefinition enumerationIndicatorTypeDefinition;
        /// <summary>
        /// Changed only together with SourceEditor.ShowExpandedTab, through ToggleExpandWindow.
        /// </summary>
        private bool isExpanded;
        private DelegateCommand<IEntityDataItem> deleteCommand;
        private DelegateCommand expandCommand;
        /// <summary>
        /// Replaced by a new collection each time CreateItemsSources runs, so handlers attached to
        /// an earlier collection stay on that old instance.
        /// </summary>
        private ObservableCollection<EnumerationEntryViewItem> enumerationEntryViewItems;
        private ObservableCollection<PropertyColumn> propertyColumns;

        #endregion Fields

        #region Constructors

        public EnumerationEntryListEditorViewModel(IEnumerationEntryListEditorView view)
                : base(view)
        {
        }

        #endregion Constructors

        #region Properties


        public bool IsExpanded
        {
            get { return this.isExpanded; }
            set
            {
                // Setting the same value returns early, so no change notifications are raised.
                if (this.isExpanded == value)
                {
                    return;
                }

                this.OnPropertyChanging(() => this.IsExpanded);
                this.isExpanded = value;
                this.OnPropertyChanged(() => this.IsExpanded);
            }
        }

        public DelegateCommand<IEntityDataItem> DeleteCommand
        {
            get { return this.deleteCommand; }
            set
            {
                this.OnPropertyChanging(() => this.DeleteCommand);
                if (object.Equals(this.DeleteCommand, value))
                {
                    return;
                }

                this.deleteCommand = value;
                this.OnPropertyChanged(() => this.DeleteCommand);
            }
        }

        public DelegateCommand ExpandCommand
        {
            get { return this.expandCommand; }
            set
            {
                if (object.Equals(this.expandCommand, value))
                {
                    return;
                }

                this.OnPropertyChanging(() => this.ExpandCommand);
                this.expandCommand = value;
                this.OnPropertyChanged(() => this.ExpandCommand);
            }
        }

        /// <summary>
        /// Assigning a collection here attaches no CollectionChanged handler; CreateItemsSources
        /// attaches it itself after the rows are filled.
        /// </summary>
        public ObservableCollection<EnumerationEntryViewItem> EnumerationEntryViewItems
        {
            get { return this.enumerationEntryViewItems; }
            set
            {
                this.OnPropertyChanging(() => this.EnumerationEntryViewItems);
                if (object.Equals(this.EnumerationEntryViewItems, value))
                {
                    return;
                }

                this.enumerationEntryViewItems = value;
                this.OnPropertyChanged(() => this.EnumerationEntryViewItems);
            }
        }

        /// <summary>
        /// Built only once, by CreatePropertyColumnsIfNecessary; after that it is changed in place
        /// by AddPropertyColumn and RemovePropertyColumn.
        /// </summary>
        public ObservableCollection<PropertyColumn> PropertyColumns
        {
            get { return this.propertyColumns; }
            private set
            {
                this.OnPropertyChanging(() => this.PropertyColumns);
                if (object.Equals(this.PropertyColumns, value))
                {
                    return;
                }

                this.propertyColumns = value;
                this.OnPropertyChanged(() => this.PropertyColumns);
            }
        }


        private IEnumerationEntityDefinition EnumerationEntityDefinition
        {
            // The cast throws InvalidCastException if the model is not an
            // IEnumerationEntityDefinition.
            get { return (IEnumerationEntityDefinition)this.ModelDefinition; }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Runs on the editor's pre-save event. It first removes every unmerged entry from the
        /// model, then recreates one entry per row that is not a placeholder, not merged and not
        /// empty. Merged entries are not touched by the loop. ToList takes a snapshot of the
        /// matching rows before the model is written to.
        /// </summary>
        public void SynchronizeEnumerations(object sender, EventArgs eventArgs)
        {
            this.ModelDefinition.EnumerationEntries.RemoveNonMergedEntries();

            foreach (var enumerationEntryViewItem in this.EnumerationEntryViewItems.Where(enumerationEntryViewItem => !enumerationEntryViewItem.IsPlaceHolder && !enumerationEntryViewItem.IsMerged && !enumerationEntryViewItem.IsEmpty).ToList())
            {
                this.ModelDefinition.EnumerationEntries.CreateEntry(enumerationEntryViewItem.Id, enumerationEntryViewItem.DataValues);
            }
        }

        /// <summary>
        /// Always passes true to the base, whatever value synchronizeData has, so a refresh also
        /// runs the data synchronization.
        /// </summary>
        public override void Refresh(IEntityDefinition modelDefinition, bool synchronizeData)
        {
            base.Refresh(modelDefinition, true);
        }

        #endregion Methods

        protected override void Initialize()
        {
            base.Initialize();
            this.Title = "Enumerations";
            // Stored as DateTime ticks; the property event handler refreshes it after each handled
            // event for this entity.
            this.LastUpdateTimestamp = DateTime.Now.Ticks;
        }

        protected override void ConfigureEvents()
        {
            base.ConfigureEvents();
            // AutoCleanupAction pairs the subscription with its UnsubscribeFrom call.
            this.AutoCleanupAction(
                () => CompositeEventBase<PropertyUpdatedEvent, PropertyUpdatedEventData>.SubscribeUsing(data =>
                {
                    // Events for other entities are ignored, and for them the timestamp is not
                    // updated either.
                    if (this.ModelDefinition.Id == data.EntityId)
                    {
                        switch (data.PropertyChangeType)
                        {
                            case PropertyChangeType.Add:
                                // A property that is not a SimpleEntityDefinitionProperty makes
                                // the cast yield null, so it gets no column and no row value.
                                var addedProperty = data.NewEntityDefinitionProperty as SimpleEntityDefinitionProperty;
                                if (addedProperty != null)
                                {
                                    this.AddPropertyColumn(addedProperty);
                                    this.AddEnumerationIndicatorDataValue(addedProperty.Name);
                                }

                                break;

                            case PropertyChangeType.Delete:
                                var deletedProperty = data.OldEntityDefinitionProperty as SimpleEntityDefinitionProperty;

                                if (deletedProperty != null)
                                {
                                    this.RemovePropertyColumn(deletedProperty);
                                    this.RemoveEnumerationIndicatorDataValue(deletedProperty.Name);
                                }

                                break;
                            case PropertyChangeType.Edit:
                                // An edit is handled only when both the old and the new property
                                // are simple; otherwise only the timestamp changes.
                                if (data.OldEntityDefinitionProperty is SimpleEntityDefinitionProperty && data.NewEntityDefinitionProperty is SimpleEntityDefinitionProperty)
                                {
                                    this.UpdateProperties(data.OldEntityDefinitionProperty as SimpleEntityDefinitionProperty, data.NewEntityDefinitionProperty as SimpleEntityDefinitionProperty);
                                }

                                break;
                        }

                        this.LastUpdateTimestamp = DateTime.Now.Ticks;
                    }
                }),
                CompositeEventBase<PropertyUpdatedEvent, PropertyUpdatedEventData>.UnsubscribeFrom);
        }

        protected override void ConfigureCommands()
        {
            base.ConfigureCommands();
            this.DeleteCommand = new DelegateCommand<IEntityDataItem>(this.DeleteEnumerationEntry);
            this.ExpandCommand = new DelegateCommand(this.ToggleExpandWindow);
        }


        protected override void SynchronizeData()
        {
            // Detaching before attaching keeps exactly one subscription, even when SynchronizeData
            // runs more than once.
            this.SourceEditor.OnPreSaveEventHandler -= this.SynchronizeEnumerations;
            this.SourceEditor.OnPreSaveEventHandler += this.SynchronizeEnumerations;

            // Columns are built first, then the rows, then the placeholder, because the
            // placeholder check looks at the rows that were just created.
            this.CreatePropertyColumnsIfNecessary();
            this.CreateItemsSources();
            this.CreateEmptyEnumerationEntryViewItemIfNecessary();
            this.OnPropertyChanged(() => this.EnumerationEntryViewItems);
        }

        private void CreateItemsSources()
        {
            if (this.ModelDefinition.EnumerationEntries == null)
            {
                // A missing collection is created and keyed by the name of the enumeration
                // property.
                this.EnumerationEntityDefinition.CreateEnumerationEntryCollection(this.EnumerationEntityDefinition.EnumerationProperty.Name);
            }

            // Merged entries come first, because OrderByDescending on a bool puts true first.
            // Within each group, rows sort by the key value with its digit runs padded. For
            // example, "Item2" becomes "Item0000000002" and "Item10" becomes "Item0000000010", so
            // Item2 sorts before Item10.
            var enumEntries = this.ModelDefinition.EnumerationEntries
                                              .OrderByDescending(enumerationEntry => enumerationEntry.IsMerged)
                                              .ThenBy(enumerationEntry => this.ConvertNumbersToString(enumerationEntry.DataValues[this.ModelDefinition.EnumerationEntries.Key])).ToList();
            this.EnumerationEntryViewItems = new ObservableCollection<EnumerationEntryViewItem>();

            foreach (var enumEntry in enumEntries)
            {
                var entry = new EnumerationEntryViewItem(enumEntry.Id, enumEntry.Owner, enumEntry);

                this.EnumerationEntryViewItems.Add(entry);
            }

            // The handler is attached only after the rows are added, so loading the rows is not
            // reported as a user change.
            this.EnumerationEntryViewItems.CollectionChanged += this.HandleUnderlyingCollectionChanged;
        }

        private string ConvertNumbersToString(string o)
        {
            // Each run of digits is left-padded with zeros to 10 characters. PadLeft leaves runs
            // of 10 or more digits unchanged, so those may sort out of numeric order.
            return Regex.Replace(o, "[0-9]+", match => match.Value.PadLeft(10, '0'));
        }

        private void CreateEmptyEnumerationEntryViewItemIfNecessary()
        {
            // Adds a placeholder only if none exists, so at most one is added per call.
            if (!this.EnumerationEntryViewItems.Any(enumEntry => enumEntry.IsPlaceHolder))
            {
                // The handler is detached around the Add, so adding the placeholder does not fire
                // the change monitor.
                this.EnumerationEntryViewItems.CollectionChanged -= this.HandleUnderlyingCollectionChanged;

                // The placeholder gets a fresh Guid identifier, this model as its owner and no
                // backing entry.
                var placeHolderEnumEntry = new EnumerationEntryViewItem(new GuidIdentifier(Guid.NewGuid()), this.ModelDefinition, null);
                this.EnumerationEntryViewItems.Add(placeHolderEnumEntry);

                this.EnumerationEntryViewItems.CollectionChanged += this.HandleUnderlyingCollectionChanged;
            }
        }

        /// <summary>
        /// Groups the key values by exact string equality. Any group with more than one row counts
        /// as a duplicate.
        /// </summary>
        private bool HasDuplicateEnumEntryValues()
        {
            // Only rows that are saved count, so a blank row never duplicates another.
            var duplicates = this.EnumerationEntryViewItems.Where(enumerationEntryViewItem => !enumerationEntryViewItem.IsPlaceHolder && !enumerationEntryViewItem.IsEmpty).Select(enumerationEntryViewItem => enumerationEntryViewItem.DataValues[this.ModelDefinition.EnumerationEntries.Key])
                                 .ToList().GroupBy(propertyName => propertyName).Where(propertyNameGroup => propertyNameGroup.Count() > 1);

            return duplicates.Any();
        }

        private void CreatePropertyColumnsIfNecessary()
        {
            // Runs only while no columns exist. Later changes to the columns come through the
            // property event handler.
            if (this.PropertyColumns == null)
            {
                var columns = new System.Collections.Generic.List<PropertyColumn>();
                
                foreach (var property in this.ModelDefinition.Properties.SimpleProperties.OrderBy(property => property.Name))
                {
                    // Columns are ordered by property name. The flag is set when the property's
                    // data type equals the cached indicator type definition under object.Equals.
                    columns.Add(new PropertyColumn { PropertyName = property.Name, IsEnumerationDescription = object.Equals(property.DataType, this.CreateEnumerationIndicatorTypeDefinition()) });
                }

                this.PropertyColumns = new ObservableCollection<PropertyColumn>(columns);

                this.OnPropertyChanged(() => this.PropertyColumns);
            }
        }

        /// <summary>
        /// The new column is appended at the end, not at its sorted position. Row values move to
        /// the new name before the key is renamed.
        /// </summary>
        private void UpdateProperties(SimpleEntityDefinitionProperty oldProperty, SimpleEntityDefinitionProperty newProperty)
        {
            this.RemovePropertyColumn(oldProperty);
            this.AddPropertyColumn(newProperty);
            this.UpdateProperty(oldProperty, newProperty);

            // Renaming the key along with the property keeps the sort and the duplicate check
            // reading an existing value.
            if (oldProperty.Name == this.ModelDefinition.EnumerationEntries.Key)
            {
                this.ModelDefinition.EnumerationEntries.Key = newProperty.Name;
            }
        }

        private void AddPropertyColumn(SimpleEntityDefinitionProperty addedProperty)
        {
            this.PropertyColumns.Add(new PropertyColumn { PropertyName = addedProperty.Name, IsEnumerationDescription = object.Equals(addedProperty.DataType, this.CreateEnumerationIndicatorTypeDefinition()) });
        }

        private void RemovePropertyColumn(SimpleEntityDefinitionProperty oldProperty)
        {
            // Columns are matched by property name; if no column matches, nothing happens.
            var columnToRemove = this.PropertyColumns.FirstOrDefault(column => column.PropertyName == oldProperty.Name);

            if (columnToRemove != null)
            {
                this.PropertyColumns.Remove(columnToRemove);
            }
        }

        private void RemoveEnumerationIndicatorDataValue(string name)
        {
            // Removes the named value from every row, the placeholder included.
            foreach (var entry in this.EnumerationEntryViewItems)
            {
                entry.RemoveDataValue(name);
            }
        }

        private void AddEnumerationIndicatorDataValue(string name)
        {
            foreach (var entry in this.EnumerationEntryViewItems)
            {
                // Every row, the placeholder included, gets an empty string for the new property,
                // so later lookups by that name find a value.
                entry.AddDataValue(name, string.Empty);
            }
        }

        private void UpdateProperty(SimpleEntityDefinitionProperty oldProperty, SimpleEntityDefinitionProperty newProperty)
        {
            foreach (var entry in this.EnumerationEntryViewItems)
            {
                // The value is carried over to the edited property, and placeholder and empty rows
                // always get an empty value.
                var value = (entry.IsPlaceHolder || entry.IsEmpty) ? string.Empty : entry.DataValues[oldProperty.Name];

                // The old value is removed before the new one is added. This matters when the edit
                // keeps the same name, because the new value would otherwise collide with the old
                // one.
                entry.RemoveDataValue(oldProperty.Name);
                entry.AddDataValue(newProperty.Name, value);
            }
        }

        private ITypeDefinition CreateEnumerationIndicatorTypeDefinition()
        {
            // Creates the instance on first use and reuses it afterwards, so every comparison is
            // against the same object.
            return this.enumerationIndicatorTypeDefinition ?? (this.enumerationIndicatorTypeDefinition = new EnumerationIndicatorTypeDefinition());
        }

        private void ToggleExpandWindow()
        {
            // Opening sets IsExpanded before showing the expanded tab; closing hides the tab first
            // and then clears IsExpanded.
            if (!this.IsExpanded)
            {
                this.IsExpanded = true;
                this.SourceEditor.ShowExpandedTab = true;
            }
            else
            {
                this.SourceEditor.ShowExpandedTab = false;
                this.IsExpanded = false;
            }
        }

        private void DeleteEnumerationEntry(IEntityDataItem o)
        {
            // If the argument is not an EnumerationEntryViewItem, the cast yields null and Remove
            // finds nothing to remove. A real removal raises CollectionChanged, which reports the
            // change.
            var enumEntry = o as EnumerationEntryViewItem;
            this.EnumerationEntryViewItems.Remove(enumEntry);
            // A new placeholder is added if the deleted row was the placeholder, so an input row
            // is always available afterwards.
            this.CreateEmptyEnumerationEntryViewItemIfNecessary();
        }

        private void HandleUnderlyingCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Every add, remove or replace on the rows marks the editor as changed.
            this.SourceEditor.ChangeMonitor.RaiseChangeDetectedEvent();
        }

        /// <summary>
        /// Called after a row edit. For example, typing into the placeholder makes it non-empty, so
        /// it stops being a placeholder. If it has changes, the duplicate check and the change
        /// report run, and then a new placeholder is appended.
        /// </summary>
        internal void ValidatePropertyUpdate(EnumerationEntryViewItem o)
        {
            if (!o.IsEmpty)
            {
                o.IsPlaceHolder = false;
            }

            if (o.HasChanges())
            {
                if (this.HasDuplicateEnumEntryValues())
                {
                    // The warning does not undo the edit, and the change is still reported
                    // afterwards.
                    ConfirmationDialogService.Current.Show(ConfirmationType.Warning, "Duplicate value.", "Review and update the duplicate value.");
                }

                this.SourceEditor.ChangeMonitor.RaiseChangeDetectedEvent();
            }

            this.CreateEmptyEnumerationEntryViewItemIfNecessary();
        }
    }
}
