using System;

namespace MiriRa.TypeDefinition
{
    /// <summary>
    /// Describes the type and behavior of a specific @see ITypeDefinition
    /// </summary>
    [Flags]
    public enum TypeDefinitionClassification
    {
        /// <summary>
        /// Type is not classified as any other type.  
        /// This type is highly irregular and should be investigated as it may not behave as expected
        /// </summary>
        Unknown = 0x00000000,
        /// <summary>
        /// Type is a built in type.  Values are determined by the compiler
        /// </summary>
        BuiltIn = 0x00000001,
        /// <summary>
        /// Type is a nullable type
        /// </summary>
        NullableWrapper = 0x00000002,
        /// <summary>
        /// The type is an enumeration and represents a list of discrete values
        /// </summary>
        Enum = 0x00000004,
        /// <summary>
        /// Type represents a list of values
        /// </summary>
        List = 0x00000008,
        /// <summary>
        /// Type represents a @see IEntityDefinition
        /// </summary>
        Entity = 0x00000010,
        /// <summary>
        /// Type represents a view element @see IViewElementDefinition
        /// </summary>
        ViewElement = 0x00000020,
        /// <summary>
        /// Type represents a view
        /// </summary>
        View = 0x00000040,
        /// <summary>
        /// Type represents a view element pack
        /// </summary>
        ViewElementPack = 0x00000080,
        /// <summary>
        /// Represents a type that can rely on built in conversions
        /// </summary>
        Convertible = 0x00000100,
        /// <summary>
        /// Represents a list of view elements
        /// </summary>
        ViewElementList = 0x00000200,
        /// <summary>
        /// Represents a type that wraps a dynamic enumeration defined in a model's definition
        /// </summary>
        Dynamic = 0x00000400,
        /// <summary>
        /// Flag bit 0x800. Like every member here it is a single bit, so it can be combined with
        /// any of the others.
        /// </summary>
        NotTracked = 0x00000800,
        /// <summary>
        /// Represents things like internal language functions which should not be parsed by the IntelliSense engine
        /// </summary>
        ExcludedFromIntelliSense = 0x00001000,
        /// <summary>
        /// Represents enumerations that are view related
        /// </summary>
        DynamicViewRelatedEnumeration = 0x00002000,
        /// <summary>
        /// Represents whether or not this type can be passed as an item for UI list conversion
        /// </summary>
        SupportsUiListConversion = 0x00004000,
        /// <summary>
        /// Represents whether or not this type have enumerables which can be completed in IntelliSense
        /// </summary>
        EnumEntryProvider = 0x00008000,
        /// <summary>
        /// Type of instantiated object used to represent views that could not be loaded from database
        /// </summary>
        Missing = 0x00010000,
        /// <summary>
        /// Type of instantiated object used to represent query services
        /// </summary>
        QueryService = 0x00020000,
        /// <summary>
        /// Represents a type that wraps a dynamic enumeration defined programmatically.
        /// </summary>
        DynamicSystemProvidedEnumeration = 0x00040000,
        /// <summary>
        /// This entity represents raw data being used for transfers between legacy system interfaces
        /// </summary>
        DataTransfer = 0x00080000,
        ConstSimple = 0x00100000,
        Enumerations = 0x00200000,
        ServicesEnumerations = 0x00400000,
        Audit = 0x00800000,
        Complex = 0x01000000,
        ComplexNullable = 0x02000000,
        EnumerationEntity = 0x04000000,
        Interface = 0x08000000,
        Version = 0x10000000
    }
}
