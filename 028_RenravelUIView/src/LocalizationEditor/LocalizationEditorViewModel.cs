/*
 * Backs a localization editor screen. It loads the locale definition for a library and locale
 * code, turns its entries and the project's referenced translation keys into editable rows in
 * Entries, and writes those rows back on save. InitializeModel resolves the library, fills
 * SupportedLocales and assigns LocaleCode. That setter calls UnsafeRefresh, which loads the
 * definition and rebuilds the rows through UpdateUIStrings. Row edits and removals raise events on
 * the shared ChangeMonitor, and the reload paths pause it so that repopulating rows is not seen as
 * editing. A translate-all command fills empty rows with machine-translated text from the first
 * supported locale whose code contains "en".
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using JetBrains.Annotations;
using System.Linq;
using Renravel;
using Renravel.Common;
using Renravel.Common.Extension;
using Renravel.Dal.Interface.DataCarrier.Project;
using Renravel.Infrastructure.Composition;
using Renravel.Infrastructure.Navigation;
using Renravel.Infrastructure.UserInterface;
using MiriRa;
using MiriRa.Common;
using MiriRa.Configuration;
using MiriRa.Entity;
using MiriRa.Localization;
using MiriRa.Project;
using MiriRa.View;
using MiriRa.WebService;
using Prism.Commands;
using Prism.Regions;


namespace Renravel.UI.View.LocalizationEditor
{
   /// <summary>
   /// ViewModel class for the <see cref="LocalizationEditorView"/>
   /// </summary>
   public class LocalizationEditorViewModel : EditorViewModelBase, ILocalizationEditorViewModel
   {
      #region Constructors

      /// <summary>
      /// Initializes a new instance of the <see cref="LocalizationEditorViewModel"/> class.
      /// </summary>
      /// <param name="view">The IView instance that will display the ViewModel.</param>
      public LocalizationEditorViewModel([NotNull] ILocalizationEditorView view) : base(view)
      {
         // Entries is created before the handlers are attached, because
         // AttachCollectionChangedHandler subscribes to this exact collection instance. The
         // Entries setter is private and this constructor is the only place that assigns it, so
         // that subscription stays on the one collection for the object's lifetime.
         Entries = new ObservableCollection<LocaleEntryViewItem>();
         // Matching attach and detach callbacks are handed to the base class as a pair.
         // HandleEntries_CollectionChanged is what wires each added row's PropertyChanged to
         // HandleProperyChanged.
         AutoCleanupAction(AttachCollectionChangedHandler, DetachCollectionChangedHandler);
         // m_ChangeMonitor must exist before its handler pair is registered on the next line,
         // because both callbacks dereference it.
         m_ChangeMonitor = new ChangeMonitor(this);
         AutoCleanupAction(AttachChangeMonitorHandler, DetachChangeMonitorHandler);
      }

      #endregion Constructors

      #region Public Properties

      /// <summary>
      /// Gets the delete command that deletes the selected item.
      /// </summary>
      /// <value>The delete command that deletes the selected item.</value>
      [NotNull]
      public DelegateCommand<LocaleEntryViewItem> DeleteEntryCommand
      {
         [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
         get { return deleteEntryCommand; }
         [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
         set
         {
            OnPropertyChanging(nameof(DeleteEntryCommand));
            // Unlike most setters here, PropertyChanging is raised before this equality test, so
            // listeners get a changing notification even when the same command is assigned again.
            if (Equals(DeleteEntryCommand, value))
               return;
            deleteEntryCommand = value;
            OnPropertyChanged(nameof(DeleteEntryCommand));
         }
      }

      /// <summary>
      /// Gets the translate all command to automatically translate all entries.
      /// </summary>
      /// <value>The translate all command to automatically translate all entries.</value>
      [NotNull]
      public DelegateCommand TranslateAllCommand
      {
         [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
         get { return translateAllCommand; }
         [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
         set
         {
            if (Equals(translateAllCommand, value))
               return;
            OnPropertyChanging(nameof(TranslateAllCommand));
            translateAllCommand = value;
            OnPropertyChanged(nameof(TranslateAllCommand));
         }
      }

      /// <summary>
      /// Gets or sets a value indicating whether [is translate all button visible].
      /// </summary>
      /// <value><c>true</c> if [is translate all button visible]; otherwise, <c>false</c>.</value>
      public bool IsTranslateAllButtonVisible
      {
         [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
         get { return isTranslateAllButtonVisible; }
         [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
         set
         {
            if (isTranslateAllButtonVisible == value)
               return;
            OnPropertyChanging(nameof(IsTranslateAllButtonVisible));
            isTranslateAllButtonVisible = value;
            OnPropertyChanged(nameof(IsTranslateAllButtonVisible));
         }
      }

      /// <summary>
      /// Gets the editable component being edited (meant to provide authorization context).
      /// </summary>
      /// <value>The editable component being edited (meant to provide authorization context).</value>
      [NotNull]
      public override IEditableComponent EditableComponent
      {
         // The authorization context is the locale definition itself, so EditableComponent changes
         // whenever LocaleDefinition does. That is why the LocaleDefinition setter raises
         // notifications for both names.
         [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
         get { return LocaleDefinition; }
      }

      /// <summary>
      /// Gets or sets the <see cref="LocaleDefinition"/> being edited.
      /// </summary>
      /// <value>The <see cref="LocaleDefinition"/> being edited.</value>
      [NotNull]
      public ILocaleDefinition LocaleDefinition
      {
         [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
         get { return localeDefinition; }
         [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
         set
         {
            // Both changing notifications are raised before the equality test, but the changed
            // notifications are raised only after an actual assignment.
            OnPropertyChanging(nameof(EditableComponent));
            OnPropertyChanging(nameof(LocaleDefinition));
            if (Equals(localeDefinition, value))
               return;
            // Assignment goes through AssignLocaleDefinition, the same path that LoadLocales and
            // TryRefresh use, so all three store the definition the same way.
            AssignLocaleDefinition(value);
            OnPropertyChanged(nameof(EditableComponent));
            OnPropertyChanged(nameof(LocaleDefinition));
         }
      }

      /// <summary>
      /// Gets or sets the library the locale is being defined for.
      /// </summary>
      /// <value>The library the locale is being defined for.</value>
      [NotNull]
      public ILibraryDefinition LibraryDefinition
      {
         [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
         get { return libraryDefinition; }
         [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
         set
         {
            if (Equals(libraryDefinition, value))
               return;
            OnPropertyChanging(nameof(LibraryDefinition));
            libraryDefinition = value;
            OnPropertyChanged(nameof(LibraryDefinition));
         }
      }

      /// <summary>
      /// Gets or sets the locale code for the active culture. Ex: 'en-US'.
      /// </summary>
      /// <value>The locale code for the active culture. Ex: 'en-US'.</value>
      [NotNull]
      public string LocaleCode
      {
         [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
         get { return localeCode; }
         [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
         set
         {
            //Don't reload values or otherwise re-localize if the values are equal.
            if (string.Equals(localeCode, value, StringComparison.Ordinal))
               return;

            // The previous code is captured before any reassignment. It is the fallback for an
            // empty incoming value and the value restored if the user cancels the dialog below.
            var oldLocaleCode = localeCode;

            if(value == localeCode) return;
            //If the incoming value is empty use the old, if that is empty (unlikely) use the default.
            if (value.IsEmpty())
               value = oldLocaleCode;
            // Fallback chain: an empty incoming code becomes the previous code, and if that is
            // also empty, the project's default locale. Example: previous 'fr-FR' and incoming ''
            // give 'fr-FR', which then follows the non-dirty path and reloads the same code.
            if (value.IsEmpty())
               value = ProjectDefinition.Current.DisplaySettings.DefaultLocale;

            // The button is hidden for any code containing the substring "en": 'en-US' hides it,
            // 'fr-FR' shows it. CanExecute is re-queried because it depends on which source texts
            // match currently empty rows.
            IsTranslateAllButtonVisible = !value.Contains("en");
            OnPropertyChanged(nameof(IsTranslateAllButtonVisible));
            TranslateAllCommand.RaiseCanExecuteChanged();

            // The new code is stored before the dirty check, so it is already applied when the
            // dialog shows. Cancel has to put oldLocaleCode back explicitly.
            OnPropertyChanging(nameof(LocaleCode));
            localeCode = value;
            OnPropertyChanged(nameof(LocaleCode));

            // Confirmation is asked only when there are unsaved edits and the code really changed.
            // Otherwise the rows are reloaded at once for the new code.
            if (IsDirty && oldLocaleCode != localeCode)
            {
               // The dialog answers through a callback. For both choices the follow-up work is
               // queued on the Dispatcher rather than run inside the callback itself.
               ConfirmationDialogService.Current.Show(ConfirmationType.YesCancel, "You have unsaved changes.", "Changes will be lost. Do you want to continue?", c =>
               {
                  switch (c.ConfirmationResultType)
                  {
                     case ConfirmationResultType.Confirm:
                        // Confirm discards the edits: UnsafeRefresh clears IsDirty and rebuilds
                        // Entries from the stored definition for the new code.
                        Dispatcher.QueueAction(() =>
                        {
                           //Keep the new value and reload its entries
                           localeCode = value;
                           UnsafeRefresh();
                           OnPropertyChanged(nameof(LocaleCode));
                        });
                        break;
                     case ConfirmationResultType.Cancel:
                        // Cancel restores the old code without reloading, so the current rows and
                        // their unsaved edits stay as they were. The changed notification moves
                        // bound selectors back to the old code.
                        Dispatcher.QueueAction(() =>
                        {
                           //Set our value back
                           localeCode = oldLocaleCode;
                           OnPropertyChanged(nameof(LocaleCode));
                        });
                        break;
                     default:
                        // Any result other than Confirm or Cancel throws inside the dialog
                        // callback.
                        throw new NotImplementedException("Invalid confirmation type");
                  }

               });
            }
            else
            {
               // Non-dirty path. UnsafeRefresh reads LocaleCode through LoadLocales, so it must
               // run after localeCode has been assigned.
               OnPropertyChanging(nameof(LocaleCode));
               localeCode = value;
               OnPropertyChanged(nameof(LocaleCode));
               UnsafeRefresh();
            }
         }
      }

      /// <summary>
      /// Gets the supported locales.
      /// </summary>
      /// <value>The supported locales.</value>
      [NotNull]
      public ObservableCollection<LocaleDisplayItem> SupportedLocales
      {
         [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
         get { return supportedLocales; }
         [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
         private set
         {
            // InitializeModel is the only caller, and it replaces the whole collection rather than
            // editing it in place.
            OnPropertyChanging(nameof(SupportedLocales));
            if (Equals(SupportedLocales, value)) return;
            supportedLocales = value;
            OnPropertyChanged(nameof(SupportedLocales));
         }
      }

      /// <summary>
      /// Gets the entries.
      /// </summary>
      /// <value>The entries.</value>
      [NotNull]
      public ObservableCollection<LocaleEntryViewItem> Entries
      {
         [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
         get { return entries; }
         [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
         private set
         {
            OnPropertyChanging(nameof(Entries));
            if (Equals(Entries, value))
               return;
            entries = value;
            OnPropertyChanged(nameof(Entries));
         }
      }

      /// <summary>
      /// Gets or sets the selected item.
      /// </summary>
      /// <value>The selected item.</value>
      public LocaleEntryViewItem SelectedItem
      {
         [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
         get { return selectedItem; }
         [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
         set
         {
            if (Equals(selectedItem, value)) return;
            OnPropertyChanging(nameof(SelectedItem));
            selectedItem = value;
            OnPropertyChanged(nameof(SelectedItem));
         }
      }

      #endregion Public Properties

      #region Public Methods

      /// <inheritdoc />
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      public override void InitializeModel(NavigationContext navigationContext)
      {
         // The base initialization runs first. The navigation parameters are then wrapped so the
         // library id can be read from them.
         base.InitializeModel(navigationContext);

         var parameters = new LocalizationEditorNavigationParameters(navigationContext.Parameters);

         // The library is looked up by id only when none is set yet, so a model that already has a
         // library keeps it and ignores parameters.LibraryId.
         if (LibraryDefinition == null)
         {
            LibraryDefinition = LibraryDefinitionService.Current.FindById(parameters.LibraryId);
         }


         var localeDisplayItems = new List<LocaleDisplayItem>();
         // One display item is built per locale supported by this project and library, and
         // SupportedLocales is then replaced in one assignment, so bindings see a single property
         // change.
         var supportedLocales = LocaleDefinitionService.Current.FindSupportedLocales(ProjectDefinition.Current, LibraryDefinition);
         foreach (var supportedLocale in supportedLocales)
         {
            localeDisplayItems.Add(new LocaleDisplayItem(supportedLocale));
         }
         SupportedLocales = localeDisplayItems.ToObservable();

         //Assign default locale
         var defaultLocale = ProjectDefinition.Current.DisplaySettings.DefaultLocale;
         // The project default is applied only if this library supports it. Otherwise LocaleCode
         // keeps its current value, possibly unset, and this method loads no entries.
         if (supportedLocales.Contains(defaultLocale))
         {
            LocaleCode = defaultLocale;
         }
         // The changed notification is raised unconditionally, so bound selectors reflect the
         // current code even when no assignment happened above.
         OnPropertyChanged(nameof(LocaleCode));
      }

      #endregion Public Methods

      #region Protected Methods

      /// <inheritdoc />
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      protected override void ConfigureCommands()
      {
         // The LocaleCode setter and UnsafeRefresh both dereference TranslateAllCommand, so this
         // method must have run before a locale code is assigned.
         base.ConfigureCommands();

         DeleteEntryCommand = new DelegateCommand<LocaleEntryViewItem>(p =>
         {
            // Rows that disallow deletion are ignored without feedback. A removal raises
            // CollectionChanged, which clears the selection, unsubscribes the row and signals a
            // change.
            if (p.IsDeleteAllowed)
            {
               Entries.Remove(p);
            }
         });

         // Both the execute and the availability callbacks collect the source-locale entries.
         // Availability is re-queried after locale changes and reloads.
         TranslateAllCommand = new DelegateCommand(ExecuteTranslateAllCommand, CanTranslateAllCommand);
      }

      /// <summary>
      /// Execute Translate all command
      /// </summary>
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      protected void ExecuteTranslateAllCommand()
      {
         //Populate the Current value column with the translation results
         try
         {
            // The wait cursor is ended on both the failure path and the normal path. A failure is
            // logged with the target code and then rethrown to the caller.
            WaitCursor.StartWait();
            //Get the source locale
            var sourceLocale = LocaleDefinitionService.Current.FindSupportedLocales(ProjectDefinition.Current, LibraryDefinition).FirstOrDefault(localeCode => localeCode.Contains("en"));

            //Get the en locale entries
            var sourceLocaleEntries = GetSourceLocalEntries(sourceLocale);
            // Nothing is sent when the collected list has no text. GetSourceLocalEntries keeps
            // only non-empty source texts whose target row is still empty, so in practice this
            // guards the empty list.
            if (sourceLocaleEntries.Any(localEntry => !string.IsNullOrEmpty(localEntry.Value)))
            {
               // Texts are translated from the source locale into the current LocaleCode. A null
               // result leaves every row untouched.
               var translatedEntries = GoogleTranslateUtility.TranslateEntries(sourceLocaleEntries, sourceLocale, LocaleCode);
               if (translatedEntries != null)
               {
                  //Update Current value text fields with translated value
                  foreach(var entry in Entries)
                  {
                     // Only rows that are still empty are filled, so text a user already typed is
                     // never overwritten. Rows are matched to results by TranslationKey, and the
                     // first match is used.
                     if (string.IsNullOrEmpty(entry.CurrentValue))
                     {
                        var translatedEntry = translatedEntries.FirstOrDefault(translated => translated.TranslationKey == entry.TranslationKey);
                        if (translatedEntry != null)
                        {
                           var translatedValue = translatedEntry.Value?.Trim();
                           // A result that is empty or only whitespace after trimming is skipped,
                           // so the row stays empty rather than being filled with blanks.
                           if (!string.IsNullOrEmpty(translatedValue))
                           {
                              // The flag travels to the saved entry through ExecuteSaveCommand.
                              // HandleProperyChanged clears it only when the row has a non-empty
                              // OriginalValue that differs from CurrentValue.
                              entry.CurrentValue = translatedEntry.Value;
                              entry.IsAutoTranslated = true;
                           }
                        }
                     }
                  }
               }
            }
         }
         catch (Exception ex)
         {
            WaitCursor.EndWait();
            ExceptionLogger.LogException(ex, $"Translation to {LocaleCode} failed");
            throw;
         }
         WaitCursor.EndWait();
      }

      /// <summary>
      /// Determines whether this instance can execute translate all command.
      /// </summary>
      /// <returns><c>true</c> if this instance can execute translate all command; otherwise, <c>false</c>.</returns>
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      protected bool CanTranslateAllCommand()
      {
         // The source locale is the first supported code containing "en". With none, for example
         // only 'fr-FR' and 'de-DE', translation is unavailable.
         var sourceLocale = LocaleDefinitionService.Current.FindSupportedLocales(ProjectDefinition.Current, LibraryDefinition).FirstOrDefault(locale => locale.Contains("en"));

         if (string.IsNullOrEmpty(sourceLocale))
            return false;
        
         // Both conditions must hold: at least one source text able to fill a currently empty
         // referenced row, and a non-empty API key in settings. The key check runs last and can
         // override the first.
         var @validTranslateAllCourseOfAction = false;

         //if text exists within en locale entries, command is visible
         if (GetSourceLocalEntries(sourceLocale).Any(localEntry => !string.IsNullOrEmpty(localEntry.Value)))
         {
            @validTranslateAllCourseOfAction = true;
         }
         if (string.IsNullOrEmpty(MiriRa.Configuration.Settings.Current.GoogleTranslateApiKey))
         {
            @validTranslateAllCourseOfAction = false;
         }
         return @validTranslateAllCourseOfAction;
      }

      #endregion Protected Methods

      #region Events/Delegates

      /// <summary>
      /// Method that is invoked when the command is fired
      /// </summary>
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      protected override void ExecuteSaveCommand()
      {
         // IsSaving stays set while the rows are written into the definition, saved and then
         // reloaded.
         IsSaving = true;

         //Set existing entries.
         LocaleDefinition.Entries.RemoveAllEntries();
         // The definition's entries are rebuilt from the rows as a whole. Everything is removed
         // first and each qualifying row is re-added, so a row deleted in the grid is simply not
         // written back.
         foreach (var entry in Entries)
         {
            //Don't save unchanged entries that are owned by another library.
            if (!entry.HasChanges && entry.OwnerLibrary != null && !Equals(entry.OwnerLibrary, LibraryDefinition))
            {
               // Unchanged rows owned by a different library are skipped, so this library's locale
               // stores only its own or edited texts. Rows with no owner or owned by this library
               // continue to the next check.
               continue;
            }
            // A row needs both a key and a value to be written. The placeholder row and keys left
            // blank are dropped; a referenced key with no text is not saved.
            if (entry.TranslationKey.IsNotEmpty() && entry.CurrentValue.IsNotEmpty())
            {
               LocaleDefinition.Entries.Add(entry.TranslationKey, entry.CurrentValue, entry.IsAutoTranslated);
            }
         }

         // After persisting, UnsafeRefresh reloads from storage, resets IsDirty and rebuilds the
         // rows, so the grid shows what was actually saved.
         SaveComponent();

         UnsafeRefresh();

         IsSaving = false;
      }

      /// <summary>
      /// Determines whether the save command can be executed.
      /// </summary>
      /// <returns><c>true</c> if this Command can be executed; otherwise, <c>false</c>.</returns>
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      protected override bool CanExecuteSaveCommand()
      {
         // Saving needs unsaved edits, no lock, the latest version, a key on every non-placeholder
         // row, and no repeated keys. Example: two rows both keyed 'Title' disable saving until
         // one is renamed or deleted.
         return IsDirty &&
                !IsLocked &&
                IsLatestVersion &&
                Entries.All(e => e.IsPlaceHolder || !e.TranslationKey.IsNullOrEmpty()) &&                 //All items must not be empty
                Entries.DuplicatesBy(e => e.TranslationKey).IsNotEmpty() == false; //Duplicate keys are not allowed.
      }

      /// <summary>
      /// Attemps to find the latest verion of the viewmodels source model in versioncontrol.
      /// </summary>
      /// <returns><c>true</c> If a newer version is found; otherwise, <c>false</c>.</returns>
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      protected override bool TryRefresh()
      {
         // The stored definition is looked up by the id of the one being edited. The result is
         // kept in localeDefinitionFile, as LoadLocales does.
         localeDefinitionFile = LocaleDefinitionService.Current.FindById(LocaleDefinition.Id);
         if (localeDefinitionFile == null)
            return false; //If we get null back the item was deleted

         // The monitor is paused while IsDirty is reset and the rows are rebuilt, so the rebuild's
         // collection events are not recorded as edits. It is resumed before returning true.
         m_ChangeMonitor.Pause();
         IsDirty = false;
         AssignLocaleDefinition((ILocaleDefinition)localeDefinitionFile.Clone());
         UpdateUIStrings();
         m_ChangeMonitor.Resume();
         return true;
      }

      /// <inheritdoc />
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      protected override void UpdateModel(IModelDefinition updateFromSource)
      {
         // The current definition is updated in place from the given source within
         // OperatingContext, and the rows are then rebuilt to match it.
         LocaleDefinition.UpdateFrom(updateFromSource, OperatingContext);
         UpdateUIStrings();
      }

      /// <inheritdoc />
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      protected override void ExecuteCloseCommand()
      {
         // A clean editor closes directly; a dirty one goes through ConfirmClose.
         if (IsDirty)
         {
            ConfirmClose();
         }
         else
         {
            NavigationService.Current.Close(this);
         }
      }

      #endregion Events/Delegates

      #region Private Methods

      /// <summary>
      /// Sort order for the rows: rows with an empty value come first, then rows with text, and
      /// each group is ordered by key ignoring case. Example: ('b', empty), ('a', 'x') and ('A2',
      /// empty) sort as 'A2', 'b', 'a'.
      /// </summary>
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      private static int CompareLocaleEntryViewItemByTranslationKey(LocaleEntryViewItem left, LocaleEntryViewItem right)
      {
         if (left.CurrentValue.IsNullOrEmpty())
         {
            if (right.CurrentValue.IsNullOrEmpty())
            {
               return string.Compare(left.TranslationKey, right.TranslationKey, StringComparison.OrdinalIgnoreCase);
            }
            return -1;
         }

         if (right.CurrentValue.IsNullOrEmpty())
         {
            return 1;
         }
         return string.Compare(left.TranslationKey, right.TranslationKey, StringComparison.OrdinalIgnoreCase); 
      }

      /// <summary>
      /// Collects the source texts worth translating: aggregate entries for the given code that
      /// have text and whose key is in XHTMLDbElementKey for database projects, or in
      /// FileSystemElementKey. Keys with no row in Entries or with a row that already has text are
      /// skipped. Both key sets are filled by the populate methods, so before rows are built
      /// nothing qualifies.
      /// </summary>
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      private List<LocaleEntry> GetSourceLocalEntries(string localeCode)
      {
         var sourceLocaleEntries = new List<LocaleEntry>();
         foreach (var valuePair in LocaleDefinitionService.Current.FindAggregateLocaleEntries(LibraryDefinition, localeCode, ProjectDefinition.Current.Context))
         {
            //Only allowing entries with text and entries that are referenced
            if (!string.IsNullOrEmpty(valuePair.Value.Value))
            {
               //Filter only referenced elements
               if ((ProjectDefinition.Current.ProjectType == ProjectType.Database) &&
                   (XHTMLDbElementKey != null && XHTMLDbElementKey.Contains(valuePair.Key)) || 
                  (FileSystemElementKey != null && FileSystemElementKey.Contains(valuePair.Key)))
               {
                  //Account for UI elements being deleted
                  var entryViewItem = Entries.FirstOrDefault(entry => entry.TranslationKey == valuePair.Key);
                  // The first row with a matching key decides. A key whose row has since been
                  // removed produces no source entry.
                  if (entryViewItem != null && string.IsNullOrEmpty(entryViewItem.CurrentValue))
                  {
                     sourceLocaleEntries.Add(new LocaleEntry(valuePair.Key, localeCode, valuePair.Value.Value, valuePair.Value.OwnerLibrary, valuePair.Value.IsAutoTranslated));
                  }
               }
            }
         }
         return sourceLocaleEntries;
      }

      /// <summary>
      /// Stores the field without raising any notifications. Callers that need bindings refreshed
      /// raise them themselves, as the LocaleDefinition setter does.
      /// </summary>
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      private void AssignLocaleDefinition(ILocaleDefinition value)
      {
         localeDefinition = value;
      }

      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      private void ConfirmClose()
      {
         // Confirmation is asked only for dirty data at the latest version. In every other case
         // the editor closes without asking, and any edits go with it.
         if (IsDirty && IsLatestVersion)
         {
            ConfirmationDialogService.Current.Show(ConfirmationType.YesCancel, "You have unsaved changes.", "Changes will be lost. Do you want to continue?", confirmationResult =>
            {
               switch (confirmationResult.ConfirmationResultType)
               {
                  // Cancel keeps the editor open; Confirm closes it and drops the unsaved edits.
                  case ConfirmationResultType.Cancel:
                     break;
                  case ConfirmationResultType.Confirm:
                     NavigationService.Current.Close(this);
                     break;
                  default:
                     throw new NotImplementedException("Invalid confirmation type");
               }
            });
         }
         else
         {
            NavigationService.Current.Close(this);
         }
      }

      /// <summary>
      /// Keeps row subscriptions in step with Entries: added rows are watched for edits and removed
      /// rows are unwatched. Only Add and Remove are handled; other actions do nothing here.
      /// </summary>
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      private void HandleEntries_CollectionChanged([NotNull] object sender, [NotNull] NotifyCollectionChangedEventArgs e)
      {
         if (e.Action == NotifyCollectionChangedAction.Add)
         {
            foreach (var newItem in e.NewItems)
            {
               if (newItem is LocaleEntryViewItem entryViewItem)
               {
                  entryViewItem.PropertyChanged += HandleProperyChanged;
               }
            }
         }
         else if (e.Action == NotifyCollectionChangedAction.Remove)
         {
            // Any removal drops the selection, even when the removed row was not the selected one.
            SelectedItem = null;

            //Stop listening for editing changes
            foreach (var oldItem in e.OldItems)
            {
               if (oldItem is LocaleEntryViewItem entryViewItem)
               {
                  entryViewItem.PropertyChanged -= HandleProperyChanged;
               }
            }

            //Trigger Change Detected event so that save bar will appear
            m_ChangeMonitor.RaiseChangeDetectedEvent();

            // A removal counts as an edit, so the change event is raised and save availability is
            // rechecked, since removing a row can clear a duplicate or empty key.
            SaveCommand.RaiseCanExecuteChanged();
         }
      }

      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      private void LoadLocales()
      {
         // Loads the stored definition for the library and the current LocaleCode, or creates an
         // empty one for that code when none exists. Either way the editor has a definition to
         // build rows from.
         localeDefinitionFile = LocaleDefinitionService.Current.FindLocaleDefinition(LibraryDefinition, LocaleCode);

         if (localeDefinitionFile != null)
         {
            AssignLocaleDefinition((ILocaleDefinition)localeDefinitionFile.Clone());
         }
         else
         {
            // A new definition starts with an empty entry collection tied to the library and code.
            var newLocaleDefinition = new LocaleDefinition(LocaleCode, LibraryDefinition.LibraryDco) { Entries = new LocaleEntryCollection(LibraryDefinition, LocaleCode) };
            AssignLocaleDefinition(newLocaleDefinition);
         }

         UpdateUIStrings(); //Fill the entries from the loaded locale
      }

      /// <summary>
      /// Attempts to reload the <see cref="LocaleDefinition" /> from the data source.
      /// </summary>
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      private void UnsafeRefresh()
      {
         // Change tracking is paused for the whole reload so that repopulating Entries is not seen
         // as editing, and resumed at the end. Unlike TryRefresh, the reload does not require a
         // stored copy to exist.
         m_ChangeMonitor.Pause();

         IsDirty = false;
         LoadLocales();
         UpdateVersionControlStatus(true);
         // Both commands are re-queried after the reload, because their availability depends on
         // IsDirty and on the rebuilt rows.
         SaveCommand.RaiseCanExecuteChanged();
         TranslateAllCommand.RaiseCanExecuteChanged();

         m_ChangeMonitor.Resume();
      }

      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      private void DetachCollectionChangedHandler()
      {
         Entries.CollectionChanged -= HandleEntries_CollectionChanged;
      }

      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      private void AttachCollectionChangedHandler()
      {
         Entries.CollectionChanged += HandleEntries_CollectionChanged;
      }

      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      private void DetachChangeMonitorHandler()
      {
         m_ChangeMonitor.ChangeDetected -= HandleChangeDetectedEvent;
      }

      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      private void AttachChangeMonitorHandler()
      {
         m_ChangeMonitor.ChangeDetected += HandleChangeDetectedEvent;
      }

      /// <summary>
      /// Fills the library locale strings.
      /// </summary>
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      private void UpdateUIStrings()
      {
         // The selection is cleared first, because the rows it pointed to are about to be
         // discarded.
         SelectedItem = null;

         // The rows are rebuilt from scratch, and the project type chooses which referenced-key
         // set and services are used.
         Entries.Clear();

         if (ProjectDefinition.Current.ProjectType == ProjectType.Database)
         {
            PopulateDatabaseLocales();
         }
         else
         {
            PopulateFileSystemLocales();
         }

         // When some rows are empty, the first row with text is marked. Sorting puts empty rows
         // first, so this is the first row after the empty block. Nothing is marked when all rows
         // have text or none do.
         if (Entries.Any(e => e.CurrentValue.IsNullOrEmpty()))
         {
            LocaleEntryViewItem firstPopulatedItem = Entries.FirstOrDefault(item => item.CurrentValue.IsNotEmpty());
            if (firstPopulatedItem != null)
            {
               firstPopulatedItem.IsFirstPopulatedItem = true;
            }
         }
         //This is done for UX to cause new empty row to be vidible and focusable right away
         IfPlaceHolderDoesNotExistInEntries();
      }

      /// <summary>
      /// Adds a row from the parameterless constructor whenever no row has IsPlaceHolder set.
      /// Adding it raises Add, so the new row is subscribed like any other.
      /// </summary>
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      private void IfPlaceHolderDoesNotExistInEntries()
      {
         if (!Entries.Any(entry => entry.IsPlaceHolder))
         {
            Entries.Add(new LocaleEntryViewItem());
         }
      }

      /// <summary>
      /// Reacts to edits of subscribed rows, but only once the row reports HasChanges;
      /// notifications from unchanged rows are ignored. An auto-translated flag is dropped only
      /// when OriginalValue is non-empty and CurrentValue differs from it.
      /// </summary>
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      private void HandleProperyChanged(object sender, PropertyChangedEventArgs e)
      {
         if (sender is LocaleEntryViewItem entryViewItem && entryViewItem.HasChanges)
         {
            //Placeholders are not actually a part of the collection, so this is to ensure to show save command enabled and currently empty and click save
            entryViewItem.IsPlaceHolder = false;
            
            // If current.Text contains any change clear Autotranslated flag on LocaleEntryViewItem
            if (entryViewItem.IsAutoTranslated && !string.IsNullOrEmpty(entryViewItem.OriginalValue) && !Equals(entryViewItem.CurrentValue, entryViewItem.OriginalValue))
            {
               // Clear Autotranslated flag on LocaleEntryViewItem
               entryViewItem.IsAutoTranslated = false;
            }

            // Clearing IsPlaceHolder above means the edited row no longer counts as the blank row,
            // so a new one is appended to keep an empty row available.
            IfPlaceHolderDoesNotExistInEntries();

            //Trigger Change Detected event so that save bar will appear
            m_ChangeMonitor.RaiseChangeDetectedEvent();

            // Save availability is rechecked because the edit may have added or removed an empty
            // or duplicate key.
            SaveCommand.RaiseCanExecuteChanged();

         }
      }

      /// <summary>
      /// Builds the rows for file-system projects. FileSystemElementKey is filled once, from the
      /// view element keys plus, when the library has view element pack definitions, their keys,
      /// and it is reused while non-empty.
      /// </summary>
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      private void PopulateFileSystemLocales()
      {
         if (FileSystemElementKey.IsNullOrEmpty())
         {
            FileSystemElementKey = new HashSet<string>();
            FileSystemElementKey.AddRange(ViewElementDefinitionService.Current.FindAggregateTranslationKeys(LibraryDefinition));
            var packageDefinitions = LibraryDefinition.ModelDefinitions.OfType<IViewElementPackDefinition>().ToList();
            if (packageDefinitions.IsNotEmpty())
            {
               FileSystemElementKey.AddRange(ViewElementPackDefinitionService.Current.FindAggregateTranslationKeys(packageDefinitions, ProjectDefinition.Current.Context));
            }
         }

         // The aggregate entries for the library and current code form a lookup by key, read in
         // OperatingContext.
         var localeFiles = LocaleDefinitionService.Current.FindAggregateLocaleEntries(LibraryDefinition, LocaleCode, OperatingContext);

         var localeEntryViewItems = new List<LocaleEntryViewItem>();

         //Add only referenced items
         if (FileSystemElementKey.IsNotEmpty())
         {
            foreach (var key in FileSystemElementKey)
            {
               // Every referenced key becomes a row: with its stored text when present, otherwise
               // an empty row owned by this library. Example: referenced {'Ok','Cancel'} with only
               // 'Ok' translated give a filled 'Ok' row and an empty 'Cancel' row.
               if (localeFiles.TryGetValue(key, out var localeEntry))
               {
                  var viewItem = new LocaleEntryViewItem(key, localeEntry.Value, localeEntry.OwnerLibrary, localeEntry.IsAutoTranslated);
                  viewItem.IsEntryReferenced = true;
                  localeEntryViewItems.Add(viewItem);
               }
               else
               {
                  var viewItem = new LocaleEntryViewItem(key, LibraryDefinition, false);
                  viewItem.IsEntryReferenced = true;
                  localeEntryViewItems.Add(viewItem);
               }
            }
         }

         //Add the current entries that are not referenced.
         if (LocaleDefinition.Entries != null)
         {
            // Entries already in the definition whose keys are not referenced are appended too, so
            // their stored texts stay visible and editable.
            localeEntryViewItems.AddRange(LocaleDefinition.Entries.Where(e => FileSystemElementKey.Contains(e.TranslationKey) == false).Select(translationKey => new LocaleEntryViewItem(translationKey.TranslationKey, translationKey.Value, translationKey.OwnerLibrary, translationKey.IsAutoTranslated)));
         }

         // The rows are sorted with empty-valued rows first and then added in one AddRange call.
         localeEntryViewItems.Sort(CompareLocaleEntryViewItemByTranslationKey);
         Entries.AddRange(localeEntryViewItems);
      }

      /// <summary>
      /// Database counterpart of PopulateFileSystemLocales. Keys come from views, view element
      /// packs and entity definitions across the project context, and the aggregate entries are
      /// read in the project context rather than OperatingContext.
      /// </summary>
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      private void PopulateDatabaseLocales()
      {
         var localeFiles = LocaleDefinitionService.Current.FindAggregateLocaleEntries(LibraryDefinition, LocaleCode, ProjectDefinition.Current.Context);

         // XHTMLDbElementKey is built once and reused while non-empty, so later reloads skip the
         // three key lookups.
         if (XHTMLDbElementKey.IsNullOrEmpty())
         {
            XHTMLDbElementKey = new HashSet<string>();
            XHTMLDbElementKey.AddRange(ViewDefinitionService.Current.FindAggregateTranslationKeys(ProjectDefinition.Current.Context));
            XHTMLDbElementKey.AddRange(ViewElementPackDefinitionService.Current.FindAggregateTranslationKeys(ProjectDefinition.Current.Context));
            XHTMLDbElementKey.AddRange(EntityDefinitionService.Current.FindAggregateTranslationKeys(ProjectDefinition.Current.Context));
         }

         var localeEntryViewItems = new List<LocaleEntryViewItem>();

         //Add only referenced items
         if (XHTMLDbElementKey.IsNotEmpty())
         {
            foreach (var key in XHTMLDbElementKey)
            {
               if (localeFiles.TryGetValue(key, out var localeEntry))
               {
                  var viewItem = new LocaleEntryViewItem(key, localeEntry.Value, localeEntry.OwnerLibrary, localeEntry.IsAutoTranslated);
                  viewItem.IsEntryReferenced = true;
                  localeEntryViewItems.Add(viewItem);
               }
               else
               {
                  var viewItem = new LocaleEntryViewItem(key, LibraryDefinition, false);
                  viewItem.IsEntryReferenced = true;
                  localeEntryViewItems.Add(viewItem);
               }
            }
         }

         //Add the current entries that are not referenced.
         if (LocaleDefinition.Entries != null)
         {
            localeEntryViewItems.AddRange(LocaleDefinition.Entries.Where(e => XHTMLDbElementKey.Contains(e.TranslationKey) == false).Select(translationKey => new LocaleEntryViewItem(translationKey.TranslationKey, translationKey.Value, translationKey.OwnerLibrary, translationKey.IsAutoTranslated)));
         }

         localeEntryViewItems.Sort(CompareLocaleEntryViewItemByTranslationKey);
         Entries.AddRange(localeEntryViewItems);
      }

      #endregion Private Methods

      #region Fields

      /// <summary>
      /// Shared by the row handlers that raise change events and by the refresh paths that pause
      /// and resume it.
      /// </summary>
      private readonly ChangeMonitor m_ChangeMonitor;

      /// <summary>
      /// Backing field of LocaleCode; null until a code is first assigned.
      /// </summary>
      private string localeCode;
      /// <summary>
      /// The last definition returned by the service in LoadLocales or TryRefresh; null when
      /// LoadLocales found none.
      /// </summary>
      private ILocaleDefinition localeDefinitionFile;

      /// <summary>
      /// Referenced keys for database projects, built lazily by PopulateDatabaseLocales; null until
      /// then.
      /// </summary>
      [CanBeNull]
      private HashSet<string> XHTMLDbElementKey;

      /// <summary>
      /// Referenced keys for file-system projects, built lazily by PopulateFileSystemLocales; null
      /// until then.
      /// </summary>
      [CanBeNull]
      private HashSet<string> FileSystemElementKey;

      private ILocaleDefinition localeDefinition;
      private DelegateCommand<LocaleEntryViewItem> deleteEntryCommand;
      private DelegateCommand translateAllCommand;
      private bool isTranslateAllButtonVisible;
      private ILibraryDefinition libraryDefinition;
      private ObservableCollection<LocaleDisplayItem> supportedLocales;
      private ObservableCollection<LocaleEntryViewItem> entries;
      private LocaleEntryViewItem selectedItem;

      #endregion Fields

      /// <summary>
      /// Class for locale display
      /// </summary>
      public class LocaleDisplayItem : INotifyPropertyChanged
      {
         #region Constructors

         /// <summary>
         /// Initializes a new instance of the <see cref="LocaleDisplayItem" /> class.
         /// </summary>
         /// <param name="locale"></param>
         [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
         public LocaleDisplayItem(string locale)
         {
            // Locale has a private setter, so the code is fixed at construction. The notification
            // raised here has no subscribers yet.
            Locale = locale;
         }

         #endregion Constructors

         #region Public Properties

         /// <summary>
         /// Gets or sets the locale code.
         /// </summary>
         /// <value>The locale code.</value>
         public string Locale
         {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get { return localeCode; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            private set
            {
               // The ordinal comparison means codes differing only in case count as a change.
               if (string.Equals(localeCode, value, StringComparison.Ordinal)) return;

               localeCode = value;
               OnPropertyChanged();
            }
         }

         #endregion Public Properties

         #region Protected Methods

         /// <summary>
         /// Raises the <see cref="PropertyChanged"/> event.
         /// </summary>
         /// <param name="propertyName">Name of the changed property.</param>
         [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
         protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
         {
            // CallerMemberName supplies "Locale" when this is called from that setter.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
         }

         #endregion Protected Methods

         #region Events/Delegates

         /// <summary>
         /// Occurs when a property value changes.
         /// </summary>
         public event PropertyChangedEventHandler PropertyChanged;

         #endregion Events/Delegates

         #region Fields

         private string localeCode;

         #endregion Fields
      }
   }
}
