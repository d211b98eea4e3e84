/*
 * Defines four attributes: a display string for fields, a ModelType link for classes and
 * interfaces, and two empty class markers tagged with MeansImplicitUse so that the classes they
 * decorate count as used.
 */
using System;
namespace Renravel.Common.Attribute
{
  [AttributeUsage(AttributeTargets.Field)]
  public class FriendlyNameAttribute : System.Attribute
  {
    public string FriendlyName { get; set; }

    public FriendlyNameAttribute(string friendlyName)
    {
      FriendlyName = friendlyName;
    }
  }

  /// <summary>
  /// Inherited = true lets derived classes pick up the same ModelType when attributes are queried
  /// with inheritance.
  /// </summary>
  [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface, Inherited = true)]
  public class ModelTypeAssociationAttribute : System.Attribute
  {
    public ModelType ModelType { get; }

    public ModelTypeAssociationAttribute(ModelType modelType)
    {
      ModelType = modelType;
    }

  }

  [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
  [MeansImplicitUse]
  public class SingletonAttribute : System.Attribute {}
  
  [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
  [MeansImplicitUse]
  public class AutoLoadedServiceAttribute : System.Attribute {}
}
