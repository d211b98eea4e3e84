/*
 * Serializable enum that classifies literals. None comes first, so it is the default value.
 */
#region

using System;

#endregion

namespace MiriRa.Expression
{
    [Serializable]
    public enum LiteralExpressionKind
    {
        None,
        Number
    }
}
