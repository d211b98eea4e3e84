using System;
using System.ComponentModel;
using System.Diagnostics;


using Renravel.Common;
using Renravel.Common.Utility;

using PropertyChanged;

namespace MiriRa.View
{
    /// <summary>
    /// A display option value reference for display fields.  Used when a display path is
    /// specified in the modeling process.
    /// </summary>
    [DebuggerDisplay("{" + nameof(DisplayName) + "}")]
    public class ViewElementDisplayFieldOption : INotifyPropertyChanged, ICloneable
    {
        /// <summary>
        /// The name of the option.
        /// </summary>
        public string DisplayName { get; private set; }

        /// <summary>
        /// The value of the option.
        /// </summary>
        public string Value { get; private set; }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="displayName">The name of the option as it is displayed to the user.</param>
        /// <param name="value">The value for the specified option.</param>
        public ViewElementDisplayFieldOption(string displayName, string value)
        {
            // Only the display name is checked; a null value is allowed, and Equals, GetHashCode
            // and ToString all cope with it.
            Guard.NullArgument(displayName, nameof(displayName));

            DisplayName = displayName;
            Value = value;
        }

        /// <inheritdoc />
        public object Clone()
        {
            try
            {
                // Both members are immutable strings, so a new instance with the same name and
                // value is a full copy.
                return new ViewElementDisplayFieldOption(DisplayName, Value);
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "cloning [{0}]", this);
                throw;
            }
        }

        /// <inheritdoc />
        public override string ToString()
        {
            // This returns the stored value rather than the display name, so text built from the
            // option shows the value and may be null.
            return Value;
        }

        /// <inheritdoc />
        public override bool Equals(object viewFieldEditorOption)
        {
            if (viewFieldEditorOption == null)
            {
                return false;
            }

            // A non-option argument, including a subclass typed only as object, is handled by the
            // pattern test, which yields false for anything that is not this type.
            return ReferenceEquals(this, viewFieldEditorOption) || viewFieldEditorOption is ViewElementDisplayFieldOption other && Equals(other);
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            // The display name is never null after construction, so only the value needs a null
            // check. For example, a null value contributes 0 and the hash is the name's hash times
            // 397.
            return DisplayName.GetHashCode() * 397 ^ (Value == null ? 0 : Value.GetHashCode());
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Determines whether the given option has the same display name and value as this one.
        /// </summary>
        private bool Equals(ViewElementDisplayFieldOption other)
        {
            return string.Equals(DisplayName, other.DisplayName) && string.Equals(Value, other.Value);
        }
    }
}
