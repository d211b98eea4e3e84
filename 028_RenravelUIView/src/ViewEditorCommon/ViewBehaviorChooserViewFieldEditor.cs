/*
 * Builds a RenravelViewBehaviorChooser for one display field and binds its selected view to that
 * field's entries in the view model's display field value collection; when ShowBehaviorChooser is
 * true, it also binds the selected behavior process. The add command sends the process editor to a
 * process chosen in this order: an existing process property named after the field, an id recorded
 * by an earlier attempt, or a new id, which is then recorded. Once the editor model exists, an
 * initialization action names the process and stores it if it is new. The added and updated events
 * push the process back into the chooser. The go-to command opens an existing behavior through the
 * view editor's EditBehaviorCommand.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Renravel.Common.Identifiers;
using Renravel.Infrastructure;
using Renravel.Infrastructure.Navigation;
using Renravel.Infrastructure.Converters;
using MiriRa.BoundedContext;
using MiriRa.Process;
using MiriRa.View;
using MiriRa.Entity;
using Renravel.UI.Common.UserControls;
using Renravel.UI.View.ProcessEditor;
using Prism.Commands;
using Renravel.Common.Attribute;

namespace Renravel.UI.View.ViewEditorCommon
{
    /// <summary>
    /// This class configures the editing of behaviors in the Renravel designer.
    /// </summary>
    [UsedImplicitly]
    public class ViewBehaviorChooserViewFieldEditor : ViewFieldEditorBase
    {
        /// <summary>
        /// Subclasses return false to offer only a view choice; this also leaves the ProcessId
        /// entry unbound in Create.
        /// </summary>
        protected virtual bool ShowBehaviorChooser => true;

        /// <summary>
        /// These flags are ORed into the classification of a process that is not yet stored, so
        /// flags already set are kept.
        /// </summary>
        protected virtual ProcessClassificationType DefaultProcessClassificationType
        {
            get { return ProcessClassificationType.Representational; }
        }

        public override UIElement Create(IViewElementPropertiesEditorViewModel viewModel, Panel container,
            ViewElementDisplayField viewElementDisplayField, IOperatingContext operatingContext)
        {
            // View definitions for the operating context are sorted by display name before they
            // are offered.
            var viewBehaviorChooser = new RenravelViewBehaviorChooser
            {
                HorizontalAlignment = HorizontalAlignment.Stretch,
                ViewDefinitions = ViewDefinitionService.Current.RetrieveDefinitions(operatingContext)
                    .OrderBy(view => view.DisplayName),                
                ShowBehaviorChooser = ShowBehaviorChooser                
            };
            
            // The lambdas read viewModel when the command runs, so ViewDefinition and
            // ViewEditorViewModel are taken at click time, not when the control is built.
            viewBehaviorChooser.AddBehaviorCommand = new DelegateCommand(() =>
            {
                this.CreateBehaviorProcess(viewBehaviorChooser, viewElementDisplayField, viewModel, viewModel.ViewDefinition);
            });

            viewBehaviorChooser.GoToBehaviorCommand = new DelegateCommand<IProcessDefinition>(process =>
            {
                this.NavigateToBehaviorProcess(viewModel, process);
            });

            // The path indexes the collection twice: for a field named Grid it is the collection's
            // property name followed by [Grid][ViewId], so the selected view reads and writes that
            // field's ViewId entry.
            BindingOperations.SetBinding(viewBehaviorChooser, RenravelViewBehaviorChooser.SelectedViewDefinitionProperty,
                new Binding
                {
                    Source = viewModel,
                    Path = new PropertyPath(string.Format("{0}[{1}][{2}]", DisplayFieldDataPropertyName,
                        viewElementDisplayField.FieldName, "ViewId"))
                });
            // Without the behavior chooser, the control never reads or writes the ProcessId entry.
            if (ShowBehaviorChooser)
            {
                BindingOperations.SetBinding(viewBehaviorChooser, RenravelViewBehaviorChooser.SelectedViewBehaviorProperty,
                    new Binding
                    {
                        Source = viewModel,
                        Path = new PropertyPath(string.Format("{0}[{1}][{2}]", DisplayFieldDataPropertyName,
                            viewElementDisplayField.FieldName, "ProcessId"))
                    });
            }
            // The control is added to the container and also returned to the caller.
            container.Children.Add(viewBehaviorChooser);

            return viewBehaviorChooser;
        }

        /// <summary>
        /// This runs as the process editor's additional initialization action. The name is always
        /// reset from the field. Classification, the default diagram and the save happen only when
        /// ProcessDefinitionService finds no process with this id, so reopening a stored process
        /// leaves it unchanged.
        /// </summary>
        protected virtual void PerformViewBehaviorInitialization(ViewElementDisplayField viewElementDisplayField,
            IViewElementPropertiesEditorViewModel propertiesEditorViewModel,
            ViewElementContainerEditorViewModelBase viewEditorViewModel,
            IProcessEditorViewModel model)
        {
            model.ProcessName = GetBehaviorNameFromFieldName(viewElementDisplayField, propertiesEditorViewModel);

            if (ProcessDefinitionService.Current.FindById(model.ProcessDefinition.Id) == null)
            {
                model.ProcessDefinition.Classification |= this.DefaultProcessClassificationType;

                // A default diagram is built only when the process model has no nodes, so nodes
                // already present are kept.
                if (model.ProcessDefinition.RetrieveProcessModel().Nodes.Count <= 0)
                {
                    viewEditorViewModel.BuildDefaultViewBehaviorProcessDiagram(model.ProcessDefinition, viewElementDisplayField,
                        propertiesEditorViewModel);
                }

                SaveProcess(model);
            }
        }

        /// <summary>
        /// The model is marked dirty before SaveCommand is queried. IsDirty is set back to false
        /// afterwards, whether or not the command executed.
        /// </summary>
        protected void SaveProcess(IProcessEditorViewModel processEditorViewModel)
        {
            processEditorViewModel.UpdateVersionControlStatus(true);
            processEditorViewModel.IsDirty = true;
            if (processEditorViewModel.SaveCommand.CanExecute())
            {
                processEditorViewModel.SaveCommand.Execute();
            }
            processEditorViewModel.IsDirty = false;
        }

        /// <summary>
        /// Joins the field name and the value provider's name, then adds On unless the result
        /// already starts with it. For example, field Click with provider Button gives
        /// OnClickButton, while field OnLoad with provider Grid stays OnLoadGrid.
        /// </summary>
        private string GetBehaviorNameFromFieldName(ViewElementDisplayField viewElementDisplayField, IViewElementPropertiesEditorViewModel propertiesEditorViewModel)
        {
            string behaviorName = viewElementDisplayField.FieldName + propertiesEditorViewModel.ViewElementFieldValueProvider.Name;
            if (!behaviorName.StartsWith("On"))
            {
                behaviorName = "On" + behaviorName;
            }
            return behaviorName;
        }

        private void SetAttemptedNewBehaviorId(Identifier attemptedProcessId, ViewElementDisplayField viewElementDisplayField, IViewElementPropertiesEditorViewModel propertiesEditorViewModel)
        {
            // The change monitor is paused around the write, so recording the attempted id is not
            // reported to it.
            propertiesEditorViewModel.ChangeMonitor.Pause();
            propertiesEditorViewModel.DisplayFieldValueCollection[viewElementDisplayField.FieldName]["AttemptedProcessId"] = attemptedProcessId;
            propertiesEditorViewModel.ChangeMonitor.Resume();
        }

        private Identifier GetAttemptedNewBehaviorId(ViewElementDisplayField viewElementDisplayField,
            IViewElementPropertiesEditorViewModel propertiesEditorViewModel)
        {
            // The result is null when the stored value is not an Identifier, and
            // CreateBehaviorProcess treats null as no earlier attempt.
            return propertiesEditorViewModel.DisplayFieldValueCollection[viewElementDisplayField.FieldName]["AttemptedProcessId"] as Identifier;
        }

        private void NavigateToBehaviorProcess(IViewElementPropertiesEditorViewModel propertiesEditorViewModel,
            IProcessDefinition processDefinition)
        {
            // Nothing happens when no process property of the screen refers to the given process.
            var processProperties = ((IViewElementContainerDefinition)propertiesEditorViewModel.ViewEditorViewModel.EditableComponent).ProcessProperties;
            // Process definitions are matched with object.Equals, and only the first matching
            // property is edited.
            var behaviorProcessProperty = processProperties.FirstOrDefault(processProperty => object.Equals(processProperty.ProcessDefinition, processDefinition));
            if (behaviorProcessProperty == null)
            {
                return;
            }
            propertiesEditorViewModel.ViewEditorViewModel.EditBehaviorCommand.Execute(behaviorProcessProperty);
        }

        private void CreateBehaviorProcess(RenravelViewBehaviorChooser viewBehaviorChooser,
            ViewElementDisplayField viewElementDisplayField, IViewElementPropertiesEditorViewModel propertiesEditorViewModel,
            IViewElementContainerDefinition viewDefinition)
        {
            // Nothing happens for a view that has never been saved or is locked.
            if (!propertiesEditorViewModel.ViewEditorViewModel.HasNeverBeenSaved && !propertiesEditorViewModel.ViewEditorViewModel.IsLocked)
            {
                string behaviorName = this.GetBehaviorNameFromFieldName(viewElementDisplayField, propertiesEditorViewModel);

                // The behavior is matched by its derived name, so a process property renamed away
                // from that name is no longer found here.
                var existingBehavior = viewDefinition.ProcessProperties.FirstOrDefault(processDefinition => processDefinition.Name == behaviorName);
                var attemptedBehaviorId = GetAttemptedNewBehaviorId(viewElementDisplayField, propertiesEditorViewModel);

                ProcessEditorNavigationParameters navigationParameters;

                if (existingBehavior != null)
                {
                    navigationParameters = new ProcessEditorNavigationParameters(viewDefinition.Id, existingBehavior.Id);                    
                }
                else if (attemptedBehaviorId != null)
                {
                    navigationParameters = new ProcessEditorNavigationParameters(viewDefinition.Id, attemptedBehaviorId);
                }
                else
                {
                    // A fresh id from the parameters is stored on the field, so a later click that
                    // finds no matching process property reuses it instead of making another.
                    navigationParameters = new ProcessEditorNavigationParameters(viewDefinition.Id);
                    this.SetAttemptedNewBehaviorId(navigationParameters.ProcessId, viewElementDisplayField, propertiesEditorViewModel);
                }

                NavigationService.Current.NavigateTo<ProcessEditorNavigationParameters, IProcessEditorViewModel>(
                    RegionNames.PrimaryWorkSpace,
                    navigationParameters,
                    model =>
                    {
                        // This callback configures the process editor's model after navigation and
                        // captures the view editor so both event handlers can save it.
                        var viewEditorViewModel = propertiesEditorViewModel.ViewEditorViewModel;

                        // The closure captures model, so initialization works on the same editor
                        // instance that raises the events below.
                        model.AdditionalInitializationAction = () => { this.PerformViewBehaviorInitialization(viewElementDisplayField, propertiesEditorViewModel, viewEditorViewModel, model); };
                        // The dirty flag is read before the chooser changes. The view editor is
                        // saved only if it was clean beforehand, so edits the user had not saved
                        // are not saved for them.
                        model.OnProcessAddedEvent += (sender, eventArgs) =>
                        {
                            bool isDirty = viewEditorViewModel.IsDirty;

                            viewBehaviorChooser.SelectedViewBehavior = eventArgs.ProcessDefinition;

                            if (!isDirty)
                            {
                                viewEditorViewModel.Save();
                            }
                        };
                        // An update whose process already equals the chooser's selection is
                        // ignored; otherwise it is handled like an added process.
                        model.OnProcessUpdatedEvent += (sender, eventArgs) =>
                        {
                            if (!object.Equals(eventArgs.ProcessDefinition, viewBehaviorChooser.SelectedViewBehavior))
                            {
                                bool isDirty = viewEditorViewModel.IsDirty;

                                viewBehaviorChooser.SelectedViewBehavior = eventArgs.ProcessDefinition;

                                if (!isDirty)
                                {
                                    viewEditorViewModel.Save();
                                }
                            }
                        };
                    }
                );
            }
        }
    }
}
