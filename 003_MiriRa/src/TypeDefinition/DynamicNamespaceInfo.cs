/*
 * A namespace whose name is derived from a root namespace plus a fixed extension. Name is
 * recomputed on every read, so it follows later changes to the root's name.
 */
using System;
using Renravel.Common.Attribute;
using Renravel.Common.Utility;

namespace MiriRa.TypeDefinition
{
  public class DynamicNamespaceInfo : NamespaceInfo
  {
    public override String Name
    {
      get
      {
        return DetermineName();
      } // get
    } // Name


    public String DynamicExtension
    {
      get
      {
        return dynamicExtension;
      } // get

      private set
      {
        dynamicExtension = value;
      } // set
    } // DynamicExtension

    public NamespaceInfo RootNamespace
    {
      get
      {
        return rootNamespace;
      } // get

      private set
      {
        rootNamespace = value;
      } // set
    } // RootNamespace

    private String dynamicExtension;

    private NamespaceInfo rootNamespace;

    /// <summary>
    /// The root is required, but the extension may be null.
    /// </summary>
    public DynamicNamespaceInfo(String dynamicExtension, [NotNull] NamespaceInfo rootNamespace)
    {
      Guard.NullArgument(rootNamespace);

      DynamicExtension = dynamicExtension;
      RootNamespace = rootNamespace;
    } // DynamicNamespaceInfo

    private String DetermineName()
    {
      // Root "App" with extension "Views" gives "App.Views"; String.Format renders a null
      // extension as empty, giving "App.".
      return String.Format("{0}.{1}", RootNamespace.Name, DynamicExtension);
    } // DetermineName
  } // DynamicNamespaceInfo
}
