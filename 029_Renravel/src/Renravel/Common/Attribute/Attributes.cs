/*
 * Two [Flags] enums whose members are bit values combined with |; for example,
 * ImplicitUseKindFlags.Default is 1|2|4 = 7, and WithMembers is 1|2 = 3.
 */
namespace Renravel.Common.Attribute
{

    [System.Flags]
    public enum ImplicitUseKindFlags
    {
        Default = Access | Assign | InstantiatedWithFixedConstructorSignature,
        Access = 1,
        Assign = 2,
        InstantiatedWithFixedConstructorSignature = 4,
        InstantiatedNoFixedConstructorSignature = 8

    }

    [System.Flags]
    public enum ImplicitUseTargetFlags
    {
        Default = 1,
        Itself = 1,
        Members = 2,
        WithMembers = Itself | Members

    }
}
