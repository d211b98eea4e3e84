/*
 * Holds the editable state behind the validation node editor: a list of validations, each with
 * boolean conditions, plus one validation and one condition that may be in progress.
 * LoadValidations turns the node's expression-based validations into string-based editable copies,
 * and BuildExpressionValidations (through UpdateNode) parses them back when the node is written.
 * Add and Edit put a new object or a clone into CurrentValidation or CurrentCondition, and
 * OriginalValidation or OriginalCondition keeps the source object. State is worked out from those
 * four properties and drives the add/update command, the cancel command and the button texts.
 * Commit and cancel clear them again, innermost level first. Event handlers on the live objects
 * mark the editor dirty and refresh command availability.
 */
using Renravel.Common.Utility;
using Renravel.Infrastructure.UserInterface;
using MiriRa.Expression;
using MiriRa.Process;
using Prism.Commands;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Renravel.UI.View.ProcessEditor
{
    /// <summary>
    /// Interface for any class being the view model for the validation node editor.
    /// </summary>
    public interface IValidationNodeEditorViewModel : IProcessNodeViewModel
    {
        #region Commands

        /// <summary>
        /// The command used to add or update a condition from the current validation/condition being edited.
        /// </summary>
        DelegateCommand AddUpdateConditionDataCommand { get; }

        /// <summary>
        /// The command used to delete the currently selected validation to be edited.
        /// </summary>
        DelegateCommand<ConditionProcessValidation> DeleteValidationCommand { get; }

        /// <summary>
        /// The command used to edit the currently selected condition to be edited.
        /// </summary>
        DelegateCommand<BooleanConditionData> EditConditionCommand { get; }

        /// <summary>
        /// The command used to delete the currently selected condition to be edited.
        /// </summary>
        DelegateCommand<BooleanConditionData> DeleteConditionCommand { get; }

        /// <summary>
        /// The command used to edit the currently selected validation to be edited.
        /// </summary>
        DelegateCommand<ConditionProcessValidation> EditValidationCommand { get; }

        /// <summary>
        /// The command used to add a new condition or validation.
        /// </summary>
        DelegateCommand AddButtonCommand { get; }

        #endregion

        #region Properties

        /// <summary>
        /// Boolean value indicating whether the current validation is available.
        /// </summary>
        bool IsCurrentValidationAvailable { get; }

        /// <summary>
        /// Flag indicating if the validation can be overrode or not.
        /// </summary>
        bool IsValidationOverrideAllowed { get; }

        /// <summary>
        /// Gets the validation currently being edited.
        /// </summary>
        ConditionProcessValidation CurrentValidation { get; }

        /// <summary>
        /// Collection of validations to be edited.
        /// </summary>
        ObservableCollection<ConditionProcessValidation> Validations { get; set; }

        /// <summary>
        /// Gets the validation that is being viewed.
        /// </summary>
        ValidationNode SourceNode { get; set; }

        /// <summary>
        /// Gets the editor state that the editor is currently in.
        /// Determines what input that should be used for the editor.
        /// </summary>
        ValidationEditorState State { get; }

        /// <summary>
        /// Gets the text for the ok button command.
        /// </summary>
        string OkButtonText { get; }

        /// <summary>
        /// Gets the text for the add button command.
        /// </summary>
        string AddButtonText { get; }

        #endregion
    }

    /// <summary>
    /// Default view model for the validation node editor, used for view displays.
    /// </summary>
    public class ValidationNodeEditorViewModel : ProcessNodeViewModelBase, IValidationNodeEditorViewModel
    {
        /// <summary>
        /// The condition being added or edited. When editing, it is a clone, so the listed
        /// condition stays untouched until commit.
        /// </summary>
        private BooleanConditionData currentCondition;
        /// <summary>
        /// The validation being added or edited. When editing, it is a clone of an entry in
        /// Validations.
        /// </summary>
        private ConditionProcessValidation currentValidation;
        private DelegateCommand addUpdateConditionDataCommand;
        private DelegateCommand<ConditionProcessValidation> deleteValidationCommand;
        private DelegateCommand<BooleanConditionData> editConditionCommand;
        private DelegateCommand<BooleanConditionData> deleteConditionCommand;
        private DelegateCommand<ConditionProcessValidation> editValidationCommand;
        private DelegateCommand addButtonCommand;
        private ObservableCollection<ConditionProcessValidation> validations;
        private bool isCollapsed;
        /// <summary>
        /// The listed validation that CurrentValidation was cloned from. It is null when a new
        /// validation is being added, which is how State tells add from edit.
        /// </summary>
        private ConditionProcessValidation originalValidation;
        /// <summary>
        /// The listed condition that CurrentCondition was cloned from. It is null for a new
        /// condition.
        /// </summary>
        private BooleanConditionData originalCondition;
        /// <summary>
        /// Fixed option lists that the constructor fills and the view binds to.
        /// </summary>
        private ObservableCollection<string> severityOptions;
        private ObservableCollection<string> validationTypeOptions;

        /// <summary>
        /// Instantiates a new instance of the <see cref="ValidationNodeEditorViewModel"/> class.
        /// </summary>
        /// <param name="view">The view associated with this view model.</param>
        public ValidationNodeEditorViewModel(IValidationNodeEditorView view)
            : base(view)
        {
            Title = "Validation";

            // Severity and type are held as plain strings on each validation, so these lists
            // provide the allowed choices.
            SeverityOptions = new ObservableCollection<string> { "High", "Low" };
            ValidationTypeOptions = new ObservableCollection<string> { "Error", "Security", "Warning" };
        }

        #region Commands

        /// <inheritdoc cref="IValidationNodeEditorViewModel"/>
        public DelegateCommand AddUpdateConditionDataCommand
        {
            get { return addUpdateConditionDataCommand; }
            private set
            {
                // Returns before raising any notification when the same command is assigned again.
                if (Equals(addUpdateConditionDataCommand, value))
                    return;

                OnPropertyChanging();
                addUpdateConditionDataCommand = value;
                OnPropertyChanged();
            }
        }

        /// <inheritdoc cref="IValidationNodeEditorViewModel"/>
        public DelegateCommand<ConditionProcessValidation> DeleteValidationCommand
        {
            get { return deleteValidationCommand; }
            private set
            {
                OnPropertyChanging();
                if (Equals(DeleteValidationCommand, value))
                    return;

                deleteValidationCommand = value;
                OnPropertyChanged();
            }
        }

        /// <inheritdoc cref="IValidationNodeEditorViewModel"/>
        public DelegateCommand<BooleanConditionData> EditConditionCommand
        {
            get { return editConditionCommand; }
            private set
            {
                OnPropertyChanging();
                if (Equals(EditConditionCommand, value))
                    return;

                editConditionCommand = value;
                OnPropertyChanged();
            }
        }

        /// <inheritdoc cref="IValidationNodeEditorViewModel"/>
        public DelegateCommand<BooleanConditionData> DeleteConditionCommand
        {
            get { return deleteConditionCommand; }
            private set
            {
                OnPropertyChanging();
                if (Equals(DeleteConditionCommand, value))
                    return;

                deleteConditionCommand = value;
                OnPropertyChanged();
            }
        }

        /// <inheritdoc cref="IValidationNodeEditorViewModel"/>
        public DelegateCommand<ConditionProcessValidation> EditValidationCommand
        {
            get { return editValidationCommand; }
            private set
            {
                OnPropertyChanging();
                if (Equals(EditValidationCommand, value))
                    return;

                editValidationCommand = value;
                OnPropertyChanged();
            }
        }

        /// <inheritdoc cref="IValidationNodeEditorViewModel"/>
        public DelegateCommand AddButtonCommand
        {
            get { return addButtonCommand; }
            private set
            {
                if (Equals(addButtonCommand, value))
                    return;

                OnPropertyChanging();
                addButtonCommand = value;
                OnPropertyChanged();
            }
        }

        #endregion

        #region Properties

        /// <inheritdoc cref="IValidationNodeEditorViewModel"/>
        public bool IsCurrentValidationAvailable
        {
            // True whenever a validation is open for add or edit, whichever of the two it is.
            get { return CurrentValidation != null; }
        }

        /// <inheritdoc cref="IValidationNodeEditorViewModel"/>
        public bool IsValidationOverrideAllowed
        {
            // Overriding is offered only when the owning model is of the Schema type.
            get { return ProcessOwnerModelType == Renravel.Common.ModelType.Schema; }
        }

        /// <inheritdoc cref="IValidationNodeEditorViewModel"/>
        public ObservableCollection<ConditionProcessValidation> Validations
        {
            get { return validations; }
            set
            {
                OnPropertyChanging();
                if (Equals(Validations, value))
                    return;

                validations = value;
                OnPropertyChanged();
            }
        }

        /// <inheritdoc cref="IValidationNodeEditorViewModel"/>
        public ValidationNode SourceNode
        {
            // The base class stores the node untyped, and this cast assumes it was always given a
            // ValidationNode.
            get { return (ValidationNode)base.SourceNode; }
            set
            {
                OnPropertyChanging();
                if (Equals(SourceNode, value))
                    return;

                base.SourceNode = value;
                OnPropertyChanged();
            }
        }

        /// <inheritdoc cref="IValidationNodeEditorViewModel"/>
        public ValidationEditorState State
        {
            get
            {
                // Condition states are checked before validation states because a condition is
                // always edited inside an open validation. For example, editing an existing
                // validation (OriginalValidation set) and then pressing add (CurrentCondition new,
                // OriginalCondition null) gives AddCondition, not EditValidation.
                if (IsCurrentConditionAvailable && OriginalCondition == null)
                    return ValidationEditorState.AddCondition;

                if (IsCurrentConditionAvailable && OriginalCondition != null)
                    return ValidationEditorState.EditCondition;

                if (IsCurrentValidationAvailable && OriginalValidation == null)
                    return ValidationEditorState.AddValidation;

                if (IsCurrentValidationAvailable && OriginalValidation != null)
                    return ValidationEditorState.EditValidation;

                return ValidationEditorState.Default;
            }
        }

        /// <inheritdoc cref="IValidationNodeEditorViewModel"/>
        public string OkButtonText
        {
            // The OK button shows the friendly name of the current state, so its caption follows
            // each add and edit step.
            get { return EnumFriendlyNameRetriever.RetrieveFriendlyName(State); }
        }

        /// <inheritdoc cref="IValidationNodeEditorViewModel"/>
        public string AddButtonText
        {
            get
            {
                // State is read once, so both comparisons use the same value.
                var state = State;
                // While a validation is open, the add button adds a condition to it. In the other
                // states it starts a new validation, and in the condition states CanExecuteAdd
                // disables it anyway.
                if (state == ValidationEditorState.AddValidation || state == ValidationEditorState.EditValidation)
                    return EnumFriendlyNameRetriever.RetrieveFriendlyName(ValidationEditorState.AddCondition);

                return EnumFriendlyNameRetriever.RetrieveFriendlyName(ValidationEditorState.AddValidation);
            }
        }

        /// <inheritdoc cref="IValidationNodeEditorViewModel"/>
        public ConditionProcessValidation CurrentValidation
        {
            get { return currentValidation; }
            private set
            {
                // Reference comparison, so assigning a fresh clone always counts as a change even
                // when its values match.
                if (currentValidation == value)
                    return;

                // Changing notices go out for every derived property first, because each one
                // (availability, state, both button texts) depends on this field.
                OnPropertyChanging(nameof(IsCurrentValidationAvailable));
                OnPropertyChanging(nameof(State));
                OnPropertyChanging(nameof(OkButtonText));
                OnPropertyChanging(nameof(AddButtonText));
                OnPropertyChanging();
                currentValidation = value;
                // The matching changed notices are raised in a batch after the field is set, and
                // then every command re-checks whether it can run.
                RaiseValidationPropertiesChanged();
                UpdateCommandStates();
                if (CurrentValidation != null)
                {
                    // The instance is captured in a local so the detach delegates unhook this
                    // exact object, even after CurrentValidation points elsewhere.
                    var validation = CurrentValidation;
                    // Any field edit or condition list change on the open validation goes through
                    // OnValidationDataChanged, which marks the editor dirty and re-checks whether
                    // the commit command can run.
                    AutoCleanupAction(delegate { validation.PropertyChanged += OnItemPropertyChanged; }, delegate { validation.PropertyChanged -= OnItemPropertyChanged; });
                    AutoCleanupAction(delegate { validation.Conditions.CollectionChanged += OnConditionsCollectionChanged; }, delegate { validation.Conditions.CollectionChanged -= OnConditionsCollectionChanged; });
                }
            }
        }

        /// <summary>
        /// Gets or sets whether the editor is collapsed.
        /// </summary>
        public bool IsCollapsed
        {
            get { return isCollapsed; }
            set
            {
                if (isCollapsed == value)
                    return;
                OnPropertyChanging();
                isCollapsed = value;
                OnPropertyChanged();
            }
        }

        /// <inheritdoc cref="IValidationNodeEditorViewModel"/>
        public bool IsCurrentConditionAvailable
        {
            get { return CurrentCondition != null; }
        }

        /// <inheritdoc cref="IValidationNodeEditorViewModel"/>
        public BooleanConditionData CurrentCondition
        {
            get { return currentCondition; }
            set
            {
                // Unlike CurrentValidation, this compares with Equals, so an equal object does not
                // replace the current one.
                if (Equals(currentCondition, value))
                    return;

                // Derived properties get both changing and changed notices here because State and
                // the button texts depend on whether a condition is open.
                OnPropertyChanging(nameof(IsCurrentConditionAvailable));
                OnPropertyChanging(nameof(State));
                OnPropertyChanging(nameof(OkButtonText));
                OnPropertyChanging(nameof(AddButtonText));
                OnPropertyChanging();
                currentCondition = value;

                OnPropertyChanged(nameof(IsCurrentConditionAvailable));
                OnPropertyChanged(nameof(State));
                OnPropertyChanged(nameof(OkButtonText));
                OnPropertyChanged(nameof(AddButtonText));
                OnPropertyChanged();
                RaiseConditionPropertiesChanged();
                UpdateCommandStates();
                if (CurrentCondition != null)
                {
                    var condition = CurrentCondition;
                    // Edits to the open condition also mark the editor dirty and re-evaluate the
                    // commit command, for example once its expression becomes valid.
                    AutoCleanupAction(delegate { condition.PropertyChanged += OnItemPropertyChanged; }, delegate { condition.PropertyChanged -= OnItemPropertyChanged; });
                }
            }
        }

        /// <inheritdoc cref="IValidationNodeEditorViewModel"/>
        public ConditionProcessValidation OriginalValidation
        {
            get { return originalValidation; }
            set
            {
                // Only State and the button texts are notified, since availability depends on the
                // current objects and not on the originals.
                if (Equals(originalValidation, value))
                    return;

                OnPropertyChanging(nameof(State));
                OnPropertyChanging(nameof(OkButtonText));
                OnPropertyChanging(nameof(AddButtonText));
                OnPropertyChanging();
                originalValidation = value;

                OnPropertyChanged(nameof(State));
                OnPropertyChanged(nameof(OkButtonText));
                OnPropertyChanged(nameof(AddButtonText));
                OnPropertyChanged();
            }
        }

        /// <inheritdoc cref="IValidationNodeEditorViewModel"/>
        public BooleanConditionData OriginalCondition
        {
            get { return originalCondition; }
            set
            {
                // Setting this after CurrentCondition switches State between AddCondition and
                // EditCondition.
                if (Equals(originalCondition, value))
                    return;

                OnPropertyChanging(nameof(State));
                OnPropertyChanging(nameof(OkButtonText));
                OnPropertyChanging(nameof(AddButtonText));
                OnPropertyChanging();
                originalCondition = value;

                OnPropertyChanged(nameof(State));
                OnPropertyChanged(nameof(OkButtonText));
                OnPropertyChanged(nameof(AddButtonText));
                OnPropertyChanged();
            }
        }

        /// <inheritdoc cref="IValidationNodeEditorViewModel"/>
        public ObservableCollection<string> SeverityOptions
        {
            get { return severityOptions; }
            private set
            {
                OnPropertyChanging();
                if (Equals(SeverityOptions, value))
                    return;

                severityOptions = value;
                OnPropertyChanged();
            }
        }

        /// <inheritdoc cref="IValidationNodeEditorViewModel"/>
        public ObservableCollection<string> ValidationTypeOptions
        {
            get { return validationTypeOptions; }
            private set
            {
                OnPropertyChanging();
                if (Equals(ValidationTypeOptions, value))
                    return;

                validationTypeOptions = value;
                OnPropertyChanged();
            }
        }

        #endregion

        /// <inheritdoc />
        protected override void ConfigureCommands()
        {
            // The base configuration runs first, so the cancel command set at the end of this
            // method is the one left in place.
            base.ConfigureCommands();

            AddUpdateConditionDataCommand = new DelegateCommand(ExecuteAddUpdate, CanExecuteAddUpdate);
            AddButtonCommand = new DelegateCommand(ExecuteAdd, CanExecuteAdd);
            EditValidationCommand = new DelegateCommand<ConditionProcessValidation>(ExecuteEditValidation, CanEditValidation);
            DeleteValidationCommand = new DelegateCommand<ConditionProcessValidation>(ExecuteDeleteValidation, CanDeleteValidation);
            EditConditionCommand = new DelegateCommand<BooleanConditionData>(ExecuteEditCondition, CanEditCondition);
            DeleteConditionCommand = new DelegateCommand<BooleanConditionData>(ExecuteDeleteCondition, CanDeleteCondition);
            // Cancel goes through ExecuteCancel so it backs out one editing level at a time
            // instead of discarding the whole editor straight away.
            CancelButtonCommand = new DelegateCommand(ExecuteCancel);
        }

        /// <inheritdoc />
        protected override void InitializeNodeEditorViewModel()
        {
            // Validations must be loaded before the editor hooks its own PropertyChanged, so the
            // initial load does not count as an edit of Description.
            LoadValidations();
            AutoCleanupAction(delegate { PropertyChanged += OnEditorPropertyChanged; }, delegate { PropertyChanged -= OnEditorPropertyChanged; });
        }

        /// <inheritdoc />
        protected override void UpdateNode()
        {
            // The node gets a freshly built list each time, made from the edited copies and not
            // from the objects it was loaded from.
            SourceNode.Validations = BuildExpressionValidations();
        }

        /// <summary>
        /// Runs after any change to the validation data. The commit command is re-evaluated because
        /// its enabled state depends on required fields and on whether the list has entries.
        /// </summary>
        private void OnValidationDataChanged()
        {
            MarkDirty();
            AddUpdateConditionDataCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Also covers CurrentCondition, since clearing or replacing the validation changes which
        /// condition states can apply.
        /// </summary>
        private void RaiseValidationPropertiesChanged()
        {
            OnPropertyChanged(nameof(CurrentValidation));
            OnPropertyChanged(nameof(IsCurrentValidationAvailable));
            OnPropertyChanged(nameof(CurrentCondition));
            OnPropertyChanged(nameof(IsCurrentConditionAvailable));
            OnPropertyChanged(nameof(State));
            OnPropertyChanged(nameof(OkButtonText));
            OnPropertyChanged(nameof(AddButtonText));
        }

        /// <summary>
        /// Leaves out CurrentCondition itself, because its setter has already raised that notice.
        /// </summary>
        private void RaiseConditionPropertiesChanged()
        {
            OnPropertyChanged(nameof(IsCurrentConditionAvailable));
            OnPropertyChanged(nameof(State));
            OnPropertyChanged(nameof(OkButtonText));
            OnPropertyChanged(nameof(AddButtonText));
        }

        /// <summary>
        /// Every command's CanExecute depends on whether a validation or condition is open, so all
        /// of them are refreshed together.
        /// </summary>
        private void UpdateCommandStates()
        {
            AddButtonCommand.RaiseCanExecuteChanged();
            EditValidationCommand.RaiseCanExecuteChanged();
            DeleteValidationCommand.RaiseCanExecuteChanged();
            EditConditionCommand.RaiseCanExecuteChanged();
            DeleteConditionCommand.RaiseCanExecuteChanged();
            AddUpdateConditionDataCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Reverses LoadValidations. The string error message and fix are parsed into expressions
        /// through DiagramContext, and each validation's conditions are converted back into boolean
        /// expressions.
        /// </summary>
        private IEnumerable<ExpressionProcessValidation> BuildExpressionValidations()
        {
            var list = new List<ExpressionProcessValidation>();

            // Reads Validations in its current order, so the node gets the validations in the
            // order shown in the editor.
            foreach (var validation in Validations)
            {
                var newValidation = new ExpressionProcessValidation(
                    validation.Name,
                    DiagramContext.ParseExpression(validation.ErrorMessage),
                    DiagramContext.ParseExpression(validation.ErrorFix),
                    validation.ValidationType,
                    validation.ValidationSeverity,
                    validation.Suppress,
                    validation.IsOverridable,
                    validation.AutoOverride)
                {
                    Conditions = new ObservableCollection<BooleanExpression>(RetrieveUpdatedBooleanExpressions(validation.Conditions))
                };

                list.Add(newValidation);
            }

            return list;
        }

        /// <summary>
        /// Builds editable copies of the node's validations. Expressions become strings through
        /// Convert.ToString, so the user edits text that BuildExpressionValidations parses again on
        /// save.
        /// </summary>
        private void LoadValidations()
        {
            // The collection is created even when the node has no validations, so the rest of the
            // editor can rely on it not being null.
            Validations = new ObservableCollection<ConditionProcessValidation>();
            if (SourceNode.Validations.IsNullOrEmpty() == false)
            {
                foreach (var validation in SourceNode.Validations)
                {
                    var newValidation = new ConditionProcessValidation(
                        validation.Name,
                        Convert.ToString(validation.ErrorMessage),
                        Convert.ToString(validation.ErrorFix),
                        validation.ValidationType,
                        validation.ValidationSeverity,
                        validation.Suppress,
                        validation.IsOverridable,
                        validation.AutoOverride)
                    {
                        Conditions = new ObservableCollection<BooleanConditionData>(RetrieveUpdatedBooleanConditionData(validation.Conditions))
                    };

                    Validations.Add(newValidation);
                }
            }

            // The collection is captured in a local so the detach delegate unhooks the same
            // instance, even if Validations is replaced later. Adds and removes then mark the
            // editor dirty.
            var loadedValidations = Validations;
            AutoCleanupAction(delegate { loadedValidations.CollectionChanged += OnValidationsCollectionChanged; }, delegate { loadedValidations.CollectionChanged -= OnValidationsCollectionChanged; });
        }

        /// <summary>
        /// Writes the open condition into its validation. A new condition goes into
        /// CurrentValidation.Conditions, which is itself the clone when an existing validation is
        /// being edited.
        /// </summary>
        private void CommitCurrentCondition()
        {
            switch (State)
            {
                case ValidationEditorState.AddCondition:
                    // This add fires the subscribed CollectionChanged handler, which marks the
                    // editor dirty, so no explicit MarkDirty is needed here.
                    CurrentValidation.Conditions.Add(CurrentCondition);
                    break;

                case ValidationEditorState.EditCondition:
                    // The original is not subscribed to, so copying values into it raises no dirty
                    // notice, and MarkDirty is called directly.
                    OriginalCondition.UpdateFrom(CurrentCondition);
                    MarkDirty();
                    break;
            }

            // Clearing the current condition first drops State out of the condition states, back
            // to the state of the validation still open.
            CurrentCondition = null;
            OriginalCondition = null;
        }

        /// <summary>
        /// Same pattern as CommitCurrentCondition, one level up: a new validation is appended to
        /// the list, and an edited one is copied into its original.
        /// </summary>
        private void CommitCurrentValidation()
        {
            switch (State)
            {
                case ValidationEditorState.AddValidation:
                    // The list's CollectionChanged subscription marks the editor dirty for this
                    // add.
                    Validations.Add(CurrentValidation);
                    break;

                case ValidationEditorState.EditValidation:
                    OriginalValidation.UpdateFrom(CurrentValidation);
                    MarkDirty();
                    break;
            }

            CurrentValidation = null;
            OriginalValidation = null;
        }

        #region Delegates

        /// <summary>
        /// These three handlers share one reaction, so a field edit, a condition list change and a
        /// validation list change are all treated alike.
        /// </summary>
        private void OnItemPropertyChanged(object o, System.ComponentModel.PropertyChangedEventArgs s)
        {
            OnValidationDataChanged();
        }

        private void OnConditionsCollectionChanged(object o, System.Collections.Specialized.NotifyCollectionChangedEventArgs s)
        {
            OnValidationDataChanged();
        }

        private void OnValidationsCollectionChanged(object o, System.Collections.Specialized.NotifyCollectionChangedEventArgs s)
        {
            OnValidationDataChanged();
        }

        /// <summary>
        /// Deleting is blocked while a validation is open, so the open clone cannot lose its
        /// original midway through an edit.
        /// </summary>
        private bool CanDeleteValidation(ConditionProcessValidation o)
        {
            return IsCurrentValidationAvailable == false;
        }

        private bool CanDeleteCondition(BooleanConditionData o)
        {
            return IsCurrentConditionAvailable == false;
        }

        /// <summary>
        /// One button commits the innermost open item. In Default state nothing is open, so it
        /// commits the whole node through CommitChanges.
        /// </summary>
        private void ExecuteAddUpdate()
        {
            switch (State)
            {
                case ValidationEditorState.AddCondition:
                case ValidationEditorState.EditCondition:
                    CommitCurrentCondition();
                    break;

                case ValidationEditorState.AddValidation:
                case ValidationEditorState.EditValidation:
                    CommitCurrentValidation();
                    break;

                default:
                    CommitChanges();
                    break;
            }
        }

        /// <summary>
        /// With no validation open, the button stands for committing the node and is enabled only
        /// while at least one validation is listed.
        /// </summary>
        private bool CanExecuteAddUpdate()
        {
            if (IsCurrentValidationAvailable == false)
                return Validations.Any();

            switch (State)
            {
                case ValidationEditorState.AddValidation:
                case ValidationEditorState.EditValidation:
                    // Name, error message, type and severity are required. The error fix may be
                    // left empty.
                    return !CurrentValidation.Name.IsEmpty() &&
                           !CurrentValidation.ErrorMessage.IsEmpty() &&
                           !CurrentValidation.ValidationType.IsEmpty() &&
                           !CurrentValidation.ValidationSeverity.IsEmpty();

                case ValidationEditorState.AddCondition:
                case ValidationEditorState.EditCondition:
                    // A condition can be committed only once its expression checks as valid.
                    return CurrentCondition.IsValidExpression();

                default:
                    return false;
            }
        }

        /// <summary>
        /// Adding is possible unless both a validation and a condition are already open, since
        /// there is no deeper level to add to.
        /// </summary>
        private bool CanExecuteAdd()
        {
            return IsCurrentValidationAvailable == false || IsCurrentConditionAvailable == false;
        }

        /// <summary>
        /// Starts a validation when none is open, and otherwise a condition inside the open one.
        /// </summary>
        private void ExecuteAdd()
        {
            if (CurrentValidation == null)
            {
                CurrentValidation = new ConditionProcessValidation();
                // Clearing the original makes State read AddValidation rather than EditValidation.
                OriginalValidation = null;
            }
            else
            {
                // OriginalCondition is left alone here, so State becomes AddCondition only while
                // it is null, as commit and cancel leave it.
                CurrentCondition = new BooleanConditionData();
            }
        }

        private bool CanEditValidation(ConditionProcessValidation o)
        {
            return IsCurrentValidationAvailable == false;
        }

        private bool CanEditCondition(BooleanConditionData o)
        {
            return IsCurrentConditionAvailable == false;
        }

        /// <summary>
        /// Edits go to a clone. The original stays in Validations unchanged, so cancel only needs
        /// to drop the clone.
        /// </summary>
        private void ExecuteEditValidation(ConditionProcessValidation o)
        {
            // The current property is set before the original, so for a moment State reads
            // AddValidation until OriginalValidation is assigned.
            CurrentValidation = (ConditionProcessValidation)o.Clone();
            OriginalValidation = o;
        }

        /// <summary>
        /// Same clone-and-remember pattern as ExecuteEditValidation, applied to a single condition.
        /// </summary>
        private void ExecuteEditCondition(BooleanConditionData o)
        {
            CurrentCondition = (BooleanConditionData)o.Clone();
            OriginalCondition = o;
        }

        /// <summary>
        /// The removal raises CollectionChanged on Validations, which marks the editor dirty.
        /// </summary>
        private void ExecuteDeleteValidation(ConditionProcessValidation o)
        {
            Validations.Remove(o);
        }

        /// <summary>
        /// Conditions are removed from the open validation, which while editing is a clone, so the
        /// listed validation changes only if that validation is committed.
        /// </summary>
        private void ExecuteDeleteCondition(BooleanConditionData o)
        {
            CurrentValidation.Conditions.Remove(o);
        }

        /// <summary>
        /// Backs out one level per press. For example, with a new condition open inside an edited
        /// validation, the first cancel drops the condition, the second drops the validation clone,
        /// and the third discards the editor's changes.
        /// </summary>
        private void ExecuteCancel()
        {
            if (IsCurrentConditionAvailable)
            {
                CurrentCondition = null;
                OriginalCondition = null;
            }
            else if (IsCurrentValidationAvailable)
            {
                CurrentValidation = null;
                OriginalValidation = null;
            }
            else
            {
                DiscardChanges();
            }
        }

        /// <summary>
        /// Description belongs to the editor itself and not to any validation, so its changes are
        /// tracked here to mark the editor dirty and re-check the OK command.
        /// </summary>
        private void OnEditorPropertyChanged(object o, System.ComponentModel.PropertyChangedEventArgs s)
        {
            if (s.WasRaisedForProperty(nameof(Description)))
            {
                OkButtonCommand.RaiseCanExecuteChanged();
                MarkDirty();
            }
        }

        #endregion
    }
}
