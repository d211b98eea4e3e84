/*
 * A built-in enumeration type whose members are the currently known view definitions. Each read of
 * members, methods, variables or library goes through ComponentBinding, which rebuilds a private
 * ComplexTypeDefinition whenever the view definition service reports a newer timestamp. A rebuild
 * unregisters the entry types of the old members, clears the variables, then registers one
 * ViewEnumerationEntryTypeDefinition per view and adds it as a read-only member. The owner object
 * is created once and reused, and a rebuild only removes its variables.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Renravel.Common;
using Renravel.Common.Collection;
using Renravel.Common.Identifiers;
using Renravel.Common.Utility;
using MiriRa.Common;
using MiriRa.Expression;
using MiriRa.Project;
using MiriRa.View;
using MiriRa.BoundedContext;

namespace MiriRa.TypeDefinition
{
  public class ViewEnumerationTypeDefinition : StaticNameTypeDefinition, IComplexTypeDefinition
  {
      public ViewEnumerationTypeDefinition()
          : base("ViewEnumeration", "Views", CompositeMemberOwnerId, NamespaceInfo.Global)
      {
      }

    /// <summary>
    /// The same identifier is given to this type and to the composite owner it builds, so both
    /// carry one identity.
    /// </summary>
    private static readonly Identifier CompositeMemberOwnerId = new GuidIdentifier(Guid.Parse("d9cfeb60-e064-4c2e-8242-0f3df2bc7338"));
    /// <summary>
    /// Guards the rebuild so that concurrent readers do not build the member list twice.
    /// </summary>
    private readonly Object SyncLock = new Object();
    private ComplexTypeDefinition CompositeMemberOwner;
    /// <summary>
    /// Timestamp of the view service at the last rebuild; it starts at zero, so the first access
    /// always builds.
    /// </summary>
    private long LastUpdateTimestamp;

    /// <summary>
    /// Reading this can trigger a rebuild, like every other delegated property.
    /// </summary>
    public override bool HasMembers
    {
      get
      {
        return ComponentBinding.HasMembers;
      } // get
    } // HasMembers

    public override TypeInitializationMode TypeInitializationMode
    {
      get
      {
        return TypeInitializationMode.NotInitializable;
      }
    } // TypeInitializationMode


    /// <see cref="TypeDefinition.Classification"/>
    public override TypeDefinitionClassification Classification
    {
      get
      {
        return TypeDefinitionClassification.BuiltIn | TypeDefinitionClassification.Enum | TypeDefinitionClassification.DynamicViewRelatedEnumeration;
      }
    } // Classification


    public override bool IsDeclarable
    {
      get
      {
        return false;
      } // get
    } // IsDeclarable


    public override IModelDefinition ModelDefinition
    {
      get
      {
        return null;
      }
      // Assignments are ignored; the type never belongs to a model.
      set { }
    } // ModelDefinition


    public IEnumerable<IBasicVariableDefinition> Members
    {
      get
      {
        return ((ITypeMemberContainer)ComponentBinding).Members;
      } // get
    } // Members

    public IEnumerable<IMethodDefinition> Methods
    {
      get
      {
        return ComponentBinding.Methods;
      }
    } // Methods

    public IEnumerable<IVariableDefinition> Variables
    {
      get
      {
        return ComponentBinding.Variables;
      }
    } // Variables

    public ILibraryDefinition LibraryDefinition
    {
      get
      {
        return ComponentBinding.LibraryDefinition;
      } // get
    } // LibraryDefinition


    public ITypeDefinition ListItemTypeDefinition
    {
      get
      {
        return ComponentBinding.ListItemTypeDefinition;
      } // get
    } // ListItemTypeDefinition


    public IEnumerable<IBasicVariableDefinition> SimpleTypeMembers
    {
      get
      {
        return ComponentBinding.SimpleTypeMembers;
      } // get
    } // SimpleTypeMembers

    private ComplexTypeDefinition ComponentBinding
    {
      get
      {
        return RetrieveTypeDefinitions();
      }
    } // ComponentBinding

    /// <summary>
    /// The composite owner is cloned rather than shared, so later rebuilds in the copy do not alter
    /// the original's members. The copy still holds the same SyncLock object and timestamp.
    /// </summary>
    public override Object Clone()
    {
      try
      {
        ViewEnumerationTypeDefinition copy = ((ViewEnumerationTypeDefinition)MemberwiseClone());
        copy.CompositeMemberOwner = CompositeMemberOwner == null ? null : (ComplexTypeDefinition)CompositeMemberOwner.Clone();

        return copy;
      }
      catch (Exception e)
      {
        ExceptionLogger.LogException(e, "creating clone of [{0}]", this);
        throw;
      }
    } // Clone


    /// <summary>
    /// Each Add method goes through ComponentBinding, so a pending rebuild runs first and the
    /// method is attached to the refreshed owner.
    /// </summary>
    public void AddDynamicArgumentsMethod(String methodName, Func<IEnumerable<IArgumentDefinition>> determineArguments, ITypeDefinition returnTypeDefinition)
    {
      try
      {
        ComponentBinding.AddDynamicArgumentsMethod(methodName, determineArguments, returnTypeDefinition);
      }
      catch (Exception e)
      {
        ExceptionLogger.LogException(e, "adding dynamic type method [{0}] to type [{1}]", methodName, this);
        throw;
      }
    } // AddDynamicArgumentsMethod


    public void AddDynamicTypeMethod(String methodName, Func<IEnumerable<IExpression>, ITypeDefinition> determineDataTypeFunction)
    {
      try
      {
        ComponentBinding.AddDynamicTypeMethod(methodName, determineDataTypeFunction);
      }
      catch (Exception e)
      {
        ExceptionLogger.LogException(e, "adding dynamic type method [{0}] to type [{1}]", methodName, this);
        throw;
      }
    } // AddDynamicTypeMethod


    public void AddDynamicTypeMethod(String methodName, IEnumerable<IArgumentDefinition> arguments, Func<IEnumerable<IExpression>, ITypeDefinition> determineDataTypeFunction)
    {
      try
      {
        ComponentBinding.AddDynamicTypeMethod(methodName, arguments, determineDataTypeFunction);
      }
      catch (Exception e)
      {
        ExceptionLogger.LogException(e, "adding dynamic type method [{0}] to type [{1}]", methodName, this);
        throw;
      }
    } // AddDynamicTypeMethod


    public void AddMethod(String methodName, ITypeDefinition returnType)
    {
      try
      {
        ComponentBinding.AddMethod(methodName, returnType);
      }
      catch (Exception e)
      {
        ExceptionLogger.LogException(e, "adding method [{0}] of type [{1}] to type [{2}]", methodName, returnType, this);
        throw;
      }
    } // AddMethod


    /// <see cref="StaticNameTypeDefinition.GetInitializationMembers"/>
    protected override IEnumerable<IBasicVariableDefinition> GetInitializationMembers()
    {
      return Enumerable.Empty<IBasicVariableDefinition>();
    } // GetInitializationMembers

    private ComplexTypeDefinition RetrieveTypeDefinitions()
    {
      // Checked once without the lock for the cheap path and again inside it, because another
      // thread may finish the rebuild while this one waits.
      if (CompositeMemberOwner == null || ViewDefinitionService.Current.LastUpdateTimestamp > LastUpdateTimestamp)
      {
        lock (SyncLock)
        {
          if (CompositeMemberOwner == null || ViewDefinitionService.Current.LastUpdateTimestamp > LastUpdateTimestamp)
          {
            // This clears only the variables, so the null check below is true only on the very
            // first build.
            DestroyCompositeMemberOwner();

            if (CompositeMemberOwner == null)
            {
              CompositeMemberOwner = new ComplexTypeDefinition(Name, Namespace, CompositeMemberOwnerId);
              CompositeMemberOwner.UpdateClassification(Classification);
            }

            // Views are read from the global context each time. An empty result leaves the owner
            // with no members but still records the timestamp.
            IEnumerable<IViewDefinition> viewDefinitions = ViewDefinitionService.Current.RetrieveDefinitions(GlobalContext.Current);
            if (viewDefinitions.IsNotEmpty())
            {
              foreach (IViewDefinition viewDefinition in viewDefinitions)
              {
                ViewEnumerationEntryTypeDefinition viewEnumerationEntryTypeDefinition = new ViewEnumerationEntryTypeDefinition(viewDefinition);
                TypeDefinitionService.Current.RegisterType(viewEnumerationEntryTypeDefinition);
                // The member name joins group and view name with no separator: group "Admin" and
                // view "Users" give "AdminUsers"; a null group gives "Users".
                String viewName = String.Format("{0}{1}", ((IViewElementContainerDefinition)viewDefinition).GroupName ?? String.Empty, ((INamespaceProvider)viewDefinition).Name ?? String.Empty);
                CompositeMemberOwner.AddReadOnlyMember(viewName, viewEnumerationEntryTypeDefinition);
              }
            }

            // A stored 5 against a service value of 7 triggers this rebuild and stores 7, and
            // later reads skip rebuilding until the service value grows again.
            LastUpdateTimestamp = ViewDefinitionService.Current.LastUpdateTimestamp;
          }
        }
      }

      return CompositeMemberOwner;
    } // RetrieveTypeDefinitions

    /// <summary>
    /// Old entry types are unregistered before their variables are removed, so the type service
    /// keeps no entries for views that may have gone.
    /// </summary>
    private void DestroyCompositeMemberOwner()
    {
      if (CompositeMemberOwner != null)
      {
        foreach (IVariableDefinition variableDefinition in CompositeMemberOwner.Variables)
        {
          TypeDefinitionService.Current.UnregisterType(variableDefinition.DataType);
        }

        CompositeMemberOwner.RemoveVariables(CompositeMemberOwner.Variables);
      }
    } // DestroyCompositeMemberOwner

  } // ViewEnumerationTypeDefinition
}
