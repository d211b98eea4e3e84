/*
 * Annotation attributes for code members: each is either a bare marker or a holder of the
 * arguments it was given, and none of them runs any logic. Nullness, format-method,
 * property-change, contract, equality and implicit-use hints sit side by side so other code can
 * tag its members with them.
 */
using System;
namespace Renravel.Common.Attribute
{
  /// <summary>
  /// AllowMultiple keeps its default of false, so a target takes this marker at most once.
  /// </summary>
  [AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.Delegate | AttributeTargets.Field | AttributeTargets.Event | AttributeTargets.Class | AttributeTargets.Interface | AttributeTargets.GenericParameter)]
  public sealed class CanBeNullAttribute : System.Attribute { }

  [AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.Delegate | AttributeTargets.Field | AttributeTargets.Event | AttributeTargets.Class | AttributeTargets.Interface | AttributeTargets.GenericParameter)]
  public sealed class NotNullAttribute : System.Attribute { }

  [AttributeUsage(AttributeTargets.Constructor | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Delegate)]
  public sealed class StringFormatMethodAttribute : System.Attribute
  {
    /// <summary>
    /// The name is stored as given; NotNull on the parameter is only a hint and does not reject
    /// null.
    /// </summary>
    public StringFormatMethodAttribute([NotNull] string formatParameterName)
    {
      FormatParameterName = formatParameterName;
    }

    [NotNull]
    public string FormatParameterName { get; private set; }
  }

  [AttributeUsage(AttributeTargets.Parameter)]
  public sealed class InvokerParameterNameAttribute : System.Attribute { }

  [AttributeUsage(AttributeTargets.Method)]
  public sealed class NotifyPropertyChangedInvocatorAttribute : System.Attribute
  {
    public NotifyPropertyChangedInvocatorAttribute() { }

    /// <summary>
    /// The parameterless overload leaves ParameterName null, which is why the property is marked
    /// CanBeNull.
    /// </summary>
    public NotifyPropertyChangedInvocatorAttribute([NotNull] string parameterName)
    {
      ParameterName = parameterName;
    }

    [CanBeNull]
    public string ParameterName { get; private set; }
  }

  /// <summary>
  /// AllowMultiple is true, so one method may carry several contracts.
  /// </summary>
  [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
  public sealed class ContractAnnotationAttribute : System.Attribute
  {
    /// <summary>
    /// Chains to the full constructor with forceFullStates false.
    /// </summary>
    public ContractAnnotationAttribute([NotNull] string contract)
      : this(contract, false) { }

    public ContractAnnotationAttribute([NotNull] string contract, bool forceFullStates)
    {
      Contract = contract;
      ForceFullStates = forceFullStates;
    }

    [NotNull]
    public string Contract { get; private set; }

    public bool ForceFullStates { get; private set; }
  }

  [AttributeUsage(AttributeTargets.Interface | AttributeTargets.Class | AttributeTargets.Struct)]
  public sealed class CannotApplyEqualityOperatorAttribute : System.Attribute { }

  [AttributeUsage(AttributeTargets.All)]
  public sealed class UsedImplicitlyAttribute : System.Attribute
  {
    /// <summary>
    /// Each shorter overload fills the omitted flags with their Default value and chains to the
    /// full constructor, the only place the properties are set.
    /// </summary>
    public UsedImplicitlyAttribute()
      : this(ImplicitUseKindFlags.Default, ImplicitUseTargetFlags.Default) { }

    public UsedImplicitlyAttribute(ImplicitUseKindFlags useKindFlags)
      : this(useKindFlags, ImplicitUseTargetFlags.Default) { }

    public UsedImplicitlyAttribute(ImplicitUseTargetFlags targetFlags)
      : this(ImplicitUseKindFlags.Default, targetFlags) { }

    public UsedImplicitlyAttribute(ImplicitUseKindFlags useKindFlags, ImplicitUseTargetFlags targetFlags)
    {
      UseKindFlags = useKindFlags;
      TargetFlags = targetFlags;
    }

    /// <summary>
    /// Both flags are read-only from outside, and attribute arguments must be compile-time
    /// constants, so a usage's flags are fixed where it is written.
    /// </summary>
    public ImplicitUseKindFlags UseKindFlags { get; private set; }

    public ImplicitUseTargetFlags TargetFlags { get; private set; }
  }
}
