/*
 * Represents a tag as a name and tag type, fixed in the constructor and exposed through get-only
 * properties. Equality, hashing and cloning all use just these two values, so a clone equals its
 * source.
 */
namespace MiriRa.Taxonomy
{
    using System;
    using System.ComponentModel;
    using MiriRa.Entity;
    using PropertyChanged;
   
    public class Tag : IEntityDataItem, INotifyPropertyChanged, ICloneable
    {      
        public event PropertyChangedEventHandler PropertyChanged;

        // Constructor
        public Tag(string tagName, TagType tagType)
        {
            this.TagName = tagName;
            this.TagType = tagType;
        }

        #region Properties

        public string TagName { get; }

        public TagType TagType { get; }

        #endregion

        [SuppressPropertyChangedWarnings]
        public object Clone()
        {
            try
            {
                // Any failure here is logged with this tag's text and then rethrown.
                return new Tag(this.TagName, this.TagType);
            }
            catch (Exception exception)
            {
                Renravel.Common.ExceptionLogger.LogException(exception, "creating clone of tag [{0}]", this);
                throw;
            }
            
        }

        #region Equality

        [SuppressPropertyChangedWarnings]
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

            var otherTag = other as Tag;
            // The as cast also accepts subclasses, so only name and type decide equality, not the
            // runtime type.
            return otherTag != null && this.Equals(otherTag);

        }

        [SuppressPropertyChangedWarnings]
        public override int GetHashCode()
        {
            // Unchecked lets the multiply by 397 wrap instead of throwing; a null name counts as
            // 0, so a null name with type value 2 hashes to 0 ^ 2 = 2.
            unchecked
            {
                // ReSharper disable once NonReadonlyMemberInGetHashCode
                return ((this.TagName != null ? this.TagName.GetHashCode() : 0) * 397) ^ (int)this.TagType;
            }
        }

        #endregion

        [SuppressPropertyChangedWarnings]
        public override string ToString()
        {
            return string.Format("TagName: {0}, TagType: {1}", this.TagName, this.TagType);
        }

        #region Private Helpers

        [SuppressPropertyChangedWarnings]
        // ReSharper disable once ParameterHidesMember
        protected bool Equals(Tag other)
        {
            // Names compare ordinally and case-sensitively, and two null names match; other must
            // be non-null, which the object overload ensures.
            return string.Equals(this.TagName, other.TagName) && this.TagType == other.TagType;
        }

        #endregion
    }
}
