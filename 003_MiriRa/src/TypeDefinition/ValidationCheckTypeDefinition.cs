/*
 * Describes a validation check as a built-in complex type hidden from IntelliSense. The
 * constructor fills its members at once, so every instance gets the same fixed set: text fields
 * for name, severity, message, category and fix, three yes/no flags and a test.
 */
using System;
using Renravel.Common.Identifiers;
using MiriRa.Configuration;

namespace MiriRa.TypeDefinition
{
  public class ValidationCheckTypeDefinition : ComplexTypeDefinition
  {
      public ValidationCheckTypeDefinition()
          : base("ValidationCheck", NamespaceInfo.Global, _identifier)
      {
          Initialize();
      }

    private static readonly Identifier _identifier =
      new GuidIdentifier(Guid.Parse("5A00EABE-8D06-46E3-9E7D-531F905C4CBD"));

    public override TypeDefinitionClassification Classification =>
      TypeDefinitionClassification.BuiltIn | TypeDefinitionClassification.ExcludedFromIntelliSense;

    public override TypeInitializationMode TypeInitializationMode => TypeInitializationMode.NotInitializable;

    #region Methods

    private void Initialize()
    {
      AddMember("Name", new TextTypeDefinition());
      AddMember("SeverityLevel", new TextTypeDefinition());
      AddMember("Message", new TextTypeDefinition());
      AddMember("Category", new TextTypeDefinition());
      AddMember("Fix", new TextTypeDefinition());
      // The yes/no flags refer to the configured yes/no type by identifier through a lazy
      // reference, read from Settings.Current when the instance is built.
      AddMember("IsSuppressed", new LazyComplexTypeDefinition(Settings.Current.YesNoQuestionIdentifier));
      AddMember("IsOverridden", new LazyComplexTypeDefinition(Settings.Current.YesNoQuestionIdentifier));
      AddMember("IsOverridable", new LazyComplexTypeDefinition(Settings.Current.YesNoQuestionIdentifier));
      AddMember("Test", new TestTypeDefinition());
    }

    #endregion
  }
}
