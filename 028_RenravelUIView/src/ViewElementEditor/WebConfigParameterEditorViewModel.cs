/*
 * Backs an editor dialog for two lists on a view element definition: web config parameters and
 * maps from file extension to MIME type. Setting ViewElementDefinition loads both lists into
 * observable collections. The add and edit commands stage values in the New* properties, and the
 * delete commands change the collections at once. The dialog's OK and Cancel are shared: while a
 * draft is open they only apply or discard that draft, and only outside those modes do they go to
 * the base behaviour. PerformCommitChanges copies the lists back to the definition, and each add,
 * edit and delete is reported through SourceEditor.
 */
namespace Renravel.UI.View.ViewElementEditor
{
    using Renravel.Common.Configuration;
    using Renravel.Infrastructure.Composition;
    using Renravel.Infrastructure.UserInterface;
    using MiriRa.View;
    using Prism.Commands;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;

    public class WebConfigParameterEditorViewModel
        : DataEditorViewModel, IWebConfigParameterEditorViewModel
    {
        #region Fields

        /// <summary>
        /// Set only by the edit command. Edit also turns on InAddParameterMode, so this flag is the
        /// only thing that tells an edit apart from an add when OK is pressed.
        /// </summary>
        private bool editingParameter;
        /// <summary>
        /// The original item being edited; OK removes this exact instance before adding the rebuilt
        /// one.
        /// </summary>
        private EnvironmentWebConfigParameter editedParameter;
        /// <summary>
        /// Same role as editingParameter, for the MIME map draft.
        /// </summary>
        private bool editingMap;
        private EnvironmentWebConfigMimeMap editedMap;
        private IOptionsEditorViewModel sourceEditor;
        private IViewElementDefinition viewElementDefinition;
        private ObservableCollection<EnvironmentWebConfigParameter> parameters;
        private ObservableCollection<EnvironmentWebConfigMimeMap> mimeMaps;
        private bool isParameterListOpen;
        private bool isMapListOpen;
        private string newParameterName;
        private bool newIsParameterValueRequired;
        private bool inAddParameterMode;
        private bool inAddMapMode;
        private string newFileExtension;
        private string newMimeType;
        private DelegateCommand addParameterCommand;
        private DelegateCommand<EnvironmentWebConfigParameter> editParameterCommand;
        private DelegateCommand<EnvironmentWebConfigParameter> deleteParameterCommand;
        private DelegateCommand addMapCommand;
        private DelegateCommand<EnvironmentWebConfigMimeMap> editMapCommand;
        private DelegateCommand<EnvironmentWebConfigMimeMap> deleteMapCommand;

        #endregion

        #region Properties

        /// <summary>
        /// Chooses the caption in priority order: an edit shows "Update" even though
        /// InAddParameterMode or InAddMapMode is also true during an edit. An add shows "Add", and
        /// no open draft shows "OK". The editing flags are plain fields, so the caption is
        /// refreshed only by the notifications raised from the InAdd*Mode setters.
        /// </summary>
        public string OkButtonText
        {
            get
            {
                if (this.editingParameter || this.editingMap)
                    return "Update";

                if (this.InAddParameterMode || this.InAddMapMode)
                    return "Add";

                return "OK";
            }
        }

        /// <summary>
        /// The command properties raise change notifications so that bindings made before
        /// ConfigureCommands runs still pick up the commands it creates.
        /// </summary>
        public DelegateCommand AddParameterCommand
        {
            get => this.addParameterCommand;
            private set
            {
                if (object.Equals(this.addParameterCommand, value))
                    return;

                this.OnPropertyChanging(nameof(this.AddParameterCommand));
                this.addParameterCommand = value;
                this.OnPropertyChanged(nameof(this.AddParameterCommand));
            }
        }

        public DelegateCommand<EnvironmentWebConfigParameter> EditParameterCommand
        {
            get => this.editParameterCommand;
            private set
            {
                this.OnPropertyChanging(nameof(this.EditParameterCommand));
                if (Object.Equals(this.EditParameterCommand, value))
                {
                    return;
                }

                this.editParameterCommand = value;
                this.OnPropertyChanged(nameof(this.EditParameterCommand));
            }
        }

        public DelegateCommand<EnvironmentWebConfigParameter> DeleteParameterCommand
        {
            get => this.deleteParameterCommand;
            private set
            {
                this.OnPropertyChanging(nameof(this.DeleteParameterCommand));
                if (Object.Equals(this.DeleteParameterCommand, value))
                {
                    return;
                }

                this.deleteParameterCommand = value;
                this.OnPropertyChanged(nameof(this.DeleteParameterCommand));
            }
        }

        public DelegateCommand AddMapCommand
        {
            get => this.addMapCommand;
            private set
            {
                if (object.Equals(this.addMapCommand, value))
                    return;

                this.OnPropertyChanging(nameof(this.AddMapCommand));
                this.addMapCommand = value;
                this.OnPropertyChanged(nameof(this.AddMapCommand));
            }
        }

        public DelegateCommand<EnvironmentWebConfigMimeMap> EditMapCommand
        {
            get => this.editMapCommand;
            private set
            {
                this.OnPropertyChanging(nameof(this.EditMapCommand));
                if (Object.Equals(this.EditMapCommand, value))
                {
                    return;
                }

                this.editMapCommand = value;
                this.OnPropertyChanged(nameof(this.EditMapCommand));
            }
        }

        public DelegateCommand<EnvironmentWebConfigMimeMap> DeleteMapCommand
        {
            get => this.deleteMapCommand;
            private set
            {
                this.OnPropertyChanging(nameof(this.DeleteMapCommand));
                if (Object.Equals(this.DeleteMapCommand, value))
                {
                    return;
                }

                this.deleteMapCommand = value;
                this.OnPropertyChanged(nameof(this.DeleteMapCommand));
            }
        }

        /// <summary>
        /// Assigning a different definition reloads both lists through Initialize after the change
        /// is announced. Assigning the same instance again does not reload, so unsaved edits in the
        /// collections are kept.
        /// </summary>
        public IViewElementDefinition ViewElementDefinition
        {
            get => this.viewElementDefinition;
            set
            {
                if (Object.Equals(this.viewElementDefinition, value))
                {
                    return;
                }

                this.OnPropertyChanging(nameof(this.ViewElementDefinition));
                this.viewElementDefinition = value;
                this.OnPropertyChanged(nameof(this.ViewElementDefinition));
                this.Initialize();
            }
        }

        public ObservableCollection<EnvironmentWebConfigParameter> Parameters
        {
            get => this.parameters;
            set
            {
                this.OnPropertyChanging(nameof(this.Parameters));
                if (Object.Equals(this.Parameters, value))
                {
                    return;
                }

                this.parameters = value;
                this.OnPropertyChanged(nameof(this.Parameters));
            }
        }

        public ObservableCollection<EnvironmentWebConfigMimeMap> MimeMaps
        {
            get => this.mimeMaps;
            set
            {
                this.OnPropertyChanging(nameof(this.MimeMaps));
                if (Object.Equals(this.MimeMaps, value))
                {
                    return;
                }

                this.mimeMaps = value;
                this.OnPropertyChanged(nameof(this.MimeMaps));
            }
        }

        public bool IsParameterListOpen
        {
            get => this.isParameterListOpen;
            set
            {
                if (this.isParameterListOpen == value)
                    return;

                this.OnPropertyChanging(nameof(this.IsParameterListOpen));
                this.isParameterListOpen = value;
                this.OnPropertyChanged(nameof(this.IsParameterListOpen));
            }
        }

        public bool IsMapListOpen
        {
            get => this.isMapListOpen;
            set
            {
                if (this.isMapListOpen == value)
                    return;

                this.OnPropertyChanging(nameof(this.IsMapListOpen));
                this.isMapListOpen = value;
                this.OnPropertyChanged(nameof(this.IsMapListOpen));
            }
        }

        public string NewParameterName
        {
            get => this.newParameterName;
            set
            {
                if (String.Equals(this.newParameterName, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.OnPropertyChanging(nameof(this.NewParameterName));
                this.newParameterName = value;
                this.OnPropertyChanged(nameof(this.NewParameterName));
            }
        }

        public bool NewIsParameterValueRequired
        {
            get => this.newIsParameterValueRequired;
            set
            {
                if (this.newIsParameterValueRequired == value)
                    return;

                this.OnPropertyChanging(nameof(this.NewIsParameterValueRequired));
                this.newIsParameterValueRequired = value;
                this.OnPropertyChanged(nameof(this.NewIsParameterValueRequired));
            }
        }

        /// <summary>
        /// Raises notifications for OkButtonText as well, because the caption is derived from this
        /// flag.
        /// </summary>
        public bool InAddParameterMode
        {
            get => this.inAddParameterMode;
            private set
            {
                if (this.inAddParameterMode == value)
                    return;

                this.OnPropertyChanging(nameof(this.OkButtonText));
                this.OnPropertyChanging(nameof(this.InAddParameterMode));
                this.inAddParameterMode = value;
                this.OnPropertyChanged(nameof(this.OkButtonText));
                this.OnPropertyChanged(nameof(this.InAddParameterMode));
            }
        }

        public string NewFileExtension
        {
            get => this.newFileExtension;
            set
            {
                if (String.Equals(this.newFileExtension, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.OnPropertyChanging(nameof(this.NewFileExtension));
                this.newFileExtension = value;
                this.OnPropertyChanged(nameof(this.NewFileExtension));
            }
        }

        public string NewMimeType
        {
            get => this.newMimeType;
            set
            {
                if (String.Equals(this.newMimeType, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.OnPropertyChanging(nameof(this.NewMimeType));
                this.newMimeType = value;
                this.OnPropertyChanged(nameof(this.NewMimeType));
            }
        }

        /// <summary>
        /// Like InAddParameterMode, this also announces OkButtonText so the bound caption is
        /// re-read.
        /// </summary>
        public bool InAddMapMode
        {
            get => this.inAddMapMode;
            private set
            {
                if (this.inAddMapMode == value)
                    return;

                this.OnPropertyChanging(nameof(this.OkButtonText));
                this.OnPropertyChanging(nameof(this.InAddMapMode));
                this.inAddMapMode = value;
                this.OnPropertyChanged(nameof(this.OkButtonText));
                this.OnPropertyChanged(nameof(this.InAddMapMode));
            }
        }

        /// <summary>
        /// Receives the change-detected call after every add, edit and delete. These paths call it
        /// without a null check, so it has to be set before any of them run.
        /// </summary>
        public IOptionsEditorViewModel SourceEditor
        {
            get => this.sourceEditor;
            set
            {
                if (Object.Equals(this.sourceEditor, value))
                {
                    return;
                }

                this.OnPropertyChanging(nameof(this.SourceEditor));
                this.sourceEditor = value;
                this.OnPropertyChanged(nameof(this.SourceEditor));
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Passes the view to the base class and does no other setup; the lists stay unset until
        /// ViewElementDefinition is assigned.
        /// </summary>
        public WebConfigParameterEditorViewModel(IWebConfigParameterEditorView view)
            : base(view)
        {
        }

        #endregion

        #region View model command functions

        /// <summary>
        /// A parameter draft needs a non-empty name. A map draft needs both an extension and a MIME
        /// type, because &amp;&amp; binds tighter than ||. For example, with InAddMapMode true,
        /// extension "json" and an empty MIME type, this returns false. With no draft open it
        /// returns true.
        /// </summary>
        protected override bool CanExecuteOkCommand()
        {
            if (this.InAddParameterMode)
                return !String.IsNullOrEmpty(this.NewParameterName);

            return !this.InAddMapMode || !String.IsNullOrEmpty(this.NewFileExtension) && !String.IsNullOrEmpty(this.NewMimeType);
        }

        /// <summary>
        /// Keeps the base commands and adds the six list commands, each bound to one of the private
        /// handlers below.
        /// </summary>
        protected override void ConfigureCommands()
        {
            base.ConfigureCommands();

            this.AddParameterCommand = new DelegateCommand(this.OnAddParameterCommand);
            this.EditParameterCommand = new DelegateCommand<EnvironmentWebConfigParameter>(this.OnEditParameterCommand);
            this.DeleteParameterCommand = new DelegateCommand<EnvironmentWebConfigParameter>(this.OnDeleteParameterCommand);
            this.AddMapCommand = new DelegateCommand(this.OnAddMapCommand);
            this.EditMapCommand = new DelegateCommand<EnvironmentWebConfigMimeMap>(this.OnEditMapCommand);
            this.DeleteMapCommand = new DelegateCommand<EnvironmentWebConfigMimeMap>(this.OnDeleteMapCommand);
        }

        /// <summary>
        /// ToList hands the definition new List instances, so later changes to the observable
        /// collections do not reach it until the next commit.
        /// </summary>
        protected override void PerformCommitChanges()
        {
            this.ViewElementDefinition.WebConfigParameters = this.Parameters.ToList();
            this.ViewElementDefinition.WebConfigMimeMaps = this.MimeMaps.ToList();
        }

        /// <summary>
        /// The parameter branch is checked first. The add commands refuse to start one kind of
        /// draft while the other is open, so only one branch normally applies.
        /// </summary>
        protected override void ExecuteOkCommand()
        {
            // An edit also sets InAddParameterMode, so this test covers both. The inner check then
            // decides whether the old instance has to be removed first.
            if (this.InAddParameterMode || this.editingParameter)
            {
                if (this.editingParameter)
                {
                    // An edit replaces the item instead of changing it: the old instance is
                    // removed and a new one is appended, so an edited parameter moves to the end
                    // of the list.
                    this.Parameters.Remove(this.editedParameter);
                    this.editedParameter = null;

                    // The new parameter takes the definition's DisplayName and Id, and null is
                    // passed as its second argument.
                    var parameter = new EnvironmentWebConfigParameter(this.NewParameterName, null, this.ViewElementDefinition.DisplayName, this.ViewElementDefinition.Id, this.NewIsParameterValueRequired);

                    this.Parameters.Add(parameter);
                }
                else
                {
                    var parameter = new EnvironmentWebConfigParameter(this.NewParameterName, null, this.ViewElementDefinition.DisplayName, this.ViewElementDefinition.Id, this.NewIsParameterValueRequired);

                    this.Parameters.Add(parameter);
                }

                this.SourceEditor.RaiseChangeDetectedEventForWebConfigEditor();

                this.NewParameterName = null;
                this.NewIsParameterValueRequired = false;
                // editingParameter is cleared before InAddParameterMode. The caption notification
                // raised by that setter then reads "OK" and not "Update".
                this.editingParameter = false;
                this.InAddParameterMode = false;
                // Returns early so that confirming a draft never reaches base.ExecuteOkCommand;
                // the dialog's own OK runs only when no draft is open.
                return;
            }

            if (this.InAddMapMode || this.editingMap)
            {
                if (this.editingMap)
                {
                    // As with parameters, the edited map is removed and a rebuilt one is appended,
                    // so it moves to the end of MimeMaps.
                    this.MimeMaps.Remove(this.editedMap);
                    this.editedMap = null;

                    var map = new EnvironmentWebConfigMimeMap(this.NewFileExtension, this.NewMimeType, this.ViewElementDefinition.DisplayName, this.ViewElementDefinition.Id);

                    this.MimeMaps.Add(map);
                }
                else
                {
                    var map = new EnvironmentWebConfigMimeMap(this.NewFileExtension, this.NewMimeType, this.ViewElementDefinition.DisplayName, this.ViewElementDefinition.Id);

                    this.MimeMaps.Add(map);
                }

                this.SourceEditor.RaiseChangeDetectedEventForWebConfigEditor();

                this.NewFileExtension = null;
                this.NewMimeType = null;
                // Cleared before InAddMapMode, so the caption notification shows "OK" again.
                this.editingMap = false;
                this.InAddMapMode = false;
                return;
            }

            base.ExecuteOkCommand();
        }

        /// <summary>
        /// With any draft open, Cancel only throws the draft away: it clears every staged value,
        /// both editing flags and both edited-item references, and leaves the collections
        /// unchanged. Only a second Cancel with no draft open reaches base.ExecuteCancelCommand.
        /// </summary>
        protected override void ExecuteCancelCommand()
        {
            if (this.InAddParameterMode || this.InAddMapMode || this.editingParameter || this.editingMap)
            {
                this.NewParameterName = null;
                this.NewIsParameterValueRequired = false;
                this.NewFileExtension = null;
                this.NewMimeType = null;

                this.editingParameter = false;
                this.editingMap = false;
                this.InAddParameterMode = false;
                this.InAddMapMode = false;

                this.editedParameter = null;
                this.editedMap = null;
                return;
            }

            base.ExecuteCancelCommand();
        }

        #endregion

        #region Private member functions

        /// <summary>
        /// Called from the ViewElementDefinition setter. A list with items opens its expander. An
        /// empty list is replaced with a fresh empty collection, so add, edit and commit always
        /// have a collection to work on. The open flags are only ever set to true here.
        /// </summary>
        private void Initialize()
        {
            this.Parameters = this.ViewElementDefinition.WebConfigParameters?.ToObservable();
            this.MimeMaps = this.ViewElementDefinition.WebConfigMimeMaps?.ToObservable();

            if (this.Parameters.IsNotEmpty())
            {
                this.IsParameterListOpen = true;
            }
            else
            {
                this.Parameters = new ObservableCollection<EnvironmentWebConfigParameter>();
            }

            if (this.MimeMaps.IsNotEmpty())
            {
                this.IsMapListOpen = true;
            }
            else
            {
                this.MimeMaps = new ObservableCollection<EnvironmentWebConfigMimeMap>();
            }
        }

        /// <summary>
        /// Refused while a map draft or map edit is open, so the two kinds of draft cannot be open
        /// at the same time.
        /// </summary>
        private void OnAddParameterCommand()
        {
            if (this.InAddMapMode || this.editingMap)
            {
                return;
            }

            this.InAddParameterMode = true;
        }

        /// <summary>
        /// editingParameter is set before InAddParameterMode. The caption notification raised by
        /// that setter then already reads "Update". The staged values are copied from the item, and
        /// the item itself stays in the list until OK.
        /// </summary>
        private void OnEditParameterCommand(EnvironmentWebConfigParameter parameter)
        {
            this.editingParameter = true;
            this.editedParameter = parameter;
            this.InAddParameterMode = true;
            this.NewParameterName = parameter.ParameterName;
            this.NewIsParameterValueRequired = parameter.IsValueRequired;
        }

        /// <summary>
        /// Removes the item at once, with no draft and no OK needed; Cancel does not bring it back.
        /// Removing an item that is not in the collection leaves it unchanged, but the change is
        /// still reported.
        /// </summary>
        private void OnDeleteParameterCommand(EnvironmentWebConfigParameter parameter)
        {
            this.Parameters.Remove(parameter);
            this.SourceEditor.RaiseChangeDetectedEventForWebConfigEditor();
        }

        /// <summary>
        /// Refused while a parameter draft or parameter edit is open; this mirrors
        /// OnAddParameterCommand.
        /// </summary>
        private void OnAddMapCommand()
        {
            if (this.InAddParameterMode || this.editingParameter)
            {
                return;
            }

            this.InAddMapMode = true;
        }

        /// <summary>
        /// Flags are set before InAddMapMode so the caption notification already reads "Update".
        /// The extension and MIME type are copied into the staged fields for the dialog to show.
        /// </summary>
        private void OnEditMapCommand(EnvironmentWebConfigMimeMap map)
        {
            this.editingMap = true;
            this.editedMap = map;
            this.InAddMapMode = true;
            this.NewFileExtension = map.FileExtension;
            this.NewMimeType = map.MimeType;
        }

        /// <summary>
        /// Deletes at once and reports the change, like OnDeleteParameterCommand.
        /// </summary>
        private void OnDeleteMapCommand(EnvironmentWebConfigMimeMap map)
        {
            this.MimeMaps.Remove(map);
            this.SourceEditor.RaiseChangeDetectedEventForWebConfigEditor();
        }

        #endregion
    }
}
