/*
 * Lists the operators a boolean condition can apply, numbered 0 to 18, and gives each a
 * Description text. Every value is set explicitly, so reordering the members leaves each number
 * unchanged.
 */
#region

using System.ComponentModel;

#endregion

namespace MiriRa.Expression
{
    public enum BooleanOperatorType
    {
        /// <summary>
        /// Zero, so an operator that has not been set reads as None.
        /// </summary>
        [Description("<Not Specified>")] None = 0,
        /// <summary>
        /// The Description text says Is Null while the member is named IsMissing; IsNotMissing
        /// below follows the same pattern.
        /// </summary>
        [Description("Is Null")] IsMissing = 1,
        [Description("Is Not Null")] IsNotMissing = 2,
        [Description("Starts With")] StartsWith = 3,
        [Description("Contains")] Contains = 4,
        [Description("Ends With")] EndsWith = 5,
        [Description("Is Equal To")] IsEqualTo = 6,
        [Description("Is Greater Than")] IsGreaterThan = 7,
        [Description("Is Greater Than Or Equal To")] IsGreaterThanOrEqualTo = 8,
        [Description("Is Not Equal To")] IsNotEqualTo = 9,
        [Description("Is Less Than")] IsLessThan = 10,
        [Description("Is Less Than Or Equal To")] IsLessThanOrEqualTo = 11,
        [Description("Is On Last Item")] IsOnLastItem = 12,
        [Description("Is Not On Last Item")] IsNotOnLastItem = 13,
        [Description("Error Exists")] ErrorsExist = 14,
        [Description("Errors Do Not Exist")] ErrorsDoNotExist = 15,
        [Description("Is Instance Of Type")] IsInstanceOfType = 16,
        [Description("Is Not Instance Of Type")] IsNotInstanceOfType = 17,
        [Description("Is Empty")] IsEmpty = 18,
    }
}
