/*
 * Defines a connector that delivers TextChangedConnectorEventArgs to a view-model handler, and the
 * immutable argument type that pairs the text before and after a change.
 */
using System;
using System.Diagnostics;

namespace EvneVex.UI.Behaviors
{
    public class TextChangedEventConnector : ViewEventConnector<TextChangedConnectorEventArgs>
    {
        public TextChangedEventConnector(Action<TextChangedConnectorEventArgs> executeHandler)
            : base(executeHandler) { }
    }

    /// <summary>
    /// In debugger views this shows both texts, for example Old = ab, New = abc.
    /// </summary>
    [DebuggerDisplay("Old = {OldText}, New = {NewText}")]
    public class TextChangedConnectorEventArgs
    {
        public TextChangedConnectorEventArgs(string oldText,
                                             string newText)
        {
            this.OldText = oldText;
            this.NewText = newText;
        }

        public string OldText { get; }
        public string NewText { get; }
    }
}
