/*
 * Lets the user choose which other project libraries the edited library depends on, then saves
 * that choice. On navigation it fills AvailableDependencies with the project's non-localized
 * libraries other than the edited one. Entries that are current dependencies start checked, and
 * entries the edited library relies on are locked. Checking or unchecking an entry cascades
 * through the dependency graph via PropertyChanged handlers. On commit it checks that the choice
 * changed and that the project is editable, then rejects cycles before updating dependencies and
 * reloading the project.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Renravel.Common.Identifiers;
using Renravel.Dal.Interface.DataCarrier;
using Renravel.Dal.Interface.DataCarrier.Project;
using Renravel.Infrastructure.Navigation;
using Renravel.Infrastructure.UserInterface;
using MiriRa.Analysis;
using MiriRa.BoundedContext;
using MiriRa.Configuration;
using MiriRa.Project;

namespace Renravel.UI.View.Home
{
	public class DependencyEditorViewModel : DataEditorViewModel, IDependencyEditorViewModel
	{
		/// <summary>
		/// Built on first read from LibraryDefinition and cached; the LibraryDefinition setter
		/// clears the cache so the next read builds a context for the new library.
		/// </summary>
		public override IOperatingContext OperatingContext => _operatingContext ?? (_operatingContext = new LibraryDependencyContext(LibraryDefinition, true));

		public ILibraryDefinition LibraryDefinition
		{
			get => _libraryDefinition;
			set
			{
				if (Equals(_libraryDefinition, value))
				{
					return;
				}

				// Notifications for OperatingContext are raised too, because replacing the library
				// discards the cached context.
				OnPropertyChanging(nameof(OperatingContext));
				OnPropertyChanging(nameof(LibraryDefinition));
				_libraryDefinition = value;
				_operatingContext = null;
				OnPropertyChanged(nameof(OperatingContext));
				OnPropertyChanged(nameof(LibraryDefinition));
			}
		}

		public ObservableCollection<DependencyLibrary> AvailableDependencies => _availableDependencies;

		public DependencyLibrary SelectedLibrary
		{
			get => _selectedLibrary;
			set
			{
				if (Equals(_selectedLibrary, value))
				{
					return;
				}

				OnPropertyChanging(nameof(SelectedLibrary));
				_selectedLibrary = value;
				OnPropertyChanged(nameof(SelectedLibrary));
                
				// Every entry is cleared before the new one is marked, so at most one entry is
				// selected; assigning null leaves none selected.
				foreach (var library in AvailableDependencies)
				{
					library.IsSelected = false;
				}

				if (_selectedLibrary != null)
				{
					_selectedLibrary.IsSelected = true;
				}
			}
		}

		/// <summary>
		/// Deferred query, so each enumeration reflects the checkboxes as they are at that moment.
		/// </summary>
		private IEnumerable<DependencyLibrary> CheckedDependencies => _availableDependencies.Where(dependency => dependency.IsChecked);

		public DependencyEditorViewModel(IDependencyEditorView view) : base(view)
		{
			_availableDependencies = new ObservableCollection<DependencyLibrary>();
			_checkedLibraryStack = new Stack<DependencyLibrary>();
		}

		public override void InitializeModel(Prism.Regions.NavigationContext navigationContext)
		{
			base.InitializeModel(navigationContext);
            
			InitializeLibraries();
		}

		protected override void PerformCommitChanges()
		{
			// When the checked set equals the existing dependencies, commit does nothing.
			if (AreDependenciesDifferent())
			{
				// File paths of pending UpdateDependencies batches feed the editability check.
				var changedFiles = BatchChangeManagementService.Current.BatchChanges.Where(batch => batch.BatchType == BatchType.UpdateDependencies).SelectMany(batch => batch.Files.Select(file => file.FilePath));
				var projectEditabilityStatus = ProjectEditor.ProjectEditabilityStatusAssistant.GenerateFrom(ProjectDefinition.Current, changedFiles);
				if (!projectEditabilityStatus.IsProjectEditable)
				{
					ConfirmationDialogService.Current.Show(ConfirmationType.Ok, projectEditabilityStatus.ErrorMessage, projectEditabilityStatus.ErrorDescription);
					return;
				}

				// Describes the edited library as it would be after the commit; GetDto hands out
				// this object for its id, so the cycle check sees the proposed dependencies rather
				// than the stored ones.
				_runTimeResource = new LibraryDco(LibraryDefinition.LibraryType, LibraryDefinition.Id, LibraryDefinition.Name)
					   {
							   DependentUponLibraryIds = AvailableDependencies.Where(dependency => dependency.IsChecked).Select(dependency => dependency.LibraryDco.Id),
							   Description = LibraryDefinition.Description,
							   ParentLibraryId = LibraryDefinition.LibraryDco.ParentLibraryId
					   };

				
				// The stored record of the edited library is swapped for the proposed one, so
				// every library is checked with the new edges in place.
				var libraryDtos = ProjectDefinition.Current.Libraries.Where(library => library.Id != LibraryDefinition.Id).Select(library => library.LibraryDco).ToList();
				libraryDtos.Add(_runTimeResource);

				// Each library serves as a starting point; the first cycle found shows a dialog
				// and aborts the commit.
				foreach (var libraryDco in libraryDtos)
				{
					if (!IsAcyclicRelationship(libraryDco, out var errorMessage))
					{
						ConfirmationDialogService.Current.Show(ConfirmationType.Ok, "Cyclical dependencies prohibited", errorMessage);
						return;
					}
				}

				using (WaitCursor.StartWait())
				{
					LibraryDefinitionService.Current.UpdateDependencies(LibraryDefinition, CheckedDependencies.Select(dependency => dependency.LibraryDco.Id));
					ProjectDefinitionService.Current.ReloadProject(ProjectDefinition.Current);
				}
			}
		}

		/// <summary>
		/// Compares by Id in both directions: existing {A, B} with only A checked fails the first
		/// test but passes the second, so the result is true.
		/// </summary>
		private bool AreDependenciesDifferent()
		{
			if (CheckedDependencies.Any(newDependency => LibraryDefinition.Dependencies.All(existingDependency => existingDependency.Id != newDependency.LibraryDco.Id)))
			{
				return true;
			}

			return Enumerable.Any(LibraryDefinition.Dependencies, dependency => CheckedDependencies.All(newDependency => newDependency.LibraryDco.Id != dependency.Id));
		}

		private void InitializeLibraries()
		{
			// Libraries with a localization country code are excluded, as is the edited library
			// itself.
			var libraries = ProjectDefinition.Current.Libraries.Where(library => library.LocalizationCountryCode.IsEmpty() && !library.Equals(LibraryDefinition));
			foreach (var libraryDefinition in libraries)
			{
				// Starts checked when the library is already a dependency; the handler is paired
				// with its removal through AutoCleanupAction.
				var dependencyLibrary = new DependencyLibrary(libraryDefinition.LibraryDco, LibraryDefinition.Dependencies.Any(library => library.Equals(libraryDefinition)));
				AutoCleanupAction(() => dependencyLibrary.PropertyChanged += OnDependencyPropertyChanged, () => dependencyLibrary.PropertyChanged -= OnDependencyPropertyChanged);
				dependencyLibrary.IsLocked = IsLocked(libraryDefinition);
				AvailableDependencies.Add(dependencyLibrary);
			}

			// Any dependencies that this library has on a locked library now need to be locked
			LockIndirectDependencies();
		}

		/// <summary>
		/// Locked when it is the configured core library or when the edited library uses its
		/// entities or view element packs.
		/// </summary>
		private bool IsLocked(ILibraryDefinition libraryDefinition)
		{
			return libraryDefinition.LibraryDco.Name == MiriRa.Configuration.Settings.Current.CoreLibraryName || HasReferences(libraryDefinition);

		}

		/// <summary>
		/// Repeats passes until none locks anything new. An unlocked entry becomes locked when
		/// another locked entry lists it in DependentUponLibraryIds. With C locked, C depending on
		/// B, and B depending on A, A may need a second pass if it precedes B in the list. Entries
		/// only ever gain locks, so the loop ends.
		/// </summary>
		private void LockIndirectDependencies()
		{
			bool changed;
			do
			{
				changed = false;
				foreach (var consumer in AvailableDependencies.Where(library => !library.IsLocked).ToList())
				{
					var consumerList = new List<DependencyLibrary> { consumer };
					var lockedLibraryDependencies = AvailableDependencies.Except(consumerList).Where(library => library.IsLocked).Select(library => library.LibraryDco);
					consumer.IsLocked = lockedLibraryDependencies.Any(library => library.DependentUponLibraryIds.Contains(consumer.LibraryDco.Id));
					changed |= consumer.IsLocked;
				}
			}
			while (changed);
		}

		/// <summary>
		/// Both project-wide evaluations run on every call, and IsLocked calls this once per listed
		/// library.
		/// </summary>
		private bool HasReferences(ILibraryDefinition libraryDefinition)
		{
			var evaluationResult = EntityDependencyEvaluationService.Current.EvaluateAllEntityDependencies(ProjectDefinition.Current.Libraries, OperatingContext);
			// True when a usage entry keyed by the given library lists something from the edited
			// library.
			if (ElementPackDependencyEvaluationService.Current.EvaluateAllElementPackDependencies(OperatingContext).ViewElementPackUsages.Where(entry => entry.Key.LibraryDefinition.Equals(libraryDefinition)).SelectMany(entry => entry.Value).Any(entity => entity.LibraryDefinition.Equals(LibraryDefinition)))
			{
				return true;
			}

			if (evaluationResult.UsageMap.Where(entry => entry.Key.LibraryDefinition.Equals(libraryDefinition)).SelectMany(entry => entry.Value).Any(entity => entity.LibraryDefinition.Equals(LibraryDefinition)))
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Depth-first search in which visitedIds holds only the current path. Ids are pushed on
		/// entry and popped after success, so a shared dependency (A→B, A→C, B→D, C→D) passes and
		/// only a true loop fails. For A→B→A the path is [A, B]; revisiting A names B and A.
		/// </summary>
		private bool IsAcyclicRelationship(LibraryDco libraryDco, out string errorMessage, Stack<Identifier> visitedIds = null)
		{
			if (visitedIds == null)
			{
				visitedIds = new Stack<Identifier>();
			}

			if (visitedIds.Contains(libraryDco.Id))
			{
				var lastVisitedId = visitedIds.Peek();
				var repeatedId = libraryDco.Id;
				errorMessage = GetErrorMessage(lastVisitedId, repeatedId);
				return false;
			}

			visitedIds.Push(libraryDco.Id);
			foreach (var dependencyId in libraryDco.DependentUponLibraryIds)
			{
				if (!IsAcyclicRelationship(GetDto(dependencyId), out errorMessage, visitedIds))
				{
					return false;
				}
			}

			visitedIds.Pop();
			errorMessage = string.Empty;
			return true;
		}

		private string GetErrorMessage(Identifier firstId, Identifier secondId)
		{
			// First throws if either id is not among the project's libraries.
			var firstLibraryName = ProjectDefinition.Current.Libraries.First(library => library.Id == firstId).Name;
			var secondLibraryName = ProjectDefinition.Current.Libraries.First(library => library.Id == secondId).Name;
			return $"A cyclical dependency was detected between {firstLibraryName} and {secondLibraryName}.";
		}

		private LibraryDco GetDto(Identifier libraryId)
		{
			return _runTimeResource.Id != libraryId ? ProjectDefinition.Current.Libraries.First(library => library.Id == libraryId).LibraryDco : _runTimeResource;
		}

		private void OnDependencyPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == nameof(DependencyLibrary.IsChecked))
			{
				var dependencyLibrary = (DependencyLibrary) sender;
				SetCheckedStatusOfDependencies(dependencyLibrary);
				// SetCheckedStatusOfDependencies pushes before cascading and pops after, so the
				// stack is empty here only for the entry the user changed; cascaded changes never
				// move the selection.
				if (!_checkedLibraryStack.Any() && dependencyLibrary.IsChecked)
				{
					SelectedLibrary = dependencyLibrary;
				}
			}
		}

		private void SetCheckedStatusOfDependencies(DependencyLibrary library)
		{
			_checkedLibraryStack.Push(library);
			try
			{
				// Checking an entry checks its whole transitive dependency set; unchecking it
				// unchecks every entry whose transitive set contains it. Each assignment can raise
				// nested IsChecked events that cascade further.
				if (library.IsChecked)
				{
					foreach (var dependencyLibrary in GetAllDependenciesForLibraryRecursively(library))
					{
						dependencyLibrary.IsChecked = true;
					}
				}
				else
				{
					foreach (var dependency in AvailableDependencies)
					{
						if (GetAllDependenciesForLibraryRecursively(dependency).Contains(library))
						{
							dependency.IsChecked = false;
						}
					}
				}
			}
			finally
			{
				// Popping in finally keeps the stack balanced even if a cascade throws.
				_checkedLibraryStack.Pop();
			}
		}

		private HashSet<DependencyLibrary> GetAllDependenciesForLibraryRecursively(DependencyLibrary library)
		{
			return GetAllDependenciesForLibraryRecursively(library, new HashSet<DependencyLibrary>());
		}

		/// <summary>
		/// The result set also serves as the visited set, so shared or cyclic edges are followed
		/// once and recursion ends. Only ids present in AvailableDependencies are followed.
		/// </summary>
		private HashSet<DependencyLibrary> GetAllDependenciesForLibraryRecursively(DependencyLibrary library, HashSet<DependencyLibrary> dependencies)
		{
			foreach (var availableDependency in AvailableDependencies.Where(selectableLibrary => library.LibraryDco.DependentUponLibraryIds.Contains(selectableLibrary.LibraryDco.Id)).ToList())
			{
				if (!dependencies.Contains(availableDependency))
				{
					dependencies.Add(availableDependency);
					GetAllDependenciesForLibraryRecursively(availableDependency, dependencies);
				}
			}

			return dependencies;
		}

		private readonly ObservableCollection<DependencyLibrary> _availableDependencies;
		/// <summary>
		/// Non-empty while a check cascade is in progress; see OnDependencyPropertyChanged.
		/// </summary>
		private readonly Stack<DependencyLibrary> _checkedLibraryStack;
		/// <summary>
		/// Set on each commit that reaches the cycle check; GetDto reads it.
		/// </summary>
		private LibraryDco _runTimeResource;
		private IOperatingContext _operatingContext;
		private DependencyLibrary _selectedLibrary;
		private ILibraryDefinition _libraryDefinition;
	}
}
