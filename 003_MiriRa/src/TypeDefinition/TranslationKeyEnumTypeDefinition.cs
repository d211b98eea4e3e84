using MiriRa.Common;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Renravel.Common;
using Renravel.Common.Identifiers;
using MiriRa.BoundedContext;
using MiriRa.Configuration;
using MiriRa.Expression;
using MiriRa.Localization;
using MiriRa.Project;
using MiriRa.VariableDefinition;

namespace MiriRa.TypeDefinition
{
  /// <summary>
  /// Defines a translation key as an enum type by representing it as a standard complex type of all
  /// possible enum search results and therefore has access to all those methods.
  /// </summary>
  public class TranslationKeyEnumTypeDefinition : StaticNameTypeDefinition, IComplexTypeDefinition
  {
      public TranslationKeyEnumTypeDefinition()
          : base("TranslationKeyEnum", "TranslationKeys", _identifier, NamespaceInfo.Global)
      {
      }

    /// <summary>
    /// Fixed identifier given to the backing complex type, so every rebuild of it keeps the same
    /// id.
    /// </summary>
    private static readonly Identifier _identifier =
      new GuidIdentifier(Guid.Parse("acb10c4b-c7c6-4c95-956e-680d43f1bc0c"));

    /// <summary>
    /// Guards the rebuild of the backing complex type so that only one thread repopulates it at a
    /// time.
    /// </summary>
    private readonly object _lock = new object();
    private ComplexTypeDefinition _typeDefinition;
    /// <summary>
    /// Locale service timestamp at the last rebuild; a newer service timestamp marks the members as
    /// stale.
    /// </summary>
    private long _lastUpdateTimestamp;

    /// <summary>
    /// Every member-related property goes through _TypeDefinition, so reading any of them may first
    /// rebuild the members from the current translation keys.
    /// </summary>
    public override bool HasMembers => _TypeDefinition.HasMembers;

    public override TypeInitializationMode TypeInitializationMode => TypeInitializationMode.NotInitializable;

    public override TypeDefinitionClassification Classification =>
      TypeDefinitionClassification.BuiltIn
        | TypeDefinitionClassification.Enum
        | TypeDefinitionClassification.DynamicSystemProvidedEnumeration;

    public override bool IsDeclarable => false;

    public override IModelDefinition ModelDefinition { get => null; set { } }

    public IEnumerable<IBasicVariableDefinition> Members => ((ITypeMemberContainer)_TypeDefinition).Members;

    public IEnumerable<IMethodDefinition> Methods => _TypeDefinition.Methods;

    public IEnumerable<IVariableDefinition> Variables => _TypeDefinition.Variables;

    public ILibraryDefinition LibraryDefinition => _TypeDefinition.LibraryDefinition;

    public ITypeDefinition ListItemTypeDefinition => _TypeDefinition.ListItemTypeDefinition;

    public IEnumerable<IBasicVariableDefinition> SimpleTypeMembers => _TypeDefinition.SimpleTypeMembers;

    #region Properties

    /// <summary>
    /// Gets the underlying complex type so that all read only properties return the correct values
    /// for this type definition.
    /// </summary>
    private ComplexTypeDefinition _TypeDefinition => _GetOrCreateTypeDefinition();

    #endregion

    #region Methods

    /// <summary>
    /// Creates a copy of this type definition, including its underlying complex type.
    /// </summary>
    /// <returns>The copy.</returns>
    public override object Clone()
    {
      try
      {
        TranslationKeyEnumTypeDefinition klone = (TranslationKeyEnumTypeDefinition) MemberwiseClone();
        // MemberwiseClone shares the backing type and lock object, so the backing type is cloned
        // to keep the copy's members separate; a null backing type stays null and is built on
        // first use.
        klone._typeDefinition = (ComplexTypeDefinition) _typeDefinition?.Clone();
        return klone;
      }
      catch (Exception ex)
      {
        ExceptionLogger.LogException(ex, "creating clone of [{0}]", this);
        throw;
      }
    }

    /// <summary>
    /// Adds a dynamic method just like any other except that the arguments
    /// cannot be determined until usage, because (for any number of reasons)
    /// they may be rule/mode/process-specific.
    /// </summary>
    /// <param name="methodName">The name of the method to add.</param>
    /// <param name="determineArguments">A function to determine the valid arguments for the
    /// method (at need be binds the method's source object).</param>
    /// <param name="returnTypeDefinition">The return type to use for the method.</param>
    public void AddDynamicArgumentsMethod(
      string methodName, Func<IEnumerable<IArgumentDefinition>> determineArguments, ITypeDefinition returnTypeDefinition)
    {
      // Calling _TypeDefinition may first rebuild the translation-key members before the method is
      // added.
      try
      {
        _TypeDefinition.AddDynamicArgumentsMethod(methodName, determineArguments, returnTypeDefinition);
      }
      catch (Exception ex)
      {
        ExceptionLogger.LogException(ex, "adding dynamic type method [{0}] to type [{1}]", methodName, this);
        throw;
      }
    }

    /// <summary>
    /// Adds a method that generates its return type based on the supplied function.
    /// </summary>
    /// <param name="methodName">The if of the method to add.</param>
    /// <param name="determineDataTypeFunction">A function to determine the return type.</param>
    public void AddDynamicTypeMethod(
      string methodName, Func<IEnumerable<IExpression>, ITypeDefinition> determineDataTypeFunction)
    {
      try
      {
        _TypeDefinition.AddDynamicTypeMethod(methodName, determineDataTypeFunction);
      }
      catch (Exception ex)
      {
        ExceptionLogger.LogException(ex, "adding dynamic type method [{0}] to type [{1}]", methodName, this);
        throw;
      }
    }

    /// <summary>
    /// Adds a method that generates its return type based on the supplied function.
    /// </summary>
    /// <param name="methodName">The if of the method to add.</param>
    /// <param name="arguments">The method arguments.</param>
    /// <param name="determineDataTypeFunction">A function to determine the return type.</param>
    public void AddDynamicTypeMethod(
      string methodName,
      IEnumerable<IArgumentDefinition> arguments,
      Func<IEnumerable<IExpression>, ITypeDefinition> determineDataTypeFunction)
    {
      try
      {
        _TypeDefinition.AddDynamicTypeMethod(methodName, arguments, determineDataTypeFunction);
      }
      catch (Exception ex)
      {
        ExceptionLogger.LogException(ex, "adding dynamic type method [{0}] to type [{1}]", methodName, this);
        throw;
      }
    }

    /// <summary>
    /// Adds a method to the type.
    /// </summary>
    /// <param name="methodName">The name of the method to add.</param>
    /// <param name="returnType">The return type of the method.</param>
    public void AddMethod(string methodName, ITypeDefinition returnType)
    {
      try
      {
        _TypeDefinition.AddMethod(methodName, returnType);
      }
      catch (Exception ex)
      {
        ExceptionLogger.LogException(ex, "adding method [{0}] of type [{1}] to type [{2}]", methodName, returnType,
          this);
        throw;
      }
    }

    /// <summary>
    /// Translation keys are never initialized as values, so no members take part in initialization.
    /// </summary>
    protected override IEnumerable<IBasicVariableDefinition> GetInitializationMembers()
    {
      return Enumerable.Empty<IBasicVariableDefinition>();
    }

    /// <summary>
    /// Builds the backing type on first use and rebuilds its members whenever the locale service
    /// reports a newer timestamp than the last rebuild.
    /// </summary>
    private ComplexTypeDefinition _GetOrCreateTypeDefinition()
    {
      // The unlocked check skips the lock on the common path; it is repeated inside the lock
      // because another thread may have rebuilt the type while this one waited.
      if (_typeDefinition == null
        || LocaleDefinitionService.Current.LastUpdateTimestamp > _lastUpdateTimestamp)
        lock (_lock)
          if (_typeDefinition == null
            || LocaleDefinitionService.Current.LastUpdateTimestamp > _lastUpdateTimestamp)
          {
            // Existing variables are removed rather than the type being recreated, so methods
            // added through this class survive a refresh.
            if (_typeDefinition != null)
              _typeDefinition.RemoveVariables(_typeDefinition.Variables);


            if (_typeDefinition == null)
            {
              _typeDefinition = new ComplexTypeDefinition(Name, Namespace, _identifier);
              _typeDefinition.UpdateClassification(Classification);
            }

            // Keys are taken from the project's default locale only; each key becomes a read-only
            // text member named after it.
            IEnumerable<string> possibleResults =
              LocaleDefinitionService.Current.FindAllTranslationKeys(
                ProjectDefinition.Current.DisplaySettings.DefaultLocale, GlobalContext.Current);
            TextTypeDefinition stringDefinition = new TextTypeDefinition();
            if (possibleResults.IsNotEmpty())
              foreach (string id in possibleResults)
                _typeDefinition.AddReadOnlyMember(id, stringDefinition);

            // Recorded only after the members are filled, so a failure during the rebuild leaves
            // the type stale and it is retried on the next access.
            _lastUpdateTimestamp = LocaleDefinitionService.Current.LastUpdateTimestamp;
          }


      return _typeDefinition;
    }

    #endregion
  }
}
