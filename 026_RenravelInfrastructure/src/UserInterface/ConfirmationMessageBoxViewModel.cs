/*
 * Holds the enums and view model contract behind a confirmation message box: ConfirmationType
 * picks the button set, ConfirmationResultType names the choice made, and the view model carries
 * the texts, commands and callback for one prompt.
 */
using System;
using System.Collections.ObjectModel;

using Prism.Commands;

using MiriRa.Events;
using Renravel.Common.Identifiers;
using Renravel.Common.ServiceLocation;
using Renravel.Infrastructure.Composition;
using Renravel.Infrastructure.Region;
using Renravel.Infrastructure.Utility;
using MiriRa.Common;
using MiriRa.Project;

namespace Renravel.Infrastructure.UserInterface
{
    public enum ConfirmationResultType
    {
        Cancel,
        Confirm,
        Discard,
        OkaySave,
        None,
    }

    public enum ConfirmationType
    {
        Confirm,
        ConfirmCancel,
        ConfirmDiscardCancel,
        Ok,
        OkCancel,
        SaveDontSaveCancel,
        DeleteCancel,
        YesNo,
        UpdateDontUpdateCancel,
        Alert,
        ConfirmationRetry,
        DialogInformation,
        DialogQuestion,
        Information,
        NoCancel,
        OkSaveVerification,
        Question,
        SaveVerification,
        VersionWarning,
        Warning,
        YesCancel,
        YesNoWarning,
    }

    public interface IConfirmationMessageBoxViewModel : IViewModel
    {
        CancelableEventData CancelableEventData { get; set; }

        string CancelButtonText { get; set; }

        DelegateCommand CancelCommand { get; set; }

        /// <summary>
        /// Receives the ConfirmationResult once the user picks a button; it has the same type as
        /// the callback passed to IConfirmationDialogService.Show.
        /// </summary>
        Action<ConfirmationResult> ConfirmationResultAction { get; set; }

        ConfirmationType ConfirmationType { get; set; }

        string ConfirmButtonText { get; set; }

        DelegateCommand ConfirmCommand { get; set; }

        /// <summary>
        /// Content, Details and Description hold the three kinds of body the Show overloads accept:
        /// namespace providers, detail lines and a description string.
        /// </summary>
        ObservableCollection<INamespaceProvider> Content { get; set; }

        string Description { get; set; }

        ObservableCollection<string> Details { get; set; }

        string DiscardButtonText { get; set; }

        DelegateCommand DiscardCommand { get; set; }

        bool IsError { get; set; }

        string Message { get; set; }
    }
}
