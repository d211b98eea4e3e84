/*
 * Lets a source pause change notifications; the returned IDisposable suits a using block that
 * bounds the pause.
 */
using System;

namespace EvneVex.UI.Controls
{
    public interface ISuspendableChangeNotification
    {
        IDisposable SuspendChangeNotification();
    }
}
