using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using MiriRa.BoundedContext;
using MiriRa.Common;
using MiriRa.Refactoring;

namespace Renravel.UI.Common.UserControls.Refactoring
{
	/// <summary>
	/// One refactoring task with the usages it would change, found when the request is made.
	/// </summary>
	public class RefactoringRequest : IRefactoringRequest
	{
		private readonly IOperatingContext operatingContext;
		// allowed unless a builder or the user's check box says otherwise (the homes and explorers build removals as they are)
		private bool isRefactoringAllowed = true;

		public event PropertyChangedEventHandler PropertyChanged;

		public RefactoringRequest(IRefactoringTask task, IOperatingContext operatingContext)
		{
			this.Task = task;
			this.operatingContext = operatingContext;
			this.Targets = new ObservableCollection<IRefactoringTargetUsage>(task.FindTargets(new List<IModelDefinition>(), operatingContext, null));
		}

		public bool IsRefactoringAllowed
		{
			get => this.isRefactoringAllowed;
			set
			{
				if (this.isRefactoringAllowed == value) return;
				this.isRefactoringAllowed = value;
				PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsRefactoringAllowed)));
			}
		}

		public ObservableCollection<IRefactoringTargetUsage> Targets { get; }

		public IRefactoringTask Task { get; }

		public void PerformRefactoring(ModelDefinitionRefactoringSession refactoringSession)
		{
			if (this.IsRefactoringAllowed)
				this.Task.ApplyRefactoring(new List<IModelDefinition>(), this.operatingContext, refactoringSession);
		}

		public IEnumerable<string> RetrieveWarnings()
		{
			return string.IsNullOrEmpty(this.Task.RefactoringWarning) ? Enumerable.Empty<string>() : new[] { this.Task.RefactoringWarning };
		}
	}
}
