namespace Renravel.UI.View.Refactoring
{
    using System;
    using System.Collections.ObjectModel;

    using Renravel.Common.Identifiers;
    using Renravel.Infrastructure.Composition;
    using MiriRa.Common;
    using MiriRa.Refactoring;
    using Renravel.UI.Common.UserControls.Refactoring;

    using Prism.Commands;

    /// <summary>
    /// Defines the view model for the apply refactoring view
    /// </summary>
    public interface IApplyRefactoringViewModel: IViewModel
    {
        /// <summary>
        /// Gets or sets the navigate to location command
        /// </summary>
        DelegateCommand<IUsageLocation> NavigateToLocationCommand { get; set; }

        /// <summary>
        /// Gets or sets the post processing action for when the refactoring request has been processed
        /// </summary>
        /// <remarks>
        /// The event action accepts a <see cref="Identifier"/> associated to the unique identifier of the target model
        /// </remarks>
        Action<Identifier> PostRefactoringAction { get; set; }

        /// <summary>
        /// Gets or sets the collection of refactoring requests to apply
        /// </summary>
        ObservableCollection<IRefactoringRequest> RefactoringRequests { get; set; }

        /// <summary>
        /// Gets the refresh requests command
        /// </summary>
        DelegateCommand RefreshRequestsCommand { get; }

        /// <summary>
        /// Gets or sets the minor post processing step required for re-sync'ing some models
        /// </summary>
        Func<ObservableCollection<IRefactoringRequest>> RefreshTargetsAction { get; set; }

        /// <summary>
        /// Gets or sets the source model for the refactoring definition
        /// </summary>
        IModelDefinition RefactoringSource { get; set; }
    }
}
