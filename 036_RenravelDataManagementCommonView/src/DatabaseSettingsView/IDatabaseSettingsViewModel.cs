/*
 * Declares the contract for a database-settings view model that is Prism navigation- and
 * activity-aware, disposable, and exposes one read-write enablement flag.
 */
using Renravel.Infrastructure.Composition;
using Prism;
using Prism.Regions;
using System;
using System.ComponentModel;

namespace Renravel.DataManagement.Common.View.DatabaseSettingsView
{
	public interface IDatabaseSettingsViewModel : IViewModel, INotifyPropertyChanged, IActiveAware, INavigationAware, IDisposable, INotifyPropertyChanging
	{
		bool IsDatabaseEnabled
		{
			get;
			set;
		}
	}
}
