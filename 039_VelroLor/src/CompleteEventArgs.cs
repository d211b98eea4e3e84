using System;

namespace VelroLor
{
    /// <summary>
    /// Raised when the engine has finished applying, with whether a restart is needed.
    /// </summary>
    public class CompleteEventArgs : EventArgs
    {
        public CompleteEventArgs(bool restartRequired) => RestartRequired = restartRequired;

        public bool RestartRequired { get; }
    }
}
