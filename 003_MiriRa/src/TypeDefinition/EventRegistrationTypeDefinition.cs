namespace MiriRa.TypeDefinition
{
    using System;
    using System.Collections.Generic;
    using Common;
    using Renravel.Common.Identifiers;
    using Expression;

    /// <summary>
    /// Definition of the Event registration type.
    /// </summary>
    public class EventRegistrationTypeDefinition : BuiltInTypeDefinition
    {
        public EventRegistrationTypeDefinition()
            : base("EventRegistration", TypeId)
        {
        }

        /// <summary>
        /// The type id.
        /// </summary>
        private static readonly Identifier TypeId = new GuidIdentifier(Guid.Parse("4ef8cfa2-f274-4cef-86bd-810ae09ed5ca"));

        /// <summary>
        /// Gets the type initializer mode used to determine how to initialize this type.
        /// </summary>
        /// <value>The type initializer mode.</value>
        public override TypeInitializationMode TypeInitializationMode => TypeInitializationMode.NotInitializable;

        /// <summary>
        /// Gets a value indicating whether the type definition shall be declarable.
        /// </summary>
        /// <value>
        /// <c>True</c>, if this instance is declarable, <c>false</c> otherwise.
        /// </value>
        public override bool IsDeclarable => false;

        /// <summary>
        /// Gets the initialization members used to create a staging type for this built-in type.
        /// </summary>
        /// <returns>A collection of members used to initialize this type</returns>
        protected override IEnumerable<IBasicVariableDefinition> GetInitializationMembers()
        {
            // Event registrations carry no members, so the staging type built from this list has
            // none; together with NotInitializable this keeps the type from ever being constructed
            // with data.
            yield break;
        }
    }
}
