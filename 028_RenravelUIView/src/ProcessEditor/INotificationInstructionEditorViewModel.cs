/*
 * Declares the notification instruction editor, with a transition picked from a read-only list, a
 * title and message, an icon id and name, and a duration.
 */
namespace Renravel.UI.View.ProcessEditor
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Renravel.Infrastructure.Composition;
    using MiriRa.Expression;

    /// <summary>
    /// Defines the view model for the notification instruction editor
    /// </summary>
    public interface INotificationInstructionEditorViewModel : IPageInstructionEditorViewModel
    {
        string Transition { get; set; }
        List<string> Transitions { get; }
        string NotificationTitle { get; set; }
        string SelectedIconId { get; set; }
        string SelectedIconName { get; set; }
        string NotificationMessage { get; set; }
        /// <summary>
        /// Held as a string, not as a number or a TimeSpan.
        /// </summary>
        string Duration { get; set; }
    }
}
