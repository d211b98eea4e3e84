/*
 * Serializable enum of time span units. Days is declared first, so it is the default value.
 */
#region

using System;

#endregion

namespace MiriRa.Expression
{
    [Serializable]
    public enum TimespanType
    {
        Days,
        Months,
        Years,
        Hours,
        Minutes,
        Seconds,
        Milliseconds
    }
}
