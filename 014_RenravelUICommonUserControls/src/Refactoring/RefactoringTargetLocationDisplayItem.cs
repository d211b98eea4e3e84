using System;
using System.CodeDom.Compiler;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using Renravel.Common.Utility;
using MiriRa.Refactoring;

namespace Renravel.UI.Common.UserControls.Refactoring
{
	public class RefactoringTargetLocationDisplayItem : INotifyPropertyChanged
	{
		private readonly RefactoringTargetModelDisplayItem modelDisplayItem;
		private IUsageLocation iUsageLocation;
		private ObservableCollection<IRefactoringTargetUsage> _refactoringTargets;
		private string _display;

		public RefactoringTargetLocationDisplayItem(RefactoringTargetModelDisplayItem modelDisplayItem)
		{
			this.modelDisplayItem = modelDisplayItem;
			RefactoringTargets = new ObservableCollection<IRefactoringTargetUsage>();
		}

		public IUsageLocation UsageLocation
		{
			get { return iUsageLocation; }
			set
			{
				if (Equals(iUsageLocation, value)) return;
				iUsageLocation = value;
				OnPropertyChanged(new PropertyChangedEventArgs(nameof(UsageLocation)));
			}
		}

		public ObservableCollection<IRefactoringTargetUsage> RefactoringTargets
		{
			get { return _refactoringTargets; }
			set
			{
				if (Equals(RefactoringTargets, value)) return;
				_refactoringTargets = value;
				OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsActionable)));
				OnPropertyChanged(new PropertyChangedEventArgs(nameof(RefactoringTargets)));
			}
		}

		public bool IsActionable
		{
			get { return RefactoringTargets.All(target => target.IsActionable()); }
		}

		public string Display
		{
			get { return _display; }
			set
			{
				if (string.Equals(_display, value, StringComparison.Ordinal)) return;
				_display = value;
				OnPropertyChanged(new PropertyChangedEventArgs(nameof(Display)));
			}
		}

		public RefactoringAvailabilityType RefactoringAvailability
		{
			get { return modelDisplayItem.RefactoringAvailability; }
		}

		public bool IsLocked
		{
			get { return modelDisplayItem.IsLocked; }
		}

		public string CheckedOutTo
		{
			get { return modelDisplayItem.VersionControlStatusInfo.CheckedOutTo; }
		}

		public bool LaterVersionExists
		{
			get { return modelDisplayItem.VersionControlStatusInfo.LaterVersionExists; }
		}

		public string Tooltip
		{
			get { return modelDisplayItem.IsOffline ? "File is not available for changes" : CheckedOutTo; }
		}
		
		public event PropertyChangedEventHandler PropertyChanged;
		[DebuggerNonUserCode]
		[GeneratedCode("PropertyChanged.Fody", "3.2.8.0")]
		protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
		{
			var handler = PropertyChanged;
			if (handler != null) handler(this, eventArgs);
		}
	}
}
