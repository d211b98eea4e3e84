using System;
using System.ComponentModel;
using Renravel.Common.Identifiers;

namespace Renravel.Common.Configuration
{
    /// <summary>
    /// Web configuration parameter tied to the view element that uses it; IsValueRequired marks
    /// parameters that need a value supplied for the environment.
    /// </summary>
    public class EnvironmentWebConfigParameter : ICloneable, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        ///     Gets or sets the name of the parameter.
        /// </summary>
        /// <value>
        ///     The name of the parameter.
        /// </value>
        public string ParameterName { get; set; }

        /// <summary>
        ///     Gets or sets the parameter value.
        /// </summary>
        /// <value>
        ///     The parameter value.
        /// </value>
        public string ParameterValue { get; set; }

        /// <summary>
        ///     Gets or sets the name of the used by view element.
        /// </summary>
        /// <value>
        ///     The name of the used by view element.
        /// </value>
        public string UsedByViewElementName { get; set; }

        /// <summary>
        ///     Gets or sets the used by view element identifier.
        /// </summary>
        /// <value>
        ///     The used by view element identifier.
        /// </value>
        public Identifier UsedByViewElementId { get; set; }

        /// <summary>
        ///     Gets or sets a value indicating whether this instance is value required.
        /// </summary>
        /// <value>
        ///     <c>true</c> if this instance is value required; otherwise, <c>false</c>.
        /// </value>
        public bool IsValueRequired { get; set; }

        /// <summary>
        ///     Initializes a new instance of the <see cref="EnvironmentWebConfigParameter" /> class.
        /// </summary>
        /// <param name="parameterName">Name of the parameter.</param>
        /// <param name="parameterValue">The parameter value.</param>
        /// <param name="usedByViewElementName">Name of the used by view element.</param>
        /// <param name="usedByViewElementId">The id of the used by view element.</param>
        /// <param name="isValueRequired">if set to <c>true</c> [is value required].</param>
        public EnvironmentWebConfigParameter(string parameterName, string parameterValue,
                                             string usedByViewElementName, Identifier usedByViewElementId,
                                             bool isValueRequired)
        {
            // Values are stored exactly as passed with no checks, so a required parameter can be
            // created with an empty or null value; enforcing IsValueRequired is left to the
            // caller.
            ParameterName = parameterName;
            ParameterValue = parameterValue;
            UsedByViewElementName = usedByViewElementName;
            UsedByViewElementId = usedByViewElementId;
            IsValueRequired = isValueRequired;
        }

        /// <summary>
        ///     Creates a new object that is a copy of the current instance.
        ///     All event handlers in the clone will be set to null;
        /// </summary>
        /// <returns>
        ///     A new object that is a copy of this instance.
        /// </returns>
        public object Clone()
        {
            // The clone is shallow: strings and the flag are copied, while UsedByViewElementId
            // refers to the same Identifier object as the original.
            EnvironmentWebConfigParameter clone = (EnvironmentWebConfigParameter) MemberwiseClone();
            // Without this reset, handlers bound to the original would also fire for changes made
            // to the clone.
            clone.PropertyChanged = null;
            return clone;
        }
    }
}
