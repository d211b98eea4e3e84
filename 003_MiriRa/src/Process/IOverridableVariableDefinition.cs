/*
 * Variable definition that can be inherited from another process and overridden. SourceDataType
 * keeps a type alongside the override state.
 */
#region

using System;
using MiriRa.Common;
using MiriRa.Entity;
using MiriRa.Localization;
using MiriRa.TypeDefinition;

#endregion

namespace MiriRa.Process
{
    public interface IOverridableVariableDefinition : IVariableDefinition
    {
        IProcessDefinition InheritedFrom { get; }

        Boolean IsInherited { get; }

        Boolean IsOverridden { get; }

        OverrideMapping OverrideMapping { get; }

        ITypeDefinition SourceDataType { get; }

        /// <summary>
        /// Applies an override mapping, whose result is exposed through OverrideMapping and
        /// IsOverridden.
        /// </summary>
        void ApplyOverride(OverrideMapping overrideMapping);
    }
}
