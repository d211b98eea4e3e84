/*
 * Describes a variable that is a member of a type, recording the owning type alongside the base
 * name, data type and classification. It is always built with VariableType.Member. Clone copies
 * the member settings into a new, mutable instance marked IsClone.
 */
using Renravel.Common;
using Renravel.Common.Identifiers;
using Renravel.Common.Utility;
using MiriRa.TypeDefinition;
using System;

namespace MiriRa.VariableDefinition
{
    public class TypeMemberDefinition : VariableDefinition, ITypeMemberDefinition
    {        
        private ITypeDefinition _memberOwner;

        public ITypeDefinition MemberOwner
        {
            get { return _memberOwner; }
            private set
            {
                // An unchanged owner returns early, so neither the guard nor change notification
                // runs.
                if(Equals(_memberOwner, value)) { return; }
                Guard.State(IsImmutable, () => "Cannot modify immutable variable " + this);

                _memberOwner = value;
                OnPropertyChanged(() => MemberOwner);
            }
        }

        public TypeMemberDefinition(string name, ITypeDefinition memberOwner, ITypeDefinition dataType)
            : this(name, memberOwner, dataType, VariableClassificationType.None)
        { }

        /// <summary>
        /// The base receives VariableType.Member, and the owner is set after the base constructor
        /// runs.
        /// </summary>
        public TypeMemberDefinition(string name, ITypeDefinition memberOwner, ITypeDefinition dataType, VariableClassificationType classification) 
            : base(name, dataType, VariableType.Member, classification, null)
        {
            MemberOwner = memberOwner;
        }
    
        public override object Clone()
        {
            try
            {
                // The object initializer runs after the constructor, so IsImmutable is false on
                // the copy. The copy is therefore editable even when the source is not.
                return new TypeMemberDefinition(MemberName, MemberOwner, DataType, Classification)
                {
                    OriginatorEntity = OriginatorEntity,
                    IsImmutable = false,
                    IsOptional = IsOptional,
                    IsClone = true
                };
            }
            catch(Exception ex)
            {
                ExceptionLogger.LogException(ex, "cloning [{0}]", this);
                throw;
            }
        }

        public override string ToString()
        {
            // DataType is read through IfNotNull with a name selector, so only the type's name is
            // shown, not the whole definition.
            return $"Name: {VariableType}.{MemberName}, DataType: {DataType.IfNotNull(typeDefinition => typeDefinition.Name)}, MemberOwner: {MemberOwner}";
        }
    }
}
