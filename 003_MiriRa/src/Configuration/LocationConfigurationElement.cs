/*
 * Maps one location entry of the configuration file, with its type, name, local project path,
 * collection, server URI and server path attributes, onto a LocationSettings object. Each property
 * reads and writes the base element's indexer under its attribute name. The type and serverUri
 * attributes are parsed from text by type converters. ToLocationSettings copies the values across,
 * turns empty optional strings into null and resolves the local project path, logging and
 * rethrowing any failure.
 */
using System;
using System.ComponentModel;
using System.Configuration;
using System.Diagnostics;

using Renravel.Common;
using Renravel.Common.Configuration;
using Renravel.Common.Utility;


namespace MiriRa.Configuration
{
    public class LocationConfigurationElement : ConfigurationElement 
    {

        #region Properties

        /// <summary>
        /// The attribute text becomes the enum through LocationTypeConverter, which accepts strings
        /// and parses them with ToEnum.
        /// </summary>
        [ConfigurationProperty("type", IsRequired = true)]
        [TypeConverter(typeof(LocationTypeConverter))]
        public LocationType LocationType {
            [DebuggerStepThrough]
            get => (LocationType)this["type"];

            [DebuggerStepThrough]
            set => this["type"] = value;
        }


        [ConfigurationProperty("name", IsRequired = true)]
        public string Name {
            [DebuggerStepThrough]
            get => (string)this["name"];

            [DebuggerStepThrough]
            set => this["name"] = value;
        }


        [ConfigurationProperty("localProjectPath", IsRequired = false)]
        public string LocalProjectPath {
            [DebuggerStepThrough]
            get => (string)this["localProjectPath"];

            [DebuggerStepThrough]
            set => this["localProjectPath"] = value;
        }


        [ConfigurationProperty("collection", IsRequired = false)]
        public string CollectionName {
            [DebuggerStepThrough]
            get => (string)this["collection"];

            [DebuggerStepThrough]
            set => this["collection"] = value;
        }

        /// <summary>
        /// UriTypeConverter parses the attribute text into a Uri before the getter casts it.
        /// </summary>
        [ConfigurationProperty("serverUri", IsRequired = false)]
        [TypeConverter(typeof(UriTypeConverter))]
        public Uri ServerUri {
            [DebuggerStepThrough]
            get => (Uri)this["serverUri"];

            [DebuggerStepThrough]
            set => this["serverUri"] = value;
        }


        [ConfigurationProperty("path", IsRequired = false)]
        public string BaseServerPath {
            [DebuggerStepThrough]
            get => (string)this["path"];

            [DebuggerStepThrough]
            set => this["path"] = value;
        }

        #endregion Properties

        #region Methods

        [DebuggerStepThrough]
        public LocationSettings ToLocationSettings() {
            try {
                // Optional strings that IsEmpty reports as empty are stored as null, so consumers
                // need only a null check. ServerUri is copied as read. Only a non-empty local path
                // is passed to ResolvePath.
                return new LocationSettings(LocationType, Name) {
                    CollectionName = CollectionName.IsEmpty() ? null : CollectionName,
                    ServerUri = ServerUri,
                    BaseServerPath = BaseServerPath.IsEmpty() ? null : BaseServerPath,
                    LocalProjectPath = LocalProjectPath.IsEmpty() ? null : FileSystemUtil.ResolvePath(LocalProjectPath)
                };
            }
            catch (Exception ex) {
                // The bare throw rethrows the same exception with its stack trace after logging.
                ExceptionLogger.LogException(ex, "creating location settings from location configuration");
                throw;
            }
        }

        #endregion Methods
    }

}
