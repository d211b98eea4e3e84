using System;

namespace Debugging
{
    /// <summary>
    /// Attached to worker event args.
    /// </summary>
    public class AttachedToWorkerEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the runtime checksum.
        /// </summary>
        public string RuntimeChecksum { get; private set; }

        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="T:Debugging.AttachedToWorkerEventArgs"/> class.
        /// </summary>
        public AttachedToWorkerEventArgs(string runtimeChecksum)
        {
            // Set only here, so handlers of the attach event see the checksum taken from the
            // attach response.
            this.RuntimeChecksum = runtimeChecksum;
        }
    }
}
