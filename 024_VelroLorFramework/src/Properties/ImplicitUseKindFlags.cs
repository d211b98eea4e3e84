using System;
using System.Diagnostics.CodeAnalysis;

namespace VelroLor.Framework.Properties
{
    [SuppressMessage("ReSharper", "UnusedMember.Global")]
    [Flags]
    public enum ImplicitUseKindFlags
    {
        /// <summary>
        /// Default is Access | Assign | InstantiatedWithFixedConstructorSignature, 1 | 2 | 4 = 7.
        /// Each member is a distinct bit, so they combine freely.
        /// </summary>
        Default = Access | Assign | InstantiatedWithFixedConstructorSignature,
        /// <summary>Only entity marked with attribute considered used</summary>
        Access = 1,
        /// <summary>Indicates implicit assignment to a member</summary>
        Assign = 2,
        /// <summary>
        /// Indicates implicit instantiation of a type with fixed constructor signature.
        /// That means any unused constructor parameters won't be reported as such.
        /// </summary>
        InstantiatedWithFixedConstructorSignature = 4,
        /// <summary>Indicates implicit instantiation of a type</summary>
        InstantiatedNoFixedConstructorSignature = 8
    }
}
