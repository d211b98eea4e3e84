/*
 * Records a default value for a control's Text property together with a flag that says whether the
 * default was set explicitly. PropertyName is fixed, so only DefaultValue and IsExplicit change.
 * Clone copies both of these into a new instance. The constructor does not check for null.
 */
using System;
using System.ComponentModel;
using Renravel.Common;

namespace MiriRa.View
{
    public class ViewElementDisplayFieldPropertyDefaultValue : ICloneable
    {
        private string _defaultValue;

        private bool _isExplicit;

        /// <summary>
        /// Computed on each read and never stored, so every instance and clone reports the same
        /// name.
        /// </summary>
        public string PropertyName => "Text";

        public string DefaultValue
        {
            get
            {
                return _defaultValue;
            }
            set
            {
                _defaultValue = value;
            }
        }

        public bool IsExplicit
        {
            get
            {
                return _isExplicit;
            }
            set
            {
                _isExplicit = value;
            }
        }

        public ViewElementDisplayFieldPropertyDefaultValue(string defaultValue)
        {
            DefaultValue = defaultValue;
        }

        public object Clone()
        {
            try
            {
                // IsExplicit is not a constructor argument, so the initializer has to copy it or
                // the clone would fall back to false.
                return new ViewElementDisplayFieldPropertyDefaultValue(DefaultValue)
                {
                    IsExplicit = IsExplicit
                };
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "performing operation [Clone] in [{0}]", GetType().Name);
                throw;
            }
        }

        public override string ToString()
        {
            return $"PropertyName: {PropertyName}, DefaultValue: {DefaultValue}";
        }
    }
}
