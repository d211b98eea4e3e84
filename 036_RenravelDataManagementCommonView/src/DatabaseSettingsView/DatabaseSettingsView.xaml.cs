/*
 * Code-behind for the database settings view: it builds its markup and exposes its DataContext as
 * the typed view model.
 */
using Renravel.Infrastructure.Composition;
using Renravel.UI.Common;

namespace Renravel.DataManagement.Common.View.DatabaseSettingsView
{
    #region Overhead

    public partial class DatabaseSettingsView : ViewUserControlBase, IDatabaseSettingsView
    {
        #region Constructors

        public DatabaseSettingsView()
        {
            InitializeComponent();
        }
        #endregion

        /// <summary>
        /// Setting this replaces the DataContext; getting it casts, so a DataContext of any other
        /// non-null type throws.
        /// </summary>
        public IDatabaseSettingsViewModel ViewModel
        {
            get => (IDatabaseSettingsViewModel)DataContext;
            set => DataContext = value;
        }
    }
    #endregion
}
