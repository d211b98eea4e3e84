/*
 * Backs the add/edit dialog for a single event on an entity definition. When Event is assigned,
 * its values are copied into separate editor properties. Each editor property setter raises change
 * notifications and re-queries the OK command. The list of selectable process properties is
 * rebuilt whenever the entity or the chosen property changes. On commit, the edited values either
 * become a new EventDefinition added to the entity or are written back to the existing event, with
 * ChangeMonitor paused so that only one change is reported.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Renravel.Common.Utility;
using Renravel.Infrastructure.Composition;
using Renravel.Infrastructure.UserInterface;
using MiriRa.BoundedContext;
using MiriRa.Entity;
using MiriRa.Process;
using MiriRa.View;

namespace Renravel.UI.View.EntityEditor
{
    public class EventEditorViewModel : DataEditorViewModel, IEventEditorViewModel
    {
        private string displayName;

        private IEntityDefinition entityDefinition;

        private EventDefinition @event;

        private int? executionPriority;

        private IViewDefinition inputView;

        private IOperatingContext operatingContext;

        /// <summary>
        /// Cached choice list for ProcessProperty; it is built lazily by the getter and refilled by
        /// UpdateProcessProperties.
        /// </summary>
        private ObservableCollection<ProcessEntityDefinitionProperty> processProperties;

        private ProcessEntityDefinitionProperty processProperty;

        private IViewDefinition resultView;

        private string tags;

        private ChangeMonitor changeMonitor;

        public EventEditorViewModel(IEventEditorView view)
            : base(view)
        {
        }


        public override string Title
        {
            // Once a process property is picked, the dialog title follows its name; otherwise the
            // base title is kept.
            get => ProcessProperty != null
                ? this.ProcessProperty.Name
                : base.Title;
        }

        public override IOperatingContext OperatingContext
        {
            // Created once on first access, wrapping the base context, and then reused.
            get => this.operatingContext ?? (this.operatingContext = new EntityEditorOperatingContext(base.OperatingContext));
        }


        public IEntityDefinition EntityDefinition
        {
            get => this.entityDefinition;

            set
            {
                if (Equals(this.entityDefinition, value))
                {
                    return;
                }

                // ProcessProperties is notified because the available choices depend on the
                // entity; the list itself is rebuilt after the field is assigned.
                this.OnPropertyChanging(nameof(this.ProcessProperties));
                this.OnPropertyChanging(nameof(this.EntityDefinition));

                this.entityDefinition = value;

                this.OnPropertyChanged(nameof(this.ProcessProperties));
                this.OnPropertyChanged(nameof(this.EntityDefinition));

                this.UpdateProcessProperties();
            }
        }

        public EventDefinition Event
        {
            get => this.@event;

            set
            {
                if (Equals(this.@event, value))
                {
                    return;
                }

                // IsInEditMode and HeaderText derive from @event, so their change notifications
                // bracket the assignment.
                this.OnPropertyChanging(nameof(IsInEditMode));
                this.OnPropertyChanging(nameof(HeaderText));
                this.OnPropertyChanging(nameof(Event));
                this.@event = value;
                this.OnPropertyChanged(nameof(Event));
                // Copies the event's values into the editor properties, so the dialog edits these
                // copies and the event is only changed by PerformCommitChanges.
                this.DisplayName = this.@event.DisplayName;
                // Assigning ProcessProperty also rebuilds ProcessProperties, so the event's own
                // property stays selectable.
                this.ProcessProperty = this.@event.ProcessProperty;
                this.ExecutionPriority = this.@event.ExecutionPriority;
                this.Tags = this.@event.Tags;
                this.InputView = this.@event.InputView;
                this.ResultView = this.@event.ResultView;
                this.OnPropertyChanged(nameof(IsInEditMode));
                this.OnPropertyChanged(nameof(HeaderText));
            }
        }

        public ChangeMonitor ChangeMonitor
        {
            get => this.changeMonitor;

            set
            {
                if (Equals(this.changeMonitor, value))
                {
                    return;
                }

                this.OnPropertyChanging(nameof(this.ChangeMonitor));

                this.changeMonitor = value;

                this.OnPropertyChanged(nameof(this.ChangeMonitor));
            }
        }

        public bool IsInEditMode => this.@event != null;

        /// <summary>
        /// Yields "Edit Event" for an existing event and "Add Event" when Event is null.
        /// </summary>
        public string HeaderText => (this.IsInEditMode ? "Edit" : "Add") + " Event";

        public IViewDefinition InputView
        {
            get => this.inputView;

            set
            {
                if (Equals(this.inputView, value))
                {
                    return;
                }

                this.OnPropertyChanging(nameof(this.InputView));

                this.inputView = value;

                this.OnPropertyChanged(nameof(this.InputView));

                // Each editor setter re-queries the OK command, because CanExecuteOkCommand reads
                // these values.
                this.OkButtonCommand.RaiseCanExecuteChanged();
            }
        }

        public IViewDefinition ResultView
        {
            get => this.resultView;

            set
            {
                if (Equals(this.resultView, value))
                {
                    return;
                }

                this.OnPropertyChanging(nameof(this.ResultView));

                this.resultView = value;

                this.OnPropertyChanged(nameof(this.ResultView));

                this.OkButtonCommand.RaiseCanExecuteChanged();
            }
        }

        public string Tags
        {
            get => this.tags;

            set
            {
                if (string.Equals(this.tags, value))
                {
                    return;
                }

                this.OnPropertyChanging(nameof(this.Tags));

                this.tags = value;

                this.OnPropertyChanged(nameof(this.Tags));

                this.OkButtonCommand.RaiseCanExecuteChanged();
            }
        }

        public string DisplayName
        {
            get => this.displayName;

            set
            {
                if (string.Equals(this.displayName, value))
                {
                    return;
                }

                this.OnPropertyChanging(nameof(this.DisplayName));

                this.displayName = value;

                this.OnPropertyChanged(nameof(this.DisplayName));

                this.OkButtonCommand.RaiseCanExecuteChanged();
            }
        }

        public int? ExecutionPriority
        {
            get => this.executionPriority;

            set
            {
                this.OnPropertyChanging(nameof(ExecutionPriority));

                if (Equals(this.ExecutionPriority, value))
                {
                    return;
                }

                this.executionPriority = value;

                this.OkButtonCommand.RaiseCanExecuteChanged();

                this.OnPropertyChanged(nameof(ExecutionPriority));
            }
        }

        public ProcessEntityDefinitionProperty ProcessProperty
        {
            get => this.processProperty;

            set
            {
                if (Equals(this.processProperty, value))
                {
                    return;
                }

                this.OnPropertyChanging(nameof(this.Title));
                this.OnPropertyChanging(nameof(this.ProcessProperties));
                this.OnPropertyChanging(nameof(this.ProcessProperty));

                this.processProperty = value;

                this.OnPropertyChanged(nameof(this.Title));
                this.OnPropertyChanged(nameof(this.ProcessProperties));
                this.OnPropertyChanged(nameof(this.ProcessProperty));

                this.UpdateProcessProperties();

                this.OkButtonCommand.RaiseCanExecuteChanged();
            }
        }

        public ObservableCollection<ProcessEntityDefinitionProperty> ProcessProperties
        {
            get
            {
                if (this.processProperties == null)
                {
                    // Lazy build on first read; UpdateProcessProperties assigns the field.
                    this.UpdateProcessProperties();
                }

                return this.processProperties;
            }
            set
            {
                this.OnPropertyChanging(nameof(this.ProcessProperties));

                if (Equals(this.ProcessProperties, value))
                {
                    return;
                }

                this.processProperties = value;

                this.OnPropertyChanged(nameof(this.ProcessProperties));
            }
        }

        public ObservableCollection<IViewDefinition> ModalViews
        {
            // Queried again on every read, so each access returns a new collection of the
            // project's modal views, sorted by display name.
            get => ViewDefinitionService.Current.RetrieveDefinitions(this.ProjectContext)
                .Where(view => view.ViewDefinitionProperties.IsModal)
                .OrderBy(view => view.DisplayName)
                .ToObservable();
        }

        protected override void PerformCommitChanges()
        {
            Guard.State(!this.ExecutionPriority.HasValue, "Execution priority cannot be null.");

            // ChangeMonitor must be set before committing, since it is used without a null check;
            // pausing it holds back detections while several fields are written, and the single
            // RaiseChangeDetectedEvent at the end reports them together.
            this.ChangeMonitor.Pause();

            if (this.EntityDefinition != null)
            {
                // A null Event means add mode: a new definition with a fresh Guid identifier is
                // appended to the entity's Events.
                if (this.Event == null)
                {
                    var eventDefinition = new EventDefinition(
                        Renravel.Common.Identifiers.GuidIdentifier.NewGuid,
                        this.DisplayName,
                        this.EntityDefinition,
                        this.ProcessProperty.Id,
                        this.Tags,
                        this.ExecutionPriority.Value,
                        this.InputView,
                        this.ResultView);
                    this.EntityDefinition.Events.Add(eventDefinition);
                }
                else
                {
                    // Edit mode writes the editor values back onto the existing event instance.
                    this.Event.DisplayName = this.DisplayName;
                    this.Event.ProcessPropertyId = this.ProcessProperty.Id;
                    this.Event.Tags = this.Tags;
                    this.Event.ExecutionPriority = this.ExecutionPriority.Value;
                    this.Event.InputView = this.InputView;
                    this.Event.ResultView = this.ResultView;
                }
            }

            this.ChangeMonitor.Resume();
            // Raised even when EntityDefinition is null and nothing was written.
            this.ChangeMonitor.RaiseChangeDetectedEvent();
        }

        /// <summary>
        /// EntityDefinition is checked first, and the short-circuit matters: ArePropertiesValidated
        /// reads EntityDefinition.Events.
        /// </summary>
        protected override bool CanExecuteOkCommand() =>
            this.EntityDefinition != null &&
            this.ArePropertiesValidated() &&
            this.ProcessProperty != null &&
            this.ExecutionPriority.HasValue;

        /// <summary>
        /// The display name must be non-empty and differ from every other event on the entity,
        /// compared with ordinal string inequality; the event being edited is excluded. For
        /// example, with events "Save" and "Load", editing "Save" and keeping the name passes, but
        /// renaming it to "Load" fails.
        /// </summary>
        private bool ArePropertiesValidated() => !this.DisplayName.IsEmpty() &&
                                                 this.EntityDefinition.Events
                                                     .Where(o => this.Event == null || !o.Equals(this.Event))
                                                     .All(o => o.DisplayName != this.DisplayName);

        private void UpdateProcessProperties()
        {
            // A null or empty collection is replaced by a new instance, while a non-empty one is
            // cleared in place.
            if (this.processProperties.IsNullOrEmpty())
            {
                this.processProperties = new ObservableCollection<ProcessEntityDefinitionProperty>();
            }
            else
            {
                this.processProperties.Clear();
            }

            // Despite its name, whitelist collects the process properties already used by the
            // entity's events, and those are filtered out of the choices.
            var whitelist = new List<ProcessEntityDefinitionProperty>();

            if (this.EntityDefinition != null && this.EntityDefinition.Events.IsNotEmpty())
            {
                whitelist = this.EntityDefinition.Events.Select(currentEvent => currentEvent.ProcessProperty).ToList();

                // The current selection is taken out so it still appears in the list; List.Remove
                // drops only its first occurrence.
                if (whitelist.Contains(this.ProcessProperty))
                {
                    whitelist.Remove(this.ProcessProperty);
                }
            }

            if (this.EntityDefinition != null && this.EntityDefinition.ProcessProperties.IsNotEmpty())
            {
                // Only locally implemented properties not used by another event are offered,
                // ordered by name. For example, local A and B plus non-local C, with events on A
                // and B and A selected, gives whitelist [B] and choices [A].
                this.processProperties.AddRange(this.EntityDefinition.ProcessProperties
                                                    .Where(property =>
                                                               property.IsLocalImplementation &&
                                                               !whitelist.Contains(property))
                                                    .OrderBy(process => process.Name));

                // Raised only when the entity has process properties; clearing or replacing the
                // list happens in every case.
                this.OnPropertyChanged(nameof(this.ProcessProperties));
            }
        }
    }
}
