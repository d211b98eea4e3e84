using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using Renravel.Common.Utility;
using MiriRa.Change;
using MiriRa.Common;
using MiriRa.Refactoring;

namespace Renravel.UI.Common.UserControls.Refactoring
{
	public class RefactoringRequestDisplayItem : INotifyPropertyChanged
	{
		private IRefactoringRequest iRefactoringRequest;
		private ObservableCollection<RefactoringTargetModelDisplayItem> _targetModelItems;
		private bool _isExpanded;

		public RefactoringRequestDisplayItem(IRefactoringRequest refactoringRequest)
		{
			Guard.NullArgument(refactoringRequest, "refactoringRequest");

			RefactoringRequest = refactoringRequest;
			TargetModelItems = new ObservableCollection<RefactoringTargetModelDisplayItem>();
		}

		public IRefactoringRequest RefactoringRequest
		{
			get { return iRefactoringRequest; }
			set
			{
				if (Equals(iRefactoringRequest, value)) return;
				iRefactoringRequest = value;
				OnPropertyChanged(new PropertyChangedEventArgs(nameof(Description)));
				OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsRefactoringAllowed)));
				OnPropertyChanged(new PropertyChangedEventArgs(nameof(RefactoringRequest)));
			}
		}
		
		public ObservableCollection<RefactoringTargetModelDisplayItem> TargetModelItems
		{
			get { return _targetModelItems; }
			set
			{
				if (Equals(TargetModelItems, value)) return;
				_targetModelItems = value;
				OnPropertyChanged(new PropertyChangedEventArgs(nameof(TargetLocationItems)));
				OnPropertyChanged(new PropertyChangedEventArgs(nameof(RefactoringAvailability)));
				OnPropertyChanged(new PropertyChangedEventArgs(nameof(TargetModelItems)));
			}
		}

		public System.Collections.Generic.IEnumerable<RefactoringTargetLocationDisplayItem> TargetLocationItems
		{
			get { return TargetModelItems.SelectMany(item => item.TargetLocationItems).OrderBy(item => item.Display); }
		}

		public string Description
		{
			get { return RefactoringRequest.Task.Description; }
		}

		public bool IsRefactoringAllowed
		{
			get { return RefactoringRequest.IsRefactoringAllowed; }
			set
			{
				if (IsRefactoringAllowed == value) return;
				this.RefactoringRequest.IsRefactoringAllowed = value;
				OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsRefactoringAllowed)));
			}
		}

		public bool IsExpanded
		{
			get { return _isExpanded; }
			set
			{
				if (_isExpanded == value) return;
				_isExpanded = value;
				OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsExpanded)));
			}
		}

		public RefactoringAvailabilityType RefactoringAvailability
		{
			get 
			{
				return TargetModelItems.All(item => item.RefactoringAvailability == RefactoringAvailabilityType.Automatic
				                                    && !item.IsLocked && !item.LaterVersionExists)
					? RefactoringAvailabilityType.Automatic
					: RefactoringAvailabilityType.Unavailable;
			}
		}
		
		public event PropertyChangedEventHandler PropertyChanged;
		[DebuggerNonUserCode]
		[GeneratedCode("PropertyChanged.Fody", "3.2.8.0")]
		protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
		{
			PropertyChangedEventHandler handler = PropertyChanged;
			if (handler != null) handler(this, eventArgs);
		}
	}
}
