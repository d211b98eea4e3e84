/*
 * Represents a place where projects are kept, identified by a location type, a name, an optional
 * group and a local project path. FromLocationSettings builds the matching instance from
 * configuration and switches to the TfsLocationDco subtype for Team Foundation Server. Equality
 * and hashing both use these same four values, so instances with matching values count as equal in
 * collections.
 */
namespace Renravel.Dal.Interface.DataCarrier.Project
{
    using System.ComponentModel;

    using Renravel.Common;
    using Renravel.Common.Configuration;
    using Renravel.Common.Utility;

    public class LocationDco : INotifyPropertyChanged
    {
        #region Fields

        private LocationType locationType;

        private string name;

        private string group;

        private string localProjectPath;

        #endregion

        #region Public Properties

        public LocationType LocationType
        {
            get { return this.locationType; }
            private set { this.locationType = value; }
        }

        public string Name
        {
            get
            {
                return this.name;
            }

            private set
            {
                this.name = value;
            }
        }

        public string Group
        {
            get { return this.group; }
            set { this.group = value; }
        }

        public string LocalProjectPath
        {
            get { return this.localProjectPath; }
            set { this.localProjectPath = value; }
        }

        #endregion

        #region Public Events

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Constructors and Destructors

        public LocationDco(LocationType locationType, string name)
        {
            this.Init(locationType, name, null);
        }

        public LocationDco(LocationType locationType, string name, string group)
        {
            this.Init(locationType, name, group);
        }

        /// <summary>
        /// Resolves LocalProjectPath through FileSystemUtil.ResolvePath only when it is set, and
        /// passes null through. Group is not taken from the settings and stays null. Any location
        /// type other than the two handled here throws ArgumentException.
        /// </summary>
        public static LocationDco FromLocationSettings(LocationSettings locationSettings)
        {
            Guard.NullArgument(locationSettings);

            if (locationSettings.LocationType == LocationType.TeamFoundationServer)
            {
                return new TfsLocationDco(locationSettings.LocationType, locationSettings.Name)
                {
                    LocalProjectPath = locationSettings.LocalProjectPath == null ? null : FileSystemUtil.ResolvePath(locationSettings.LocalProjectPath),
                    CollectionName = locationSettings.CollectionName,
                    BaseServerPath = locationSettings.BaseServerPath,
                    ServerUri = locationSettings.ServerUri
                };
            }
            else if (locationSettings.LocationType == LocationType.LocalFileSystem)
            {
                return new LocationDco(locationSettings.LocationType, locationSettings.Name)
                {
                    LocalProjectPath = locationSettings.LocalProjectPath == null ? null : FileSystemUtil.ResolvePath(locationSettings.LocalProjectPath),
                };
            }

            throw new System.ArgumentException($"The location type {locationSettings.LocationType} is unsupported.");
        }

        #endregion

        #region Public Methods and Operators

        public override bool Equals(object other)
        {
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // The runtime types must match exactly, so a TfsLocationDco never equals a plain
            // LocationDco, even when the four values are the same.
            if (other.GetType() != this.GetType())
            {
                return false;
            }

            return this.Equals((LocationDco)other);
        }

        public override int GetHashCode()
        {
            // unchecked lets the multiplications wrap on overflow instead of throwing. Each step
            // multiplies by 397 and XORs in the next hash, using 0 for a null string. With all
            // three strings null and a type value of 1, the result is 397 cubed, 62570773.
            unchecked
            {
                // ReSharper disable NonReadonlyMemberInGetHashCode
                int hashCode = (int)this.LocationType;
                hashCode = (hashCode * 397) ^ (this.Name != null ? this.Name.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (this.Group != null ? this.Group.GetHashCode() : 0);
                // Group and LocalProjectPath have public setters. Changing either one after the
                // instance is stored in a hash-based collection changes its hash, and the
                // collection can then no longer find it.
                hashCode = (hashCode * 397) ^ (this.LocalProjectPath != null ? this.LocalProjectPath.GetHashCode() : 0);
                return hashCode;
                // ReSharper restore NonReadonlyMemberInGetHashCode
            }
        }

        public override string ToString()
        {
            return $"Group: {this.Group}, Name: {this.Name}, LocationType: {this.LocationType}";
        }

        #endregion

        #region Methods

        /// <summary>
        /// Expects a non-null argument, which the public Equals guarantees. The static
        /// string.Equals compares ordinally and treats two nulls as equal.
        /// </summary>
        protected bool Equals(LocationDco other)
        {
            return this.LocationType == other.LocationType && string.Equals(this.Name, other.Name) && string.Equals(this.Group, other.Group) && string.Equals(this.LocalProjectPath, other.LocalProjectPath);
        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            // The null-conditional call raises the event only when a handler is attached.
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Both constructors share this; the two-argument form passes a null group.
        /// </summary>
        private void Init(LocationType locationType, string name, string group)
        {
            this.LocationType = locationType;
            this.Name = name;
            this.Group = group;
        }

        #endregion
    }
}
