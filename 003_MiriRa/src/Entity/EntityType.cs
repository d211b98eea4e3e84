#region

using System;
using System.ComponentModel;

#endregion

namespace MiriRa.Entity
{
    /// <summary>
    ///     An describing the entity type of an instance based on where it is instantiated in the graph.
    /// </summary>
    [Flags]
    public enum EntityType
    {
        /// <summary>
        /// Flags enum: Root is 0, so it cannot be tested with HasFlag; test that no other flag is
        /// set.
        /// </summary>
        [Description("Root Enity")] Root = 0,

        /// <summary>
        /// Bit 1, value 1.
        /// </summary>
        [Description("Child Entity")]
        Child = 1, // = Child : 1 AND NOT Root : 0

        /// <summary>
        /// Bit 2, value 2.
        /// </summary>
        [Description("List Entity")]
        List = 2, // 10 = NOT Child : 0 AND NOT Root : 0 AND List : 1

        /// <summary>
        /// Child combined with List: 1 | 2 = 3.
        /// </summary>
        [Description("Child List Entity")]
        ChildList = 3, // = Child : 1 AND List : 1

        /// <summary>
        /// Bit 3, value 4.
        /// </summary>
        [Description("Derived Entity")] // 100

        Derived = 4, // = Derived : 4 AND NOT(Child : 1) AND NOT(List : 2) AND NOT(Root : 0)

        /// <summary>
        /// Derived combined with Child: 4 | 1 = 5.
        /// </summary>
        [Description("Derived Child Entity")]
        DerivedChild = Derived | Child, // 101 = Derived : 4 AND Child : 1

        /// <summary>
        /// All three bits: 1 | 2 | 4 = 7.
        /// </summary>
        [Description("Derived Child List Entity")]
        DerivedChildList = Child | List | Derived, // 111 = Derived : 4 && Child : 1 && List : 2
        Implicit = 16
    }
}
