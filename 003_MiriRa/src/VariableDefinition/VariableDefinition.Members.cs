/*
 * Holds the stored state of a variable definition and exposes it as properties that raise
 * PropertyChanged on each real change. Every setter returns early when the new value equals the
 * current one. Several setters call Guard.State with IsImmutable or the Locked classification flag
 * before storing, and their messages say the change is refused. Many read-only properties are
 * computed from Classification, DataType, MemberName or AssignmentOriginators, so the setters of
 * those sources also raise a change event for each dependent name. The notification overloads end
 * in the event-args overload.
 */
using System.Linq.Expressions;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Renravel.Common;
using Renravel.Common.Identifiers;
using Renravel.Common.Utility;
using MiriRa.Common;
using MiriRa.Entity;
using MiriRa.TypeDefinition;

namespace MiriRa.VariableDefinition
{
    public partial class VariableDefinition
    {
        private VariableClassificationType m_Classification;
        private ITypeDefinition m_DataType;
        private string m_MemberName;
        private IEntityDefinition m_OriginatorEntity;
        private VariableType m_VariableType;
        private bool m_SendUiParameters;
        private bool m_IsOptional;
        private bool m_IsImmutable;
        private bool m_IsClone;
        private Identifier m_Id;
        /// <summary>
        /// Objects registered as having assigned this variable; they are compared by their own
        /// Equals, so duplicate checks and removals depend on each originator's equality.
        /// </summary>
        private List<object> m_AssignmentOriginators;

        public event PropertyChangedEventHandler PropertyChanged;

        #region Simple stored properties

        public virtual VariableType VariableType
        {
            get
            {
                return m_VariableType;
            }
            // After storing, any type other than Input, Output or InputOutput forces IsOptional to
            // false; switching an optional Input variable to Local, for example, clears IsOptional
            // and raises its event too.
            set
            {
                if (m_VariableType == value) return;

                // other properties
                Guard.State(IsImmutable, () => "Cannot modify immutable variable " + this);
                Guard.State(Classification.HasFlag(VariableClassificationType.Locked), () => "Cannot modify variable type on variable " + this);

                // storage
                m_VariableType = value;

                // notify
                OnPropertyChanged(nameof(VariableType));

                // Optional only applies to input and output variables
                if (!IsParameter())
                    IsOptional = false;
            }
        }

        public bool SendUiParameters
        {
            get { return m_SendUiParameters; }
            set
            {
                if (m_SendUiParameters == value) return;
                m_SendUiParameters = value;
                OnPropertyChanged(nameof(SendUiParameters));
            }
        }

        public ITypeDefinition DataType
        {
            get
            {
                return m_DataType;
            }
            set
            {
                // object.Equals compares a null current or new value without throwing;
                // IsAssignable and Members are raised too because both are read from DataType.
                if (object.Equals(m_DataType, value)) return;

                Guard.State(IsImmutable, () => "Cannot modify immutable variable " + this);
                m_DataType = value;

                OnPropertyChanged(nameof(IsAssignable));
                OnPropertyChanged(nameof(Members));
                OnPropertyChanged(nameof(DataType));
            }
        }

        public bool IsOptional
        {
            get
            {
                return m_IsOptional;
            }
            set
            {
                if (m_IsOptional == value) return;

                m_IsOptional = value;
                OnPropertyChanged(nameof(IsOptional));
            }
        }

        public bool IsImmutable
        {
            get { return m_IsImmutable; }
            set
            {
                if (m_IsImmutable == value) return;
                m_IsImmutable = value;
                OnPropertyChanged(nameof(IsImmutable));
            }
        }

        public bool IsClone
        {
            get { return m_IsClone; }
            set
            {
                if (m_IsClone == value) return;
                m_IsClone = value;
                OnPropertyChanged(nameof(IsClone));
            }
        }

        #endregion

        #region Simple derived properties

        public bool IsAssignable
        {
            // Enum types are the only ones reported as not assignable.
            get { return !DataType.IsEnum(); }
        }

        public bool IsExternal
        {
            get { return Classification.HasFlag(VariableClassificationType.External); }
        }

        public bool IsIdentityToken
        {
            get { return Classification.HasFlag(VariableClassificationType.IdentityToken); }
        }

        /// <summary>
        /// Flag set from which IsExternal, IsIdentityToken, IsReadOnly, IsPinned, CanAlter,
        /// IsSettable, IsStatic and IsLocked are all computed, which is why the setter raises an
        /// event for each of them before its own.
        /// </summary>
        public VariableClassificationType Classification
        {
            get
            {
                return m_Classification;
            }
            set
            {
                if (m_Classification == value) return;

                Guard.State(IsImmutable, () => "Cannot modify immutable variable " + this);
                m_Classification = value;

                OnPropertyChanged(nameof(IsExternal));
                OnPropertyChanged(nameof(IsIdentityToken));
                OnPropertyChanged(nameof(IsReadOnly));
                OnPropertyChanged(nameof(IsPinned));
                OnPropertyChanged(nameof(CanAlter));
                OnPropertyChanged(nameof(IsSettable));
                OnPropertyChanged(nameof(IsStatic));
                OnPropertyChanged(nameof(IsLocked));
                OnPropertyChanged(nameof(Classification));
            }
        }

        public bool IsReadOnly
        {
            get { return Classification.HasFlag(VariableClassificationType.ReadOnly); }
        }

        public bool IsPinned
        {
            get { return Classification.HasFlag(VariableClassificationType.Pinned); }
        }

        public bool CanAlter
        {
            // True unless both Pinned and Locked are set; a variable with only Pinned or only
            // Locked still reports true.
            get { return !IsPinned || !IsLocked; }
        }

        public bool IsSettable
        {
            // Static alone, ReadOnly alone or both together make this false.
            get { return !Classification.HasAnyFlag(VariableClassificationType.Static, VariableClassificationType.ReadOnly); }
        }

        public bool IsStatic
        {
            get { return (Classification.HasFlag(VariableClassificationType.Static)); }
        }

        public string MemberName
        {
            get
            {
                return m_MemberName;
            }
            set
            {
                // The ordinal check runs before trimming, so setting " total " while "total" is
                // stored is not treated as unchanged: it passes the guards, stores "total" again
                // and raises both events. VariableId is raised because it returns MemberName.
                if (string.Equals(m_MemberName, value, StringComparison.Ordinal)) return;

                Guard.State(IsImmutable, () => "Cannot modify immutable variable " + this);
                Guard.State(Classification.HasAnyFlag(VariableClassificationType.Locked), () => "Cannot modify name of variable " + this);

                m_MemberName = value.Trim();

                OnPropertyChanged(nameof(VariableId));
                OnPropertyChanged(nameof(MemberName));
            }
        }

        public MemberType MemberType
        {
            get { return MemberType.Variable; }
        }

        public IEnumerable<IBasicVariableDefinition> Members
        {
            get
            {
                // When the data type reports members it is cast to ITypeMemberContainer, so a type
                // that sets HasMembers without implementing that interface makes this throw
                // InvalidCastException.
                if (DataType.HasMembers)
                    return ((ITypeMemberContainer) DataType).Members;
                return Enumerable.Empty<IVariableDefinition>();
            }
        }

        public int OriginatorReferenceCount
        {
            // The change event for this count is raised only when the list itself is replaced
            // through the AssignmentOriginators setter, not when items are added or removed.
            get { return AssignmentOriginators.Count; }
        }

        public string VariableId
        {
            get { return MemberName; }
        }

        public IEntityDefinition OriginatorEntity
        {
            get { return m_OriginatorEntity; }
            set
            {
                if (object.Equals(m_OriginatorEntity, value)) return;

                Guard.State(IsImmutable, () => "Cannot modify immutable variable " + this);
                m_OriginatorEntity = value;

                OnPropertyChanged(nameof(OriginatorEntity));
            }
        }

        public Identifier Id
        {
            get { return m_Id; }
            // Private, so the identifier is set only by the constructor: the supplied one or a new
            // GUID-based one.
            private set
            {
                if (m_Id == value) return;
                m_Id = value;
                OnPropertyChanged(nameof(Id));
            }
        }

        #endregion

        public bool IsLocked
        {
            get { return Classification.HasFlag(VariableClassificationType.Locked); }
        }

        protected List<object> AssignmentOriginators
        {
            get { return m_AssignmentOriginators; }
            set
            {
                // Lists are compared by reference, so assigning a copy, as Clone does, counts as a
                // change and raises both events.
                if (object.Equals(m_AssignmentOriginators, value)) return;

                m_AssignmentOriginators = value;
                OnPropertyChanged(nameof(OriginatorReferenceCount));
                OnPropertyChanged(nameof(AssignmentOriginators));
            }
        }

        private bool IsParameter()
        {
            return VariableType == VariableType.Input || VariableType == VariableType.Output || VariableType == VariableType.InputOutput;
        }

        #region Events

        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            // Copying the delegate to a local keeps a subscriber that unsubscribes on another
            // thread between the null check and the call from causing a NullReferenceException.
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, eventArgs);
        }

        protected void OnPropertyChanged(Expression<Func<object>> propertyExpression)
        {
            // Returning a value-type property as object wraps it in a Convert node, so for () =>
            // IsOptional the operand is unwrapped to reach the member access whose name
            // "IsOptional" is raised; a body that is not a member access throws
            // InvalidCastException.
            var body = propertyExpression.Body is UnaryExpression unary ? unary.Operand : propertyExpression.Body;
            OnPropertyChanged(((MemberExpression)body).Member.Name);
        }

        protected void OnPropertyChanged(string propertyName)
        {
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
