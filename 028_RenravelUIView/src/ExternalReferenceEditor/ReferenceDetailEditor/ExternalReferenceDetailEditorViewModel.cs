/*
 * Edits one external reference definition's single reference resource and its list of dependency
 * resources. Add and edit handlers take a file from an open-file dialog and check it against
 * resources already in the project or library. They may ask the user through confirmation dialogs
 * before creating, reusing or refreshing a resource. Model changes are queued on the dispatcher,
 * and the affected commands are then re-queried. Dependency changes also go through
 * SynchronizeData, which rebuilds the bound Dependencies collection from the model. Removals go
 * through DeleteResource, which can also offer to delete the resource file itself.
 */
namespace Renravel.UI.View.ExternalReferenceEditor.ReferenceDetailEditor
{
   using System;
   using System.Collections.Generic;
   using System.Collections.ObjectModel;
   using System.IO;
   using System.Linq;
   using Renravel.Common.Extension;
   using Renravel.Common.Utility;
   using Renravel.Dal.Interface;
   using Renravel.Infrastructure.Composition;
   using Renravel.Infrastructure.Navigation;
   using Renravel.Infrastructure.UserInterface;
   using MiriRa.Common;
   using MiriRa.ExternalService;
   using MiriRa.Project;
   using Renravel.UI.Common.UserControls;
   using Microsoft.Win32;
   using Prism.Commands;

   /// <summary>
   /// View model for the reference detail editor; ModelDefinition is the edited definition, and
   /// SourceEditor's lock state gates every command below.
   /// </summary>
   public class ExternalReferenceDetailEditorViewModel :
      ModelEditorComponentViewModel<IExternalReferenceDefinition>,
      IExternalReferenceDetailEditorViewModel
   {
      #region Instantiation

      public ExternalReferenceDetailEditorViewModel(IExternalReferenceDetailEditorView view)
         : base(view)
      {
      }

      protected override void ConfigureCommands()
      {
         base.ConfigureCommands();

         // Reference commands depend on whether Reference is set, so they are re-queried after
         // every reference change; the two generic dependency commands receive the clicked list
         // item as their parameter.
         AddReferenceCommand = new DelegateCommand(OnAddReference, CanAddReference);
         AddDependencyCommand = new DelegateCommand(OnAddDependency, CanAddDependency);
         EditReferenceCommand = new DelegateCommand(OnEditReference, CanEditReference);
         EditDependencyCommand = new DelegateCommand<ExternalReferenceDependency>(OnEditDependency, CanEditDependency);
         DeleteReferenceCommand = new DelegateCommand(OnDeleteReference, CanDeleteReference);
         DeleteDependencyCommand = new DelegateCommand<ExternalReferenceDependency>(OnDeleteDependency, CanDeleteDependency);
      }

      protected override void SynchronizeData()
      {
         // The flag is held true for the whole rebuild below and reset at the end, so readers of
         // IsInitializing can tell these collection changes apart from edits.
         IsInitializing = true;

         // This runs on every SynchronizeData call, including the ones made after each dependency
         // add or delete, so the model's current dependency list is always the one registered.
         ChangeMonitor.MonitorProperties(this, model => model.Reference);
         ChangeMonitor.MonitorCollection(ModelDefinition.Dependencies);

         // An existing collection is cleared and refilled rather than replaced, so views bound to
         // it keep the same instance; only the first call creates it through the setter.
         if (Dependencies != null)
         {
            Dependencies.Clear();
         }
         else
         {
            Dependencies = new ObservableCollection<ExternalReferenceDependency>();
         }

         // ObservableCollection has no AddRange of its own, so this is an extension method; the
         // items are copied from the model, so later model edits appear only after another
         // SynchronizeData call.
         Dependencies.AddRange(ModelDefinition.Dependencies);
         // Needed because reusing the instance bypasses the Dependencies setter and its
         // notifications.
         OnPropertyChanged(nameof(Dependencies));

         IsInitializing = false;
      }

      #endregion

      #region Properties

      #region Collection Properties

      /// <summary>
      /// Display copy of ModelDefinition.Dependencies; the setter also announces
      /// AreDependenciesAvailable because that value is computed from this list.
      /// </summary>
      public ObservableCollection<ExternalReferenceDependency> Dependencies
      {
         get => dependencies;

         set
         {
            OnPropertyChanging(nameof(AreDependenciesAvailable));
            OnPropertyChanging(nameof(Dependencies));

            if (Equals(Dependencies, value))
            {
               return;
            }

            dependencies = value;

            OnPropertyChanged(nameof(AreDependenciesAvailable));
            OnPropertyChanged(nameof(Dependencies));
         }
      }

      #endregion

      #region General Properties

      /// <summary>
      /// True when a reference is set or at least one dependency is listed; for example, no
      /// reference and an empty list gives false. When Reference is null, the short-circuit reaches
      /// Dependencies, so SynchronizeData must have created the collection first.
      /// </summary>
      public bool AreDependenciesAvailable => IsReferenceProvided || Dependencies.Any();

      public bool IsReferenceProvided => Reference != null;

      public string ReferenceName => Reference?.Name;

      /// <summary>
      /// Stored on the model, not in a field. Setting it announces ReferenceName,
      /// IsReferenceProvided and AreDependenciesAvailable because all three are derived from it.
      /// Assigning an equal value stops after the Changing notifications.
      /// </summary>
      public IExternalReferenceResource Reference
      {
         get => ModelDefinition.Reference;

         set
         {
            OnPropertyChanging(nameof(ReferenceName));
            OnPropertyChanging(nameof(IsReferenceProvided));
            OnPropertyChanging(nameof(AreDependenciesAvailable));
            OnPropertyChanging(nameof(Reference));

            if (Equals(Reference, value))
            {
               return;
            }

            ModelDefinition.Reference = value;

            OnPropertyChanged(nameof(ReferenceName));
            OnPropertyChanged(nameof(IsReferenceProvided));
            OnPropertyChanged(nameof(AreDependenciesAvailable));
            OnPropertyChanged(nameof(Reference));
         }
      }

      #endregion

      #endregion

      #region Commands

      #region Properties

      /// <summary>
      /// Each command property skips assignment of an equal instance and otherwise brackets the
      /// store with Changing and Changed notifications.
      /// </summary>
      public DelegateCommand AddReferenceCommand
      {
         get => addReferenceCommand;

         set
         {
            if (Equals(addReferenceCommand, value))
            {
               return;
            }

            OnPropertyChanging(nameof(AddReferenceCommand));

            addReferenceCommand = value;

            OnPropertyChanged(nameof(AddReferenceCommand));
         }
      }

      public DelegateCommand DeleteReferenceCommand
      {
         get => deleteReferenceCommand;

         set
         {
            if (Equals(deleteReferenceCommand, value))
            {
               return;
            }

            OnPropertyChanging(nameof(DeleteReferenceCommand));

            deleteReferenceCommand = value;

            OnPropertyChanged(nameof(DeleteReferenceCommand));
         }
      }

      public DelegateCommand EditReferenceCommand
      {
         get => editReferenceCommand;

         set
         {
            if (Equals(editReferenceCommand, value))
            {
               return;
            }

            OnPropertyChanging(nameof(EditReferenceCommand));

            editReferenceCommand = value;

            OnPropertyChanged(nameof(EditReferenceCommand));
         }
      }

      public DelegateCommand<ExternalReferenceDependency> DeleteDependencyCommand
      {
         get => deleteDependencyCommand;

         set
         {
            OnPropertyChanging(nameof(DeleteDependencyCommand));

            if (Equals(DeleteDependencyCommand, value))
            {
               return;
            }

            deleteDependencyCommand = value;

            OnPropertyChanged(nameof(DeleteDependencyCommand));
         }
      }

      public DelegateCommand<ExternalReferenceDependency> EditDependencyCommand
      {
         get => editDependencyCommand;

         set
         {
            OnPropertyChanging(nameof(EditDependencyCommand));

            if (Equals(EditDependencyCommand, value))
            {
               return;
            }

            editDependencyCommand = value;

            OnPropertyChanged(nameof(EditDependencyCommand));
         }
      }

      public DelegateCommand AddDependencyCommand
      {
         get => addDependencyCommand;

         set
         {
            if (Equals(addDependencyCommand, value))
            {
               return;
            }

            OnPropertyChanging(nameof(AddDependencyCommand));

            addDependencyCommand = value;

            OnPropertyChanged(nameof(AddDependencyCommand));
         }
      }

      #endregion

      #region Can

      /// <summary>
      /// Every Can method first requires the source editor to be unlocked; the dependency commands
      /// need nothing more and never look at their parameter.
      /// </summary>
      private bool CanAddDependency()
      {
         return !SourceEditor.IsLocked;
      }

      /// <summary>
      /// Add is offered only while no reference exists, and Edit and Delete only while one does, so
      /// the three reference commands switch together whenever Reference changes.
      /// </summary>
      private bool CanAddReference()
      {
         return !SourceEditor.IsLocked && Reference == null;
      }

      private bool CanDeleteDependency(ExternalReferenceDependency selectedDependency)
      {
         return !SourceEditor.IsLocked;
      }

      private bool CanDeleteReference()
      {
         return !SourceEditor.IsLocked && Reference != null;
      }

      private bool CanEditDependency(ExternalReferenceDependency selectedDependency)
      {
         return !SourceEditor.IsLocked;
      }

      private bool CanEditReference()
      {
         return !SourceEditor.IsLocked && Reference != null;
      }
      #endregion

      #region Execute

      /// <summary>
      /// On a name clash, Confirm refreshes the existing same-named resource from the picked file
      /// and adds it as a dependency. Discard adds that existing resource unchanged. Any other
      /// answer adds nothing. Without a clash, a new resource is built from the file.
      /// </summary>
      private void OnAddDependency()
      {
         var filePath = FileBrowserDialog();

         // FileBrowserDialog gives null for a cancelled dialog or a missing file, and this check
         // skips the whole method in that case.
         if (filePath.IsNotEmpty())
         {
            if (IsConflictingReference(filePath))
            {
               ConfirmationDialogService.Current.Show(
                  ConfirmationType.ConfirmDiscardCancel,
                  "A resource/dependency with the same name already exists.",
                  "Do you want to update the existing resource/dependency with the new one?",
                  confirmationResult =>
                  {
                     switch (confirmationResult.ConfirmationResultType)
                     {
                        case ConfirmationResultType.Confirm:
                           AddDependency(filePath, true);
                           break;

                        case ConfirmationResultType.Discard:
                           AddDependency(filePath, false);
                           break;
                     }
                  });
            }
            else
            {
               AddDependency(filePath);
            }
         }
      }

      /// <summary>
      /// On a name clash, the file name is first looked up as another definition's resource. If one
      /// is found, the user is only told which definition uses it; that dialog has no callback, so
      /// the answer changes nothing. Otherwise Confirm refreshes the existing resource and makes it
      /// the reference, and Discard makes it the reference unchanged.
      /// </summary>
      private void OnAddReference()
      {
         var filePath = FileBrowserDialog();

         if (filePath.IsNotEmpty())
         {
            if (IsConflictingReference(filePath))
            {
               var fileName = Path.GetFileName(filePath);

               if (ExternalReferenceDefinitionService.Current.TryFindResourceExternalReferenceDefinition(
                   fileName,
                   OperatingContext,
                   out var externalReferenceDefinition))
               {
                  var message = $"The resource is currently being used by {externalReferenceDefinition.Name}.";

                  ConfirmationDialogService.Current.Show(
                      ConfirmationType.ConfirmCancel,
                      "A resource with the same name already exists.",
                      message);

                  return;
               }

               ConfirmationDialogService.Current.Show(
                    ConfirmationType.ConfirmDiscardCancel,
                    "A dependency with the same name already exists.",
                    "Do you want to update the existing dependency with the new one?",
                    confirmationResult =>
                    {
                       switch (confirmationResult.ConfirmationResultType)
                       {
                          case ConfirmationResultType.Confirm:
                             UpdateExternalReference(filePath, true);
                             break;

                          case ConfirmationResultType.Discard:
                             UpdateExternalReference(filePath, false);
                             break;
                       }
                    });
            }
            else
            {
               // No clash: a new resource object is built from the file and set as the reference.
               CreateExternalReference(filePath);
            }
         }
      }

      /// <summary>
      /// When IsReferenceResourceInUse reports the dependency's resource as in use, the entry is
      /// removed at once, without a prompt, and the resource is kept. Otherwise the user is asked
      /// first, and DeleteResource may also offer to delete the resource before the entry goes.
      /// </summary>
      private void OnDeleteDependency(ExternalReferenceDependency selectedDependency)
      {
         // The completion callback runs on the dispatcher: it removes the entry from the model,
         // rebuilds the bound list and re-queries the delete command.
         void OnDependencyDeletionCompleted()
         {
            Dispatcher.QueueAction(
               () =>
               {
                  ModelDefinition.Dependencies.Remove(selectedDependency);
                  SynchronizeData();
                  DeleteDependencyCommand.RaiseCanExecuteChanged();
               });
         }

         if (ExternalReferenceDefinitionService.Current.IsReferenceResourceInUse(
            selectedDependency.Reference.Name,
            ModelDefinition,
            OperatingContext))
         {
            OnDependencyDeletionCompleted();
         }
         else
         {
            ConfirmationDialogService.Current.Show(
               ConfirmationType.YesNo,
               $"Are you sure you want to remove the dependency?",
               $"External Reference usages may need to be updated",
               confirmationResult =>
               {
                  if (confirmationResult.ConfirmationResultType == ConfirmationResultType.Confirm)
                  {
                     // The entry is removed only through the callback. DeleteResource runs it
                     // directly when it skips its own prompt, or when that prompt is answered with
                     // None or Confirm. Any other answer leaves the dependency listed.
                     DeleteResource(selectedDependency.Reference, OnDependencyDeletionCompleted);
                  }
               });
         }
      }

      /// <summary>
      /// Always asks first. On Confirm, DeleteResource decides whether to also offer deleting the
      /// resource, and the completion clears Reference, which re-enables Add and disables Edit and
      /// Delete.
      /// </summary>
      private void OnDeleteReference()
      {
         void OnReferenceDeletionCompleted()
         {
            Dispatcher.QueueAction(
               () =>
               {
                  Reference = null;

                  AddReferenceCommand.RaiseCanExecuteChanged();
                  DeleteReferenceCommand.RaiseCanExecuteChanged();
                  EditReferenceCommand.RaiseCanExecuteChanged();
               });
         }

         ConfirmationDialogService.Current.Show(
            ConfirmationType.YesNo,
            $"Are you sure you want to delete the reference?",
            $"External Reference usages may need to be updated",
            confirmationResult =>
            {
               if (confirmationResult.ConfirmationResultType == ConfirmationResultType.Confirm)
               {
                  DeleteResource(Reference, OnReferenceDeletionCompleted);
               }
            });
      }

      /// <summary>
      /// A file whose name matches the dependency's resource refreshes that resource in place. A
      /// different name asks whether to replace it, and Confirm swaps in the new file through the
      /// three-argument UpdateExternalReference. Names compare exactly, so a resource named Lib.dll
      /// and a picked lib.dll count as a mismatch.
      /// </summary>
      private void OnEditDependency(ExternalReferenceDependency selectedDependency)
      {
         var filePath = FileBrowserDialog();

         if (filePath.IsNotEmpty())
         {
            if (IsMatchingResource(filePath, selectedDependency.Reference, out var fileName))
            {
               UpdateExternalReference(filePath, selectedDependency);
            }
            else
            {
               ConfirmationDialogService.Current.Show(
                  ConfirmationType.ConfirmationRetry,
                  $"{fileName} does not match the current dependency, {selectedDependency.Reference.Name}.",
                  $"Do you want to replace {selectedDependency.Reference.Name} with {fileName}?",
                  confirmationResult =>
                  {
                     if (confirmationResult.ConfirmationResultType == ConfirmationResultType.Confirm)
                     {
                        UpdateExternalReference(filePath, fileName, selectedDependency);
                     }
                  });
            }
         }
      }

      /// <summary>
      /// Same flow as editing a dependency: a matching name refreshes the current reference in
      /// place, and a confirmed mismatch replaces it through UpdateExternalReference(filePath,
      /// fileName).
      /// </summary>
      private void OnEditReference()
      {
         var filePath = FileBrowserDialog();

         if (filePath.IsNotEmpty())
         {
            if (IsMatchingResource(filePath, Reference, out var fileName))
            {
               UpdateExternalReference(filePath, Reference);
            }
            else
            {
               ConfirmationDialogService.Current.Show(
                  ConfirmationType.ConfirmationRetry,
                  $"{fileName} does not match the current reference, {ReferenceName}.",
                  $"Do you want to replace {ReferenceName} with {fileName}?",
                  confirmationResult =>
                  {
                     if (confirmationResult.ConfirmationResultType == ConfirmationResultType.Confirm)
                     {
                        UpdateExternalReference(filePath, fileName);
                     }
                  });
            }
         }
      }

      #endregion

      #region Private

      /// <summary>
      /// Builds the detail lines for the delete-resource prompt. The first line is always present,
      /// one is added when the resource is checked out to the current user, and one more when the
      /// project location type is Memory. A checked-out resource in a Memory project gives three
      /// lines.
      /// </summary>
      private static List<string> GetDeleteResourceConfirmationMessage(VersionControlStatusInfo versionControlStatus)
      {
         var message = new List<string>
         {
            "Answering Yes will also delete the resource."
         };

         if (versionControlStatus.VersionControlStatus.HasFlag(VersionControlStatus.CheckedOutToCurrentUser))
         {
            message.Add("Pending changes on the resource will be undone");
         }

         if (ProjectDefinition.Current.LocationDco.LocationType == Renravel.Common.Configuration.LocationType.Memory)
         {
            message.Add("Removing the resource cannot be undone");
         }

         return message;
      }

      /// <summary>
      /// Builds a new resource named after the file name only, so C:\libs\a.dll is named a.dll,
      /// while the full path is passed alongside. It belongs to the edited definition's library and
      /// to the definition itself.
      /// </summary>
      private IExternalReferenceResource CreateExternalReferenceResource(string filePath)
      {
         var libraryDefinition = ModelDefinition.LibraryDefinition;

         return new ExternalReferenceResource(
            Path.GetFileName(filePath),
            filePath,
            libraryDefinition.LibraryDco,
            ModelDefinition);
      }

      /// <summary>
      /// Finds the existing resource with the file's name in this library; the result may be null,
      /// and callers test for it. A match marked for deletion is restored first, so it can be
      /// reused.
      /// </summary>
      private IExternalReferenceResource GetVersionControlledExternalReferenceResource(string filePath)
      {
         var fileName = Path.GetFileName(filePath);

         var externalReferenceResource = ExternalReferenceResourceService.Current.FindByName(
            fileName,
            ModelDefinition.LibraryDefinition,
            ModelDefinition);

         AddBackResource(externalReferenceResource);

         return externalReferenceResource;
      }

      /// <summary>
      /// Only a pending delete is reverted, through a project-wide undo limited to this one
      /// component; any other status, or a null status, leaves the component untouched.
      /// </summary>
      private void AddBackResource(IEditableComponent editableComponent)
      {
         var versionControlStatus = GetVersionControlStatus(editableComponent);

         if (versionControlStatus?.IsDelete == true)
         {
            var resources = new List<IEditableComponent> { editableComponent };

            ProjectDefinitionService.Current.Undo(ProjectDefinition.Current, resources);
         }
      }

      /// <summary>
      /// Removes the resource from the library; reached only when the user answers Confirm to
      /// DeleteResource's prompt.
      /// </summary>
      private void DeleteNewReference(IExternalReferenceResource reference)
      {
         LibraryDefinitionService.Current.Delete(reference, ProjectDefinition.Current, OperatingContext);
      }

      /// <summary>
      /// Builds the answer handler for DeleteResource's prompt. None runs only the completion.
      /// Confirm deletes the resource from the library and then runs the completion. Any other
      /// answer does nothing, so the caller's list entry or reference stays. Both handled cases run
      /// under a wait cursor.
      /// </summary>
      private Action<ConfirmationResult> OnAfterDeleteResource(IExternalReferenceResource reference, Action onCompleted)
      {
         return confirmationResult =>
                   {
                      switch (confirmationResult.ConfirmationResultType)
                      {
                         case ConfirmationResultType.None:
                            {
                               using (WaitCursor.StartWait())
                               {
                                  onCompleted?.Invoke();
                               }

                               break;
                            }

                         case ConfirmationResultType.Confirm:
                            {
                               using (WaitCursor.StartWait())
                               {
                                  DeleteNewReference(reference);
                                  onCompleted?.Invoke();
                               }

                               break;
                            }
                      }
                   };
      }

      /// <summary>
      /// ShowDialog returns a nullable bool, so only an explicit true counts as accepted; the
      /// chosen path is returned only if FileSystemAccessService also finds the file, otherwise
      /// null.
      /// </summary>
      private string FileBrowserDialog()
      {
         var dialog = new OpenFileDialog();

         if (dialog.ShowDialog() == true)
         {
            var filePath = dialog.FileName;

            if (FileSystemAccessService.Current.FileExists(filePath))
            {
               return filePath;
            }
         }

         return null;
      }

      /// <summary>
      /// Asks the resource service whether the file duplicates a resource in the current project
      /// and this library; both add handlers branch on this answer.
      /// </summary>
      private bool IsConflictingReference(string filePath)
      {
         return ExternalReferenceResourceService.Current.IsDuplicateReferenceResource(
             filePath,
             ProjectDefinition.Current,
             ModelDefinition.LibraryDefinition);
      }

      /// <summary>
      /// The resource is built synchronously under the wait cursor, while the assignment and the
      /// command refresh are only queued to the dispatcher, so they may run after the cursor ends.
      /// </summary>
      private void CreateExternalReference(string filePath)
      {
         using (WaitCursor.StartWait())
         {
            var newReference = CreateExternalReferenceResource(filePath);

            Dispatcher.QueueAction(
                () =>
                {
                   Reference = newReference;

                   AddReferenceCommand.RaiseCanExecuteChanged();
                   DeleteReferenceCommand.RaiseCanExecuteChanged();
                   EditReferenceCommand.RaiseCanExecuteChanged();
                });
         }
      }

      /// <summary>
      /// Refreshes an existing resource in place, and only when version control reports it
      /// available. If it is not available, nothing changes and no message is shown.
      /// </summary>
      private void UpdateExternalReference(string filePath, IExternalReferenceResource newReference)
      {
         using (WaitCursor.StartWait())
         {
            var versionControlStatus = GetVersionControlStatus(newReference);

            if (versionControlStatus.VersionControlStatus.IsAvailable())
            {
               ProjectLocationService.Current.CheckOut(
                  ProjectDefinition.Current,
                  newReference);

               // The original resource is the one checked out; the clone, refreshed from the file,
               // is what becomes the reference.
               var newExternalReferenceResource = (IExternalReferenceResource)newReference.Clone();
               newExternalReferenceResource.UpdateReferenceResource(filePath);

               Dispatcher.QueueAction(
                   () =>
                   {
                      // Clearing first makes the next assignment pass the equality check and raise
                      // its notifications, even if the clone compares equal to the current
                      // reference.
                      Reference = null;
                      Reference = newExternalReferenceResource;

                      AddReferenceCommand.RaiseCanExecuteChanged();
                      DeleteReferenceCommand.RaiseCanExecuteChanged();
                      EditReferenceCommand.RaiseCanExecuteChanged();
                   });
            }
         }
      }

      /// <summary>
      /// Replaces the current reference with a different file. If the old resource is not in use,
      /// DeleteResource may offer to remove it, with no completion callback. Then an existing
      /// resource with the new name is reused after a prompt: Confirm refreshes it and Discard
      /// adopts it unchanged. If no such resource exists, a new one is created.
      /// </summary>
      private void UpdateExternalReference(string filePath, string fileName)
      {
         using (WaitCursor.StartWait())
         {
            if (!ExternalReferenceDefinitionService.Current.IsReferenceResourceInUse(
               ReferenceName,
               ModelDefinition,
               OperatingContext))
            {
               // The wait cursor is ended before DeleteResource, which may show a prompt.
               WaitCursor.EndWait();
               DeleteResource(Reference);
            }

            var newReference = GetVersionControlledExternalReferenceResource(filePath);

            if (newReference != null)
            {
               ConfirmationDialogService.Current.Show(
                  ConfirmationType.ConfirmDiscardCancel,
              $"{fileName} already exists.",
                  "Do you want to update the existing reference with the new one?",
                  confirmationResult =>
                  {
                     switch (confirmationResult.ConfirmationResultType)
                     {
                        case ConfirmationResultType.Confirm:
                           UpdateExternalReference(filePath, true, newReference);
                           break;

                        case ConfirmationResultType.Discard:
                           UpdateExternalReference(filePath, false, newReference);
                           break;
                     }
                  });
            }
            else
            {
               CreateExternalReference(filePath);
            }
         }
      }

      /// <summary>
      /// Compares the resource name with the picked file name using ordinal, case-sensitive string
      /// equality; fileName is set in both cases so callers can use it in the mismatch message.
      /// </summary>
      private bool IsMatchingResource(
          string filePath,
          IExternalReferenceResource reference,
          out string fileName)
      {
         fileName = Path.GetFileName(filePath);

         return reference.Name == fileName;
      }

      /// <summary>
      /// Used when no same-named resource exists: a freshly built resource is added to the model.
      /// </summary>
      private void AddDependency(string filePath)
      {
         using (WaitCursor.StartWait())
         {
            var dependency = CreateExternalReferenceResource(filePath);

            Dispatcher.QueueAction(
                () =>
                {
                   // Added straight to the model; SynchronizeData then rebuilds the displayed list.
                   ModelDefinition.Dependencies.Add(dependency);
                   SynchronizeData();

                   AddReferenceCommand.RaiseCanExecuteChanged();
                   DeleteReferenceCommand.RaiseCanExecuteChanged();
                });
         }
      }

      /// <summary>
      /// Overload for an existing same-named resource, which is looked up when not passed in. With
      /// shouldDeleteOld it is wrapped in a dependency and refreshed from the file; otherwise it is
      /// added to the model exactly as found.
      /// </summary>
      private void AddDependency(
         string filePath,
         bool shouldDeleteOld,
         IExternalReferenceResource newReference = null)
      {
         using (WaitCursor.StartWait())
         {
            if (newReference == null)
            {
               newReference = GetVersionControlledExternalReferenceResource(filePath);
            }

            if (shouldDeleteOld)
            {
               // The wrapper carries the found resource into the in-place refresh, which checks it
               // out and replaces it with an updated clone.
               var dependency = new ExternalReferenceDependency(ModelDefinition, newReference);
               UpdateExternalReference(filePath, dependency);
            }
            else
            {
               Dispatcher.QueueAction(
                   () =>
                   {
                      ModelDefinition.Dependencies.Add(newReference);

                      DeleteReferenceCommand.RaiseCanExecuteChanged();
                      SynchronizeData();
                   });
            }
         }
      }

      /// <summary>
      /// Reference counterpart of the AddDependency overload: with shouldDeleteOld the found
      /// resource is refreshed from the file and becomes the reference; otherwise it becomes the
      /// reference unchanged.
      /// </summary>
      private void UpdateExternalReference(
         string filePath,
         bool shouldDeleteOld,
         IExternalReferenceResource newReference = null)
      {
         using (WaitCursor.StartWait())
         {
            if (newReference == null)
            {
               newReference = GetVersionControlledExternalReferenceResource(filePath);
            }

            if (shouldDeleteOld)
            {
               UpdateExternalReference(filePath, newReference);
            }
            else
            {
               Dispatcher.QueueAction(
                   () =>
                   {
                      Reference = newReference;

                      AddReferenceCommand.RaiseCanExecuteChanged();
                      DeleteReferenceCommand.RaiseCanExecuteChanged();
                      EditReferenceCommand.RaiseCanExecuteChanged();
                   });
            }
         }
      }

      /// <summary>
      /// Replaces a dependency with a different file. The old entry's removal is queued first, and
      /// DeleteResource may offer to delete the old resource if nothing else uses it. Then a
      /// same-named existing resource is reused after a prompt, or a new one is added.
      /// </summary>
      private void UpdateExternalReference(
         string filePath,
         string fileName,
         ExternalReferenceDependency dependency)
      {
         using (WaitCursor.StartWait())
         {
            void UpdateDependency()
            {
               Dispatcher.QueueAction(
                  () =>
                  {
                     ModelDefinition.Dependencies.Remove(dependency);
                  });
            }

            // Queued before anything else, so the old entry leaves the model even if the user
            // later cancels the prompt about the existing resource, in which case nothing replaces
            // it.
            UpdateDependency();

            if (!ExternalReferenceDefinitionService.Current.IsReferenceResourceInUse(
               dependency.Reference.Name,
               ModelDefinition,
               OperatingContext))
            {
               WaitCursor.EndWait();
               DeleteResource(dependency.Reference);
            }

            var newReference = GetVersionControlledExternalReferenceResource(filePath);

            if (newReference != null)
            {
               ConfirmationDialogService.Current.Show(
                  ConfirmationType.ConfirmDiscardCancel,
                  $"{fileName} already exists.",
                  "Do you want to update the existing dependency with the new one?",
                  confirmationResult =>
                  {
                     switch (confirmationResult.ConfirmationResultType)
                     {
                        case ConfirmationResultType.Confirm:
                           AddDependency(filePath, true, newReference);
                           break;

                        case ConfirmationResultType.Discard:
                           AddDependency(filePath, false, newReference);
                           break;
                     }
                  });
            }
            else
            {
               AddDependency(filePath);
            }
         }
      }

      /// <summary>
      /// Refreshes a dependency's resource in place when version control allows it. The original is
      /// checked out, a clone updated from the file is stored on the dependency, and the entry is
      /// removed from and re-added to the model's list.
      /// </summary>
      private void UpdateExternalReference(
         string filePath,
         ExternalReferenceDependency dependency)
      {
         using (WaitCursor.StartWait())
         {
            var versionControlStatus = GetVersionControlStatus(dependency.Reference);

            if (versionControlStatus.VersionControlStatus.IsAvailable())
            {
               ProjectLocationService.Current.CheckOut(
                  ProjectDefinition.Current,
                  dependency.Reference);

               var newExternalReferenceResource = (IExternalReferenceResource)dependency.Reference.Clone();
               newExternalReferenceResource.UpdateReferenceResource(filePath);

               dependency.Reference = newExternalReferenceResource;

               Dispatcher.QueueAction(
                   () =>
                   {
                      ModelDefinition.Dependencies.Remove(dependency);
                      ModelDefinition.Dependencies.Add(dependency);

                      AddReferenceCommand.RaiseCanExecuteChanged();
                      DeleteReferenceCommand.RaiseCanExecuteChanged();
                   });
            }
         }
      }

      /// <summary>
      /// Offers to delete the resource itself only when no other definition references it and its
      /// version control status permits a destructive change; OnAfterDeleteResource handles the
      /// answer. Otherwise the completion runs at once and the resource is kept. For example, a
      /// resource also used by another definition skips the prompt, and only the caller's entry is
      /// removed.
      /// </summary>
      private void DeleteResource(IExternalReferenceResource externalReferenceResource, Action onCompleted = null)
      {
         // Definitions equal to ModelDefinition are excluded, so the edited definition's own use
         // never counts as a reference.
         bool hasReferences = ExternalReferenceDefinitionService.Current
             .FindExternalReferenceDefinitions(externalReferenceResource, OperatingContext)
             .Any(edr => !Equals(edr, ModelDefinition));

         var versionControlStatus = GetVersionControlStatus(externalReferenceResource);

         if (!hasReferences &&
             versionControlStatus.VersionControlStatus.IsAvailableForDestructiveChange())
         {
            var message = GetDeleteResourceConfirmationMessage(versionControlStatus);

            ConfirmationDialogService.Current.Show(
               ConfirmationType.ConfirmationRetry,
               $"Do you want to remove {externalReferenceResource.Name} as well?",
               message,
               OnAfterDeleteResource(externalReferenceResource, onCompleted));
         }
         else
         {
            using (WaitCursor.StartWait())
            {
               onCompleted?.Invoke();
            }
         }
      }
      #endregion

      #endregion

      #region Fields

      /// <summary>
      /// Backing fields for the command properties and the bound dependency list; the reference
      /// itself lives on ModelDefinition, not here.
      /// </summary>
      private DelegateCommand addDependencyCommand;
      private DelegateCommand addReferenceCommand;
      private DelegateCommand deleteReferenceCommand;
      private DelegateCommand editReferenceCommand;
      private DelegateCommand<ExternalReferenceDependency> deleteDependencyCommand;
      private DelegateCommand<ExternalReferenceDependency> editDependencyCommand;
      private ObservableCollection<ExternalReferenceDependency> dependencies;
      #endregion
   }
}
