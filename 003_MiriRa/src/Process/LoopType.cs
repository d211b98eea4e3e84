/*
 * Kinds of loop a repeat instruction can use.
 */
using Renravel.Common.Attribute;

namespace MiriRa.Process
{
    public enum LoopType
    {
        [FriendlyName("Over each item in")]
        ForEach,

        [FriendlyName("While")]
        While,
        /// <summary>
        /// The explicit values 2 and 3 continue the implicit 0 and 1 above; neither member has a
        /// friendly name.
        /// </summary>
        Enumerated = 2,
        ForeachLoop = 3
    }
}
