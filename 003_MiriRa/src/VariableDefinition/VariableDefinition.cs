/*
 * Builds and manages a variable definition: construction with validation, cloning into an editable
 * copy, tracking assignment originators for local variables, equality, hashing and display text.
 * The constructor routes every value through the property setters defined alongside, so their
 * guards and notifications apply from the start. Clone and the assignment-originator methods wrap
 * their work in a try block that logs the failure with context and rethrows it unchanged.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Renravel.Common;
using Renravel.Common.Identifiers;
using Renravel.Common.Utility;
using MiriRa.Common;
using MiriRa.TypeDefinition;

namespace MiriRa.VariableDefinition
{
    public partial class VariableDefinition : IVariableDefinition
    {
        #region Constructors - action  

        /// <summary>
        /// Assignment order matters: Classification is set after MemberName and VariableType, while
        /// it is still None, so passing Locked does not trip the Locked guards in those setters.
        /// The list is created first because OriginatorReferenceCount and the originator methods
        /// read it.
        /// </summary>
        public VariableDefinition(string name, ITypeDefinition dataType, VariableType variableType,
            VariableClassificationType classification = VariableClassificationType.None, Identifier variableDefinitionId = null)
        {
            Guard.EmptyArgument(name, "name");
            Guard.NullArgument(dataType, "dataType");

            // initialize collections
            AssignmentOriginators = new List<object>();

            // other properties
            DataType = dataType;
            MemberName = name;
            VariableType = variableType;
            Classification = classification;
            Id = variableDefinitionId ?? GuidIdentifier.NewGuid;
        }

        #endregion

        #region ICloneable

        /// <summary>
        /// Id is passed through, so the clone shares the source's identifier and, with the same
        /// fields copied, compares equal to it. The originator list is a new copy, so later
        /// registrations on one side do not reach the other, and IsImmutable is forced false so a
        /// clone of an immutable variable can be edited.
        /// </summary>
        public virtual object Clone()
        {
            try
            {
                return new VariableDefinition(MemberName, DataType, VariableType, Classification, Id)
                {
                    // copy existing assignment originators, possibly making dependencies weak
                    OriginatorEntity = OriginatorEntity,
                    AssignmentOriginators = new List<object>(AssignmentOriginators),

                    // set instance specific markers
                    IsImmutable = false,
                    IsOptional = IsOptional,
                    IsClone = true,
                    SendUiParameters = SendUiParameters,
                };
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "cloning variable [{0}]", this);
                throw;
            }
        }

        #endregion

        #region Assignment originators

        /// <summary>
        /// Refuses immutable variables, types other than Local, and an originator already in the
        /// list as judged by its Equals, so each originator is held at most once.
        /// </summary>
        public void RegisterAssignmentOrigin(object originator)
        {
            try
            {
                // verify
                Guard.State(IsImmutable, () => "Cannot modify immutable variable " + this);
                Guard.State(VariableType, type => type != VariableType.Local, "Assignment originators only apply to local variables.");
                Guard.State(AssignmentOriginators, originators => originators.Contains(originator), "The given originator already exists");
                // store
                AssignmentOriginators.Add(originator);
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "registering object of type [{0}] as assignment originator of variable [{1}]", originator, this);
                throw;
            }
        }

        /// <summary>
        /// Unregistering an originator that is not in the list leaves the list unchanged, since
        /// List.Remove then just returns false.
        /// </summary>
        public void UnRegisterAssignmentOrigin(object originator)
        {
            try
            {
                // verify
                Guard.State(IsImmutable, () => "Cannot modify immutable variable " + this);
                Guard.State(VariableType, type => type != VariableType.Local, "Assignment originators only apply to local variables.");

                // store
                AssignmentOriginators.Remove(originator);
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "unregistering object of type [{0}] as assignment originator variable [{1}]", originator, this);
                throw;
            }
        }

        public bool OriginatesFrom(object originator)
        {
            try
            {
                return AssignmentOriginators.Contains(originator);
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "determining whether variable [{0}] originates from specified object of type [{1}]", this, originator);
                throw;
            }
        }

        #endregion

        #region IEquatable<Identifier>

        /// <summary>
        /// Compares only identifiers, unlike the object override below, which ignores Id.
        /// </summary>
        public bool Equals(IIdentifierProvider other)
        {
            return object.Equals(Id, other.Id);
        }

        #endregion

        #region System

        public override bool Equals(object other)
        {
            if (other == null) return false;
            if (this == other) return true;
            var otherReference = other as VariableDefinition;
            // The VariableDefinition-typed argument selects the protected field-by-field overload
            // over the IIdentifierProvider one.
            return otherReference != null && Equals(otherReference);
        }

        /// <summary>
        /// Combines the same five fields that the protected Equals compares, multiplying by 397 and
        /// xoring in each one; unchecked lets the product wrap instead of throwing in a checked
        /// context.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                int result = (int)VariableType;
                result = (result * 397) ^ (DataType != null ? DataType.GetHashCode() : 0);
                result = (result * 397) ^ Classification.GetHashCode();
                result = (result * 397) ^ (MemberName != null ? MemberName.GetHashCode() : 0);
                result = (result * 397) ^ (OriginatorEntity != null ? OriginatorEntity.GetHashCode() : 0);
                return result;
            }
        }

        public override string ToString()
        {
            // The placeholders are reordered: a Local variable named total prints as "Name:
            // Local.total, DataType: " followed by its type's name.
            return string.Format("Name: {2}.{0}, DataType: {1}", MemberName, DataType.IfNotNull(dt => dt.Name), VariableType);
        }

        protected bool Equals(VariableDefinition other)
        {
            return VariableType == other.VariableType && object.Equals(DataType, other.DataType) && Classification.Equals(other.Classification) && string.Equals(MemberName, other.MemberName) && object.Equals(OriginatorEntity, other.OriginatorEntity);
        }

        #endregion
    }
}
