using System;
using System.Collections.Generic;
using System.ComponentModel;

using Renravel.Common;
using Renravel.Common.Identifiers;
using Renravel.Common.Utility;
using MiriRa.Entity;
using MiriRa.TypeDefinition;

namespace MiriRa.VariableDefinition
{
    /// <summary>
    /// Wraps one member of a root variable. Most settings are read from and written to the member
    /// variable itself, so writes through this wrapper are shared by anyone holding that member.
    /// Only VariableType, IsImmutable, IsClone and Id are stored here.
    /// </summary>
    public class VariableMemberDefinition : IVariableMemberDefinition, IIdentifierProvider, INotifyPropertyChanged
    {
        private readonly IVariableDefinition _memberVariable;

        private readonly IVariableDefinition _rootVariable;

        private readonly string _variableId;
        private bool _isClone;
        private bool _isImmutable;

        private VariableType _variableType;

        private Identifier _id;

        /// <summary>
        /// Initializes a new instance of the <see cref="VariableMemberDefinition"/> class.
        /// </summary>
        /// <param name="variableId">The variable identifier.</param>
        /// <param name="rootVariable">The root variable.</param>
        /// <param name="memberVariable">The member variable.</param>
        /// <param name="variableMemberDefinitionId">
        /// The variable member definition identifier.
        /// </param>
        public VariableMemberDefinition(string variableId, IVariableDefinition rootVariable,
            IVariableDefinition memberVariable, Identifier variableMemberDefinitionId = null)
        {
            _variableId = variableId;
            _rootVariable = rootVariable;
            _memberVariable = memberVariable;
            // With no identifier supplied, a new GUID identifier is made. Clone passes null, so
            // every clone gets its own Id.
            Id = variableMemberDefinitionId ?? GuidIdentifier.NewGuid;
        }

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #region IVariableMemberDefinition

        /// <summary>
        /// Gets or sets the type of the variable.
        /// </summary>
        /// <value>
        /// The type of the variable.
        /// </value>
        public ITypeDefinition DataType
        {
            get => _memberVariable.DataType;
            set
            {
                // Returning early on an equal value means PropertyChanged is raised only for real
                // changes.
                if (Equals(DataType, value))
                {
                    return;
                }

                // Changes the wrapped member variable, not a copy of it.
                _memberVariable.DataType = value;

                OnPropertyChanged(new PropertyChangedEventArgs(nameof(DataType)));
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is assignable.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is assignable; otherwise, <c>false</c>.
        /// </value>
        public bool IsAssignable => _memberVariable.IsAssignable;

        /// <summary>
        /// Gets a value indicating whether this instance is external.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is external; otherwise, <c>false</c>.
        /// </value>
        public bool IsExternal => _memberVariable.IsExternal;

        /// <summary>
        /// Gets a value indicating whether this instance is identity token.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is identity token; otherwise, <c>false</c>.
        /// </value>
        public bool IsIdentityToken => Classification.HasFlag(VariableClassificationType.IdentityToken);

        /// <summary>
        /// Gets or sets the classification.
        /// </summary>
        /// <value>
        /// The classification.
        /// </value>
        public VariableClassificationType Classification
        {
            get => _memberVariable.Classification;
            set
            {
                // An unchanged value raises no events.
                if (Classification == value)
                {
                    return;
                }

                _memberVariable.Classification = value;

                // IsIdentityToken is read from the IdentityToken flag of Classification, so a
                // change to Classification also changes IsIdentityToken.
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsIdentityToken)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Classification)));
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is read only.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is read only; otherwise, <c>false</c>.
        /// </value>
        public bool IsReadOnly => _memberVariable.IsReadOnly;

        /// <summary>
        /// Gets a value indicating whether this instance is settable.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is settable; otherwise, <c>false</c>.
        /// </value>
        public bool IsSettable => _memberVariable.IsSettable;

        /// <summary>
        /// Gets a value indicating whether this instance is static.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is static; otherwise, <c>false</c>.
        /// </value>
        public bool IsStatic => _memberVariable.IsStatic;

        /// <summary>
        /// Gets a value indicating whether the methods on this instance are optional(i.e., should not be
        /// filled out or linked to)
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is optional; otherwise, <c>false</c>.
        /// </value>
        public bool IsOptional => false;

        /// <summary>
        /// Gets or sets the name of the member.
        /// </summary>
        /// <value>
        /// The name of the member.
        /// </value>
        public string MemberName
        {
            get => _memberVariable.MemberName;
            set
            {
                // The comparison is ordinal, so a change in letter case alone counts as a new
                // name.
                if (string.Equals(MemberName, value, StringComparison.Ordinal))
                {
                    return;
                }

                _memberVariable.MemberName = value;

                OnPropertyChanged(new PropertyChangedEventArgs(nameof(MemberName)));
            }
        }

        /// <summary>
        /// Gets the type of the member.
        /// </summary>
        /// <value>
        /// The type of the member.
        /// </value>
        public MemberType MemberType => MemberType.Variable;

        /// <summary>
        /// Gets the member assignment variable.
        /// </summary>
        /// <value>
        /// The member assignment variable.
        /// </value>
        public IVariableDefinition MemberVariable => _memberVariable;

        /// <summary>
        /// Gets the members.
        /// </summary>
        /// <value>
        /// The members.
        /// </value>
        public IEnumerable<IBasicVariableDefinition> Members => _memberVariable.Members;

        /// <summary>
        /// Gets the originator reference count.
        /// </summary>
        /// <value>
        /// The originator reference count.
        /// </value>
        public int OriginatorReferenceCount => _memberVariable.OriginatorReferenceCount;

        /// <summary>
        /// Gets or sets a value indicating whether [send UI parameters].
        /// </summary>
        /// <value>
        /// <c>true</c> if [send UI parameters]; otherwise, <c>false</c>.
        /// </value>
        public bool SendUiParameters
        {
            get => _memberVariable.SendUiParameters;
            set
            {
                if (SendUiParameters == value)
                {
                    return;
                }

                _memberVariable.SendUiParameters = value;

                OnPropertyChanged(new PropertyChangedEventArgs(nameof(SendUiParameters)));
            }
        }

        /// <summary>
        /// Gets the root member.
        /// </summary>
        /// <value>
        /// The root member.
        /// </value>
        public IVariableDefinition RootVariable => _rootVariable;

        /// <summary>
        /// Gets the variable identifier.
        /// </summary>
        /// <value>
        /// The variable identifier.
        /// </value>
        public string VariableId => _variableId;

        /// <summary>
        /// Gets or sets the type of the variable.
        /// </summary>
        /// <value>
        /// The type of the variable.
        /// </value>
        public VariableType VariableType
        {
            // Held on this wrapper and not forwarded to the member variable, so the member's own
            // VariableType can differ.
            get => _variableType;
            set
            {
                if (_variableType == value)
                {
                    return;
                }

                Guard.State(IsImmutable, $"Cannot modify immutable variable {this}");

                _variableType = value;

                OnPropertyChanged(new PropertyChangedEventArgs(nameof(VariableType)));
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is immutable.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is immutable; otherwise, <c>false</c>.
        /// </value>
        public bool IsImmutable
        {
            get => _isImmutable;
            set
            {
                if (_isImmutable == value)
                {
                    return;
                }

                Guard.State(IsImmutable, $"Cannot modify immutable variable {this}");

                _isImmutable = value;

                OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsImmutable)));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is a clone.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is clone; otherwise, <c>false</c>.
        /// </value>
        public bool IsClone
        {
            get => _isClone;
            set
            {
                if (_isClone == value)
                {
                    return;
                }

                Guard.State(IsImmutable, $"Cannot modify immutable variable {this}");

                _isClone = value;

                OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsClone)));
            }
        }

        /// <summary>
        /// Gets or sets the originator.
        /// </summary>
        /// <value>
        /// The originator.
        /// </value>
        public IEntityDefinition OriginatorEntity
        {
            get => _memberVariable.OriginatorEntity;
            set
            {
                if (Equals(OriginatorEntity, value))
                {
                    return;
                }

                _memberVariable.OriginatorEntity = value;

                OnPropertyChanged(new PropertyChangedEventArgs(nameof(OriginatorEntity)));
            }
        }

        /// <summary>
        /// Determines whether this instance is pinned.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if this instance is pinned; otherwise, <c>false</c>.
        /// </returns>
        public bool IsPinned => _memberVariable.IsPinned;

        /// <summary>
        /// Determines whether this instance is locked.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if this instance is locked; otherwise, <c>false</c>.
        /// </returns>
        public bool IsLocked => _memberVariable.IsLocked;

        /// <summary>
        /// Determines whether this instance can alter the specified type.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if this instance can alter the specified type; otherwise, <c>false</c>.
        /// </returns>
        public bool CanAlter => !IsPinned || !IsLocked;

        /// <summary>
        /// Returns a new object that is a copy of this instance.
        /// </summary>
        /// <returns>
        /// A new object that is a copy of this instance.
        /// </returns>
        public object Clone()
        {
            try
            {
                // The root and the member are both cloned, so later edits to the clone never reach
                // this instance's variables. The identifier is not copied; the clone gets a new
                // one. The initializer sets IsImmutable first, then VariableType, then IsClone.
                VariableMemberDefinition member = new VariableMemberDefinition(_variableId,
                    (IVariableDefinition) _rootVariable.Clone(), (IVariableDefinition) _memberVariable.Clone(), null)
                {
                    IsImmutable = false,
                    VariableType = VariableType,
                    IsClone = true
                };

                return member;
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "creating clone of member variable [{0}]", this);
                throw;
            }
        }

        /// <summary>
        /// Originates from.
        /// </summary>
        /// <param name="originator">The originator.</param>
        public bool OriginatesFrom(object originator)
        {
            try
            {
                return false;
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "determining whether member variable [{0}] originates from object of type [{1}]", this, originator);
                throw;
            }
        }

        /// <summary>
        /// Registers the origination source.
        /// </summary>
        /// <param name="originator">The originator.</param>
        public void RegisterAssignmentOrigin(object originator)
        {
        }

        /// <summary>
        /// Unregisters the origination source.
        /// </summary>
        /// <param name="originator">The originator.</param>
        public void UnRegisterAssignmentOrigin(object originator)
        {
        }

        #endregion

        #region IIdentifierProvider

        /// <summary>
        /// Gets the unique identifier.
        /// </summary>
        /// <value>
        /// The unique identifier.
        /// </value>
        public Identifier Id
        {
            get => _id;
            private set
            {
                // The check compares references unless Identifier overloads ==, so an equal
                // identifier held in a different instance may still raise the event.
                if (_id == value)
                {
                    return;
                }

                _id = value;

                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Id)));
            }
        }

        /// <summary>
        /// Indicates whether the current object is equal to another object of the same type.
        /// </summary>
        /// <param name="other">An object to compare with this object.</param>
        public bool Equals(IIdentifierProvider other)
        {
            // Identity depends only on Id. Two wrappers around the same member with different Ids
            // are not equal. A null argument throws NullReferenceException.
            return Equals(Id, other.Id);
        }

        #endregion

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            // Used in the exception log messages and the guard messages above, so it should not
            // throw.
            return $"ID: {VariableId}, RootVariable: {RootVariable}, MemberVariable: {MemberVariable}";
        }

        /// <summary>
        /// Raises the <see cref="E:PropertyChanged" /> event.
        /// </summary>
        /// <param name="eventArgs">
        /// The <see cref="System.ComponentModel.PropertyChangedEventArgs"/> instance containing the event
        /// data.
        /// </param>
        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            // The null-conditional call makes raising the event with no subscribers a no-op.
            PropertyChanged?.Invoke(this, eventArgs);
        }
    }
}
