/*
 * A WPF user control that keeps its view model in DataContext and exposes it through the typed
 * ViewModel property. Setting that property replaces the DataContext and raises a change
 * notification, and the constructor builds the XAML-defined content.
 */
namespace Renravel.UI.View.EntityCreator
{
    #region Using Directives

    using System;
    using System.Diagnostics.Contracts;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.CompilerServices;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Threading;
    using Renravel.Common.Identifiers;
    using Infrastructure.Composition;

    using Renravel.UI.Common;

    #endregion

    /// <summary>
    /// Interaction logic for EntityCreatorView.xaml
    /// </summary>
    public partial class EntityCreatorView
        : ViewUserControlBase, IEntityCreatorView
    {
        #region Fields

       #endregion
            
        #region Properties
    
        public IEntityCreatorViewModel ViewModel
        {
            get
            {
                // The direct cast throws if DataContext holds an object of another type; a null
                // DataContext returns null.
                return (IEntityCreatorViewModel)this.DataContext;
            }
    
            set
            {
                // Returning early on an equal value avoids resetting DataContext and raising a
                // needless change notification.
                if (object.Equals(this.ViewModel, value))
                {
                    return;
                }
                this.DataContext = value;
                this.OnPropertyChanged(() => this.ViewModel);
            }
        }
    
        #endregion

        #region Construction

        /// <summary>
        /// Initializes a new instance of the <see cref="EntityCreatorView" /> class.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public EntityCreatorView()
        {
            this.InitializeComponent();
        }

        #endregion
    }
}
