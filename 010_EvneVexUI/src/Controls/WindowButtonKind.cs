/*
 * Lists the kinds of window caption button; Custom is 0 and therefore the default value.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;

namespace EvneVex.UI.Controls
{
    public enum WindowButtonKind
    {
        Custom,
        Close,
        Help,
        Minimize,
        Maximize
    }
}
