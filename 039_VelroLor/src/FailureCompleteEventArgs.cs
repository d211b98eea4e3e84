/*
 * Completion data for a failed run: the restart flag plus an error code.
 */
namespace VelroLor
{
    public class FailureCompleteEventArgs : CompleteEventArgs
    {
        public FailureCompleteEventArgs(bool restartRequired, int errorCode) : base(restartRequired) => ErrorCode = errorCode;

        public int ErrorCode { get; }
    }
}
