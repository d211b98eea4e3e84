/*
 * Base view model for editors that end with OK or Cancel. The OK command commits through the
 * subclass's PerformCommitChanges, and the Cancel command discards. Both paths then raise a
 * matching event and close the view through CloseCommand when it can execute. Subclasses supply
 * the commit work and may override the can-execute checks or the command actions. Any exception on
 * either path is logged with the concrete type name and rethrown to the caller.
 */
using System;
using Renravel.Common;
using Renravel.Infrastructure.Composition;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;

namespace Renravel.Infrastructure.UserInterface
{
	public abstract class DataEditorViewModel : ViewModelBase, IDataEditorViewModel
	{
		protected DataEditorViewModel(IView view)
			: this(view, true)
		{
		}

		protected DataEditorViewModel(IView view, bool performInitialization)
			: base(view, performInitialization)
		{
		}

		public virtual void DiscardChanges()
		{
			try
			{
				// Notify the view to discard the changes, this must be first in case the view needs to unbind before the data is replaced with the previous revision...
				DataEditorEventArgs dataEventArgs = new(this);

				OnChangesDiscarded(dataEventArgs);

				// Tell the view to close...
				if (CloseCommand.CanExecute())
				{
					CloseCommand.Execute();
				}
			}
			catch (Exception ex)
			{
				string typeName = ExceptionLogger.Try(() => GetType().Name);
				ExceptionLogger.LogException(ex, "discarding changes in [{0}]", typeName);
				throw;
			}
		}

		/// <summary>
		/// The commit work runs before ChangesCommitted is raised. If PerformCommitChanges throws,
		/// listeners are not told and the view stays open, and the exception is logged and
		/// rethrown.
		/// </summary>
		public virtual void CommitChanges()
		{
			try
			{
				PerformCommitChanges();

				// Notify the view to commit the changes...
				DataEditorEventArgs dataEventArgs = new(this);

				OnChangesCommitted(dataEventArgs);

				// Tell the view to close...
				if (CloseCommand.CanExecute())
				{
					CloseCommand.Execute();
				}
			}
			catch (Exception ex)
			{
				string typeName = ExceptionLogger.Try(() => GetType().Name);
				ExceptionLogger.LogException(ex, "committing changes in [{0}]", typeName);
				throw;
			}
		}

		/// <summary>
		/// Performs the actual saving of edits; CommitChanges calls it before any notification or
		/// closing.
		/// </summary>
		protected abstract void PerformCommitChanges();

		#region IDataEditorViewModel Members

		public event EventHandler<DataEditorEventArgs> ChangesCommitted;
		public event EventHandler<DataEditorEventArgs> ChangesDiscarded;

		#endregion

		protected override void ConfigureCommands()
		{
			base.ConfigureCommands();

			// Both commands are created here. Their property setters raise change notification, so
			// bound buttons pick up the new instances.
			OkButtonCommand = new DelegateCommand(ExecuteOkCommand, CanExecuteOkCommand);
			CancelButtonCommand = new DelegateCommand(ExecuteCancelCommand, CanExecuteCancelCommand);
		}
		protected virtual bool CanExecuteCancelCommand()
		{
			return true;
		}

		protected virtual void ExecuteCancelCommand()
		{
			DiscardChanges();
		}

		protected virtual void ExecuteOkCommand()
		{
			CommitChanges();
		}

		protected virtual bool CanExecuteOkCommand()
		{
			return true;
		}

		public DelegateCommand OkButtonCommand
		{
			get => okButtonCommand;

			set
			{
				// Assigning the same command again returns early, so no redundant PropertyChanged
				// is raised.
				if (Equals(okButtonCommand, value))
				{
					return;
				}

				okButtonCommand = value;
				OnPropertyChanged(nameof(OkButtonCommand));
			}
		}

		public DelegateCommand CancelButtonCommand
		{
			get => cancelButtonCommand;

			set
			{
				if (Equals(cancelButtonCommand, value))
				{
					return;
				}

				cancelButtonCommand = value;
				OnPropertyChanged(nameof(CancelButtonCommand));
			}
		}

		protected virtual void OnChangesCommitted(DataEditorEventArgs eventArgs)
		{
			// Copying the delegate to a local means a handler removed on another thread between
			// the null check and the call cannot cause a null invocation.
			EventHandler<DataEditorEventArgs> handler = ChangesCommitted;
			handler?.Invoke(this, eventArgs);
		}

		protected virtual void OnChangesDiscarded(DataEditorEventArgs eventArgs)
		{
			EventHandler<DataEditorEventArgs> handler = ChangesDiscarded;
			handler?.Invoke(this, eventArgs);
		}

		private DelegateCommand okButtonCommand;
		private DelegateCommand cancelButtonCommand;
	}
}
