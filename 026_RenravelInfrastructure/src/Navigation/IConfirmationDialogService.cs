/*
 * Contract for raising a confirmation prompt: each Show overload takes a ConfirmationType and a
 * message, then a description, namespace providers or detail lines, and most also take a callback
 * that receives the ConfirmationResult.
 */
using System.Collections.Generic;

using Renravel.Infrastructure.UserInterface;
using MiriRa.Common;

namespace Renravel.Infrastructure.Navigation
{
    public interface IConfirmationDialogService 
    {
        void Show(ConfirmationType confirmationType, string message, string description);

        void Show(
            ConfirmationType confirmationType, 
            string message, 
            string description, 
            System.Action<ConfirmationResult> confirmationResultAction);

        /// <summary>
        /// The extra flag asks that the UI stay frozen until the user picks a choice.
        /// </summary>
        void Show(
            ConfirmationType confirmationType,
            string message,
            string description,            
            System.Action<ConfirmationResult> confirmationResultAction, 
            bool freezeUiUntilUserSelectsChoice);

        void Show(
            ConfirmationType confirmationType, 
            string message, 
            List<INamespaceProvider> namespaceProviders,
            System.Action<ConfirmationResult> confirmationResultAction);

        /// <summary>
        /// The flag defaults to false, so a four-argument call with a string list binds here.
        /// </summary>
        void Show(
            ConfirmationType confirmationType,
            string message,
            List<string> details,            
            System.Action<ConfirmationResult> confirmationResultAction, 
            bool freezeUiUntilUserSelectsChoice = false);
    }
}
