/*
 * Declares annotation attributes whose only behaviour in this code is storing their constructor
 * arguments. MeansImplicitUse marks another attribute so that whatever that attribute decorates
 * counts as used, and its two flag sets say how it is used and whether members count too. The
 * remaining attributes tag parameters, methods and public members with hints such as a base path
 * or a comment.
 */
using System;
namespace Renravel.Common.Attribute
{
  [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
  public sealed class MeansImplicitUseAttribute : System.Attribute
  {
    [UsedImplicitly]
    public ImplicitUseKindFlags UseKindFlags { get; private set; }
    [UsedImplicitly]
    public ImplicitUseTargetFlags TargetFlags { get; private set; }
    
    /// <summary>
    /// With no arguments, kind is Default 7 (Access, Assign and fixed-signature instantiation) and
    /// target is Default 1 (Itself).
    /// </summary>
    public MeansImplicitUseAttribute()
      : this(ImplicitUseKindFlags.Default, ImplicitUseTargetFlags.Default) { }

    public MeansImplicitUseAttribute(ImplicitUseKindFlags useKindFlags)
      : this(useKindFlags, ImplicitUseTargetFlags.Default) { }

    public MeansImplicitUseAttribute(ImplicitUseTargetFlags targetFlags)
      : this(ImplicitUseKindFlags.Default, targetFlags) { }

    /// <summary>
    /// Every shorter constructor chains here and passes Default for whichever flag set it was not
    /// given.
    /// </summary>
    public MeansImplicitUseAttribute(ImplicitUseKindFlags useKindFlags, ImplicitUseTargetFlags targetFlags)
    {
      UseKindFlags = useKindFlags;
      TargetFlags = targetFlags;
    }
  }

  [MeansImplicitUse]
  public sealed class PublicAPIAttribute : System.Attribute
  {
    [NotNull]
    public string Comment { get; private set; }

    public PublicAPIAttribute() { }
    
    public PublicAPIAttribute([NotNull] string comment) {
      Comment = comment;
    }
  }
  
  [AttributeUsage(AttributeTargets.Parameter, Inherited = true)]
  public sealed class InstantHandleAttribute : System.Attribute { }
  
  [AttributeUsage(AttributeTargets.Parameter)]
  public sealed class NoEnumerationAttribute : System.Attribute { }
  
  [AttributeUsage(AttributeTargets.Method, Inherited = true)]
  public sealed class PureAttribute : System.Attribute { }
  
  [AttributeUsage(AttributeTargets.Parameter)]
  public class PathReferenceAttribute : System.Attribute {
    [NotNull]
    public string BasePath { get; private set; }

    public PathReferenceAttribute() { }
    
    public PathReferenceAttribute([PathReference] string basePath) {
      BasePath = basePath;
    }
  }
}
