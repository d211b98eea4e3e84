/*
 * Extends a basic variable with an identifier, change notification, classification, many access
 * flags and an originator entity. It also declares register and unregister calls for assignment
 * origins, an OriginatesFrom test and an originator reference count.
 */
using System.ComponentModel;
using Renravel.Common.Identifiers;
using MiriRa.Entity;
using MiriRa.VariableDefinition;

namespace MiriRa.TypeDefinition
{
    public interface IVariableDefinition : IBasicVariableDefinition, IIdentifierProvider, INotifyPropertyChanged
    {
        /// <summary>
        /// Classification and VariableType are settable, while the access flags below are
        /// read-only.
        /// </summary>
        VariableClassificationType Classification { get; set; }
        bool IsAssignable { get; }
        bool IsExternal { get; }
        bool IsIdentityToken { get; }
        bool IsLocked { get; }
        bool IsPinned { get; }
        bool CanAlter { get; }
        bool IsReadOnly { get; }
        bool IsSettable { get; }
        bool IsStatic { get; }        
        IEntityDefinition OriginatorEntity { get; set; }
        int OriginatorReferenceCount { get; }
        bool SendUiParameters { get; set; }
        string VariableId { get; }
        VariableType VariableType { get; set; }

        bool OriginatesFrom(object originator);
        void RegisterAssignmentOrigin(object originator);
        void UnRegisterAssignmentOrigin(object originator);
    }
}
