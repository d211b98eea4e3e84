namespace VelroLor.Core.Utility
{
    using global::System;
    using global::System.Configuration;

    /// <summary>
    /// The system configuration.
    /// </summary>
    public class SystemConfiguration
    {
        #region Static Fields

        /// <summary>
        /// The _instance
        /// </summary>
        private static SystemConfiguration _instance;

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the instance.
        /// </summary>
        /// <value>
        /// The instance.
        /// </value>
        public static SystemConfiguration Instance
        {
            get
            {
                return _instance;
            }

            private set
            {
                _instance = value;
            }
        }

        #endregion

        #region Static Constructors

        /// <summary>
        /// Initializes static members of the <see cref="SystemConfiguration"/> class.
        /// </summary>
        static SystemConfiguration()
        {
            // The static constructor creates the single shared instance before any member of the
            // type is used.
            Instance = new SystemConfiguration();
        }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Gets the setting string.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns>
        /// A string.
        /// </returns>
        /// <exception cref="System.ArgumentNullException">name for application setting</exception>
        public string GetSettingString(string name)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name for application setting");
            }

            // A missing key returns null. The typed getters rely on that null to pick their
            // default value.
            return ConfigurationManager.AppSettings[name];
        }

        /// <summary>
        /// Gets the setting integer.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns>
        /// An int.
        /// </returns>
        public int GetSettingInteger(string name)
        {
            // A missing setting gives 0. A setting that is present but not an integer still
            // throws.
            return this.GetSettingInteger(name, /*defaultValue: */ 0);
        }

        /// <summary>
        /// Gets the setting integer.
        /// </summary>
        /// <param name="name">
        /// The name.
        /// </param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns>
        /// An int.
        /// </returns>
        /// <exception cref="System.ArgumentNullException">name for application setting.</exception>
        /// <exception cref="InvalidOperationException">Value {ApplicationSettingString} is not an integer.</exception>
        public int GetSettingInteger(string name, int defaultValue)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name for application setting");
            }

            var applicationSettingsString = this.GetSettingString(/*name: */ name);
            int parsedValue;
            // Only an absent key falls back to the default. An empty value is present and fails to
            // parse, so it throws.
            if (applicationSettingsString == null)
            {
                parsedValue = defaultValue;
            }
            else if (int.TryParse(applicationSettingsString, out parsedValue) == false)
            {
                throw new InvalidOperationException(string.Format("Value {0} is not an integer.", applicationSettingsString));
            }

            return parsedValue;
        }

        /// <summary>
        /// Gets the setting decimal.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns>
        /// A decimal.
        /// </returns>
        public decimal GetSettingDecimal(string name)
        {
            return this.GetSettingDecimal(name, /*defaultValue: */ default(decimal));
        }

        /// <summary>
        /// Gets the setting decimal.
        /// </summary>
        /// <param name="name">
        /// The name.
        /// </param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns>
        /// A decimal.
        /// </returns>
        /// <exception cref="System.ArgumentNullException">name for application setting.</exception>
        public decimal GetSettingDecimal(string name, decimal defaultValue)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name for application setting");
            }

            var applicationSettingsString = this.GetSettingString(/*name: */ name);
            decimal parsedValue;
            if (applicationSettingsString == null)
            {
                parsedValue = defaultValue;
            }
            else if (decimal.TryParse(applicationSettingsString, out parsedValue) == false)
            {
                throw new InvalidOperationException(string.Format("Value {0} is not a decimal.", applicationSettingsString));
            }

            return parsedValue;
        }

        /// <summary>
        /// Gets the system date.
        /// </summary>
        /// <returns>
        /// A DateTime.
        /// </returns>
        public DateTime GetSystemDate()
        {
            // This returns local machine time. SystemDate captures it only once.
            return DateTime.Now;
        }

        /// <summary>
        /// Gets the setting date time.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns>
        /// A DateTime.
        /// </returns>
        public DateTime GetSettingDateTime(string name)
        {
            return this.GetSettingDateTime(name, /*defaultValue: */ default(DateTime));
        }

        /// <summary>
        /// Gets the setting date time.
        /// </summary>
        /// <param name="name">
        /// The name.
        /// </param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns>
        /// A DateTime.
        /// </returns>
        /// <exception cref="System.ArgumentNullException">name for application setting.</exception>
        public DateTime GetSettingDateTime(string name, DateTime defaultValue)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name for application setting");
            }

            var applicationSettingsString = this.GetSettingString(/*name: */ name);
            DateTime parsedValue;
            if (applicationSettingsString == null)
            {
                parsedValue = defaultValue;
            }
            else if (DateTime.TryParse(applicationSettingsString, out parsedValue) == false)
            {
                throw new InvalidOperationException(string.Format("Value {0} is not a date time.", applicationSettingsString));
            }

            return parsedValue;
        }

        /// <summary>
        /// Gets the setting boolean.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns>
        /// A bool.
        /// </returns>
        public bool GetSettingBoolean(string name)
        {
            return this.GetSettingBoolean(name, /*defaultValue: */ default(bool));
        }

        /// <summary>
        /// Gets the setting boolean.
        /// </summary>
        /// <param name="name">
        /// The name.
        /// </param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns>
        /// A bool.
        /// </returns>
        /// <exception cref="System.ArgumentNullException">name for application setting.</exception>
        public bool GetSettingBoolean(string name, bool defaultValue)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name for application setting");
            }

            var applicationSettingsString = this.GetSettingString(/*name: */ name);
            bool parsedValue;
            if (applicationSettingsString == null)
            {
                parsedValue = defaultValue;
            }
            else if (bool.TryParse(applicationSettingsString, out parsedValue) == false)
            {
                throw new InvalidOperationException(string.Format("Value {0} is not a boolean.", applicationSettingsString));
            }

            return parsedValue;
        }

        /// <summary>
        /// Gets the configuration section.
        /// </summary>
        /// <param name="section">The section.</param>
        /// <returns>
        /// An object.
        /// </returns>
        public object GetConfigurationSection(string section)
        {
            // This returns null when the section is not declared. The caller must cast the result
            // to the section's type.
            return ConfigurationManager.GetSection(section);
        }
        #endregion
    }
}
