namespace VelroLor.DataMaintenance.Interface
{
    /// <summary>
    /// Describes how a column links to other records. The explicit numbers are fixed values.
    /// </summary>
    public enum RelationType
    {
        /// <summary>
        /// Represents an enumerated type that exists as part of the description of a record.
        /// The values of this type (word or numeric) must be stored in the description of the column - this
        /// potentially affects the maximum size of the description of an enumeration.
        /// </summary>
        Enumeration = 0,
        /// <summary>
        /// Represents a child relationship with another record contained within the current record.  When
        /// the "child" record has no corresponding data then nothing is stored. Otherwise, include the identity
        /// of the child record within the current record, which allows navigation thereto.
        /// </summary>
        Child = 1,
        /// <summary>
        /// Represents a derived child relationship with another record contained within the current record.  When
        /// the "child" record has no corresponding data then nothing is stored. Otherwise, include the identity
        /// of the child record and the identity of the parent's derived type within the current record, which allows navigation thereto.
        /// </summary>
        DerivedChild = 2,
        /// <summary>
        /// Represents a many-to-one relationship; where many child records refer to the current record to
        /// provide the "many" side of the relationship.
        /// </summary>
        ChildList = 3,
        /// <summary>
        /// No description is given in the code for Entity and EntityList.
        /// </summary>
        Entity = 4,
        EntityList = 5,
    }
}
