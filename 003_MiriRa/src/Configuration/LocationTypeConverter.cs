using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;

using Renravel.Common;
using Renravel.Common.Configuration;

namespace MiriRa.Configuration
{
    /// <summary>
    /// Lets the configuration system read the "type" attribute text as a LocationType value.
    /// </summary>
    public class LocationTypeConverter : TypeConverter 
    {
        #region methods

        /// <summary>
        /// Determines whether this converter can convert an object of the given type to the type of this converter, using the specified context.
        /// </summary>
        /// <returns>
        /// true if this converter can perform the conversion; otherwise, false.
        /// </returns>
        /// <param name="context">An <see cref="T:System.ComponentModel.ITypeDescriptorContext"/> that provides a format context.</param>
        /// <param name="sourceType">A <see cref="T:System.Type"/> that represents the type you want to convert from.</param>
        [DebuggerStepThrough]
		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType) {
            try {
                // Configuration attributes always arrive as strings, so string is the one source
                // type handled here; others defer to the base converter.
                if (sourceType == typeof(string)) {
                    return true;
                }

                return base.CanConvertFrom(context, sourceType);
            }
            catch (Exception exc) {
                ExceptionLogger.LogException(exc, "converting location type");
                throw;
            }
        }

        [DebuggerStepThrough]
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value) {
            try {
                // A null value gives null rather than a LocationType, leaving the caller to handle
                // a missing value.
                if (value is null) {
                    return null;
               }

               // Text that is not a LocationType name makes ToEnum fail; the error is logged with
               // the offending value and rethrown, so loading stops.
               return Convert.ToString(value).ToEnum<LocationType>();
            }
            catch (Exception exc) {
                ExceptionLogger.LogException(exc, "converting to location from object of type [{0}]", value);
                throw;
            }
        }

        #endregion methods


    }

}
