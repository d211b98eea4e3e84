/*
 * Backs an editor view that moves an entity into another writable library. InitializeModel loads
 * the entity named in the navigation parameters and records its current library. Changing
 * LibraryDefinition re-queries the OK command. That command is enabled only when a different
 * library is chosen and every related definition is available for destructive change. On commit,
 * CanMoveEntity refreshes the version control statuses, components flagged Available are checked
 * out, and the entity is moved.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Renravel.Common;
using Renravel.Common.Identifiers;
using Renravel.Common.Utility;
using Renravel.Dal.Interface;
using Renravel.Infrastructure.Composition;
using Renravel.Infrastructure.Navigation;
using Renravel.Infrastructure.UserInterface;
using MiriRa.Common;
using MiriRa.Project;
using JetBrains.Annotations;
using Prism.Regions;

namespace Renravel.UI.View.NamespaceExplorer
{
   public class MoveEntityViewModel : DataEditorViewModel, IMoveEntityViewModel, IAcceptsParameters<MoveEntityNavigationParameters>
   {
      private readonly ILibraryDefinitionService _libraryDefinitionService;
      private List<ILibraryDefinition> _libraries;
      private ILibraryDefinition _libraryDefinitionFromNavigation;
      /// <summary>
      /// Refilled each time CanMoveEntity runs. PerformCommitChanges reads it for its checkout
      /// loop, so it only holds statuses from the latest check.
      /// </summary>
      private Dictionary<IEditableComponent, VersionControlStatus> _versionControlStatusDictionary;
      private MiriRa.Entity.IEntityDefinition _entityDefinition;
      private ILibraryDefinition _libraryDefinition;
      private String _name;

      public MiriRa.Entity.IEntityDefinition EntityDefinition
      {
         get => _entityDefinition;
         private set
         {
            if (Equals(_entityDefinition, value))
            {
               return;
            }
            OnPropertyChanging(nameof(EntityDefinition));
            _entityDefinition = value;
            OnPropertyChanged(nameof(EntityDefinition));
         }
      }

      public ILibraryDefinition LibraryDefinition
      {
         get => _libraryDefinition;
         set
         {
            if (Equals(_libraryDefinition, value))
            {
               return;
            }
            OnPropertyChanging(nameof(LibraryDefinition));
            _libraryDefinition = value;
            OnPropertyChanged(nameof(LibraryDefinition));
         }
      }

      /// <summary>
      /// Built on first access and then cached for the life of this view model. Read-only libraries
      /// are filtered out, so only writable libraries are offered as targets.
      /// </summary>
      public IEnumerable<ILibraryDefinition> Libraries => _libraries ?? (_libraries = LibraryDefinitionService.Current.RetrieveLibraries().Where(library => !library.IsReadOnly).ToList());

      public String Name
      {
         get => _name;
         set
         {
            if (String.Equals(_name, value, StringComparison.Ordinal))
            {
               return;
            }
            OnPropertyChanging(nameof(Name));
            _name = value;
            OnPropertyChanged(nameof(Name));
         }
      }

      public MoveEntityViewModel(IMoveEntityView view, ILibraryDefinitionService libraryDefinitionService)
         : base(view)
      {
         _libraryDefinitionService = libraryDefinitionService;
      }

      public override void InitializeModel(NavigationContext navigationContext)
      {
         base.InitializeModel(navigationContext);

         var navigationParameters = new MoveEntityNavigationParameters(navigationContext.Parameters);

         Guard.Null(navigationParameters.EntityId);
         EntityDefinition = MiriRa.Entity.EntityDefinitionService.Current.FindById(navigationParameters.EntityId);
         Guard.Null(EntityDefinition);
         // Kept apart from LibraryDefinition so the OK command can compare the user's choice
         // against the entity's starting library.
         _libraryDefinitionFromNavigation = EntityDefinition.LibraryDefinition;
         LibraryDefinition = EntityDefinition.LibraryDefinition;
         Name = EntityDefinition.Name;

         // Subscribed only after the initial assignments above, so those assignments do not reach
         // the OK command refresh through this handler.
         PropertyChanged += OnPropertyChanged;
      }

      [UsedImplicitly]
      private void OnPropertyChanged(Object o, PropertyChangedEventArgs e)
      {
         // Only a library change re-queries the OK command; editing Name does not.
         if (e.WasRaisedForProperty(nameof(LibraryDefinition)))
         {
            OkButtonCommand.RaiseCanExecuteChanged();
         }
      }

      protected override Boolean CanExecuteOkCommand()
      {
         // Because of short-circuiting, CanMoveEntity and its version control query run only once
         // a different library has been selected.
         return !Equals(_libraryDefinitionFromNavigation, LibraryDefinition) && CanMoveEntity();
      }

      protected override void PerformCommitChanges()
      {
         // Here the libraries are compared by reference. CanMoveEntity must run before the loop,
         // because it refills the status dictionary that the loop reads.
         if (!ReferenceEquals(_libraryDefinitionFromNavigation, LibraryDefinition) && CanMoveEntity())
         {
            // Components whose status has the Available flag are checked out before the move call
            // below.
            foreach (var sourceComponent in _versionControlStatusDictionary.Where(entry => entry.Value.HasFlag(VersionControlStatus.Available)).Select(entry => entry.Key))
            {
               _libraryDefinitionService.CheckOut(sourceComponent, ProjectDefinition.Current);
            }
            _libraryDefinitionService.MoveEntity(EntityDefinition, LibraryDefinition, OperatingContext, ProjectDefinition.Current);
         }
      }

      private Boolean CanMoveEntity()
      {
         // Holds the entity plus the process definitions of its locally implemented process
         // properties. For example, an entity with two such properties yields three definitions.
         var allRelatedDefinitions = new List<IModelDefinition> { EntityDefinition };
         foreach (var processDefinition in EntityDefinition.ProcessProperties.Where(property => property.IsLocalImplementation).Select(property => property.ProcessDefinition))
         {
            allRelatedDefinitions.Add(processDefinition);
         }

         _versionControlStatusDictionary = ProjectLocationService.Current.GetVersionControlStatuses(ProjectDefinition.Current, allRelatedDefinitions);

         // Every gathered status must allow a destructive change. For an entity with no local
         // process implementations, only the entity's own status decides.
         return _versionControlStatusDictionary.Values.All(status => status.IsAvailableForDestructiveChange());
      }
   }
}
