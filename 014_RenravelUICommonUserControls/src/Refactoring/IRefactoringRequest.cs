/*
 * Observable contract for one refactoring request: its task, target usages, a settable permission
 * flag, warnings to show, and a method that applies it within a model definition refactoring
 * session.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using MiriRa.Refactoring;

namespace Renravel.UI.Common.UserControls.Refactoring
{
	public interface IRefactoringRequest : INotifyPropertyChanged
	{
		bool IsRefactoringAllowed {get; set;}
		ObservableCollection<IRefactoringTargetUsage> Targets {get;}
		IRefactoringTask Task {get;}

		void PerformRefactoring(ModelDefinitionRefactoringSession refactoringSession);
		IEnumerable<string> RetrieveWarnings();
	}
}
