/*
 * A variable definition reached through a chain of owning member variables held on a stack, whose
 * top is the immediate owner. FullVariableId and MemberOwner are both computed from that stack, so
 * replacing the path raises change notifications for all three properties.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using Renravel.Common;
using Renravel.Common.Utility;
using MiriRa.Common;
using MiriRa.TypeDefinition;

namespace MiriRa.VariableDefinition
{
    public class ShortcutVariableDefinition : VariableDefinition, ITypeMemberDefinition
    {
        private Stack<IVariableDefinition> _memberPath;

        /// <summary>
        /// Initializes a new instance of the <see cref="ShortcutVariableDefinition"/> class.
        /// </summary>
        public ShortcutVariableDefinition(string name, ITypeDefinition dataType, VariableType variableType,
            Stack<IVariableDefinition> memberPath) : this(
            name, dataType, variableType, VariableClassificationType.None, memberPath)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ShortcutVariableDefinition"/> class.
        /// </summary>
        private ShortcutVariableDefinition(string name, ITypeDefinition dataType, VariableType variableType,
            VariableClassificationType classification, Stack<IVariableDefinition> memberPath) : base(
            name, dataType, variableType, classification, null)
        {
            // Passing a null path on construction leaves the field null, because Equals(null,
            // null) makes the setter return early.
            MemberPath = memberPath;
        }

        public Stack<IVariableDefinition> MemberPath
        {
            get => _memberPath;
            private set
            {
                if (Equals(MemberPath, value))
                {
                    return;
                }

                _memberPath = value;

                // FullVariableId and MemberOwner have no backing fields and derive from the path,
                // so listeners are told both may have changed.
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(FullVariableId)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(MemberOwner)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(MemberPath)));
            }
        }

        /// <summary>
        /// A Stack enumerates top-first, so Reverse yields the push order: pushing "Order" then
        /// "Customer" for a member named "Id" gives "Order.Customer.Id".
        /// </summary>
        public string FullVariableId =>
            $"{MemberPath.Reverse().ToList().Select(variable => variable.MemberName).JoinString(VariableConstants.Qualifier)}{VariableConstants.Qualifier}{MemberName}";

        /// <summary>
        /// Peek throws InvalidOperationException when the path stack is empty.
        /// </summary>
        public ITypeDefinition MemberOwner => MemberPath.Peek().DataType;

        /// <summary>
        /// Clones this instance.
        /// </summary>
        public override object Clone()
        {
            try
            {
                // Goes through the private constructor so Classification carries over; the
                // originators list is copied so the clone's list can change independently.
                VariableDefinition cloneInstance = new ShortcutVariableDefinition(MemberName, DataType, VariableType,
                    Classification, MemberPath.Clone())
                {
                    OriginatorEntity = OriginatorEntity,
                    AssignmentOriginators = new List<object>(AssignmentOriginators),
                    IsImmutable = false,
                    IsOptional = IsOptional,
                    IsClone = true
                };

                return cloneInstance;
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "cloning [{0}]", this);
                // A bare throw keeps the original stack trace after logging.
                throw;
            }
        }
    }
}
