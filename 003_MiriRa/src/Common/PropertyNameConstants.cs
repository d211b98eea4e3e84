namespace MiriRa
{
    /// <summary>
    /// Names of the properties of the view element and view element container definitions, raised in their change notifications.
    /// </summary>
    public static class ViewElementPropertyNames
    {
        public const string BasedOn = "BasedOn";
        public const string BehaviorParameterDataType = "BehaviorParameterDataType";
        public const string DefaultIcon = "DefaultIcon";
        public const string DisplayFieldDetails = "DisplayFieldDetails";
        public const string FileDirectoryProperty = "FileDirectoryProperty";
        public const string FileFilterProperty = "FileFilterProperty";
        public const string FileNamesProperty = "FileNamesProperty";
        public const string GroupName = "GroupName";
        public const string HoverIcon = "HoverIcon";
        public const string InnerEntityDefinition = "InnerEntityDefinition";
        public const string IsAutoReferenced = "IsAutoReferenced";
        public const string IsBuiltInElement = "IsBuiltInElement";
        public const string IsDownload = "IsDownload";
        public const string IsIgnoredOnPreview = "IsIgnoredOnPreview";
        public const string IsListTypeBehaviorParameter = "IsListTypeBehaviorParameter";
        public const string IsLocalIgnoredOnPreview = "IsLocalIgnoredOnPreview";
        public const string IsLocalListTypeBehaviorParameter = "IsLocalListTypeBehaviorParameter";
        public const string IsLocalValueProvider = "IsLocalValueProvider";
        public const string IsSystemElement = "IsSystemElement";
        public const string IsValueProvider = "IsValueProvider";
        public const string IsWebConfigParameterProvider = "IsWebConfigParameterProvider";
        public const string LocalBehaviorParameterDataType = "LocalBehaviorParameterDataType";
        public const string LocalDisplayFieldDetails = "LocalDisplayFieldDetails";
        public const string LocalTranslationKeys = "LocalTranslationKeys";
        public const string ParameterDataTypeFromRelatedEntity = "ParameterDataTypeFromRelatedEntity";
        public const string ProcessProperties = "ProcessProperties";
        public const string Properties = "Properties";
        public const string PropertyDefaultValues = "PropertyDefaultValues";
        public const string ReferencedResources = "ReferencedResources";
        public const string UiActions = "UiActions";
        public const string UiActionsCount = "UiActionsCount";
        public const string ViewElementContainerProperties = "ViewElementContainerProperties";
        public const string ViewElementDisplayName = "ViewElementDisplayName";
        public const string WebConfigMimeMaps = "WebConfigMimeMaps";
        public const string WebConfigParameters = "WebConfigParameters";
        public const string lb = "lb";
    }

    /// <summary>
    /// Names of the properties of type definitions and service references, raised in their change notifications.
    /// </summary>
    public static class PropertyNames
    {
        public const string InnerTypeDefinition = "InnerTypeDefinition";
        public const string IsClone = "IsClone";
        public const string IsImmutable = "IsImmutable";
        public const string Name = "Name";
        public const string Namespace = "Namespace";
        public const string NullableItemTypeDefinition = "NullableItemTypeDefinition";
        public const string ReferenceType = "ReferenceType";
        public const string ServiceAddresses = "ServiceAddresses";
    }

    /// <summary>
    /// Names of the properties of model definitions, raised in their change notifications.
    /// </summary>
    public static class ModelDefinitionPropertyArguments
    {
        public const string Dependencies = "Dependencies";
        public const string Description = "Description";
        public const string IsClone = "IsClone";
        public const string IsImmutable = "IsImmutable";
        public const string Namespace = "Namespace";
        public const string QualifiedName = "QualifiedName";
        public const string Reference = "Reference";
    }

    /// <summary>
    /// Names of the properties of model definitions, raised in their change notifications.
    /// </summary>
    public static class ModelDefinitionProperties
    {
        public const string BasedOn = "BasedOn";
        public const string InheritanceRoot = "InheritanceRoot";
        public const string IsDerived = "IsDerived";
        public const string IsDifferentFromParent = "IsDifferentFromParent";
        public const string IsMerged = "IsMerged";
        public const string RootDescription = "RootDescription";
    }

    /// <summary>
    /// Names of the properties of service reference definitions, raised in their change notifications.
    /// </summary>
    public static class ModelServiceProperty
    {
        public const string ReferenceType = "ReferenceType";
        public const string ServiceAddresses = "ServiceAddresses";
        public const string ServiceAddressesToDelete = "ServiceAddressesToDelete";
    }

    /// <summary>
    /// Names of the properties of entity definition properties, raised in their change notifications.
    /// </summary>
    public static class EntityDefinitionPropertyProperties
    {
        public const string ChildEntityDefinition = "ChildEntityDefinition";
        public const string IsList = "IsList";
        public const string IsOverridden = "IsOverridden";
        public const string IsReadOnly = "IsReadOnly";
        public const string PropertyTypeId = "PropertyTypeId";
    }

    /// <summary>
    /// Names of the properties of type definitions, raised in their change notifications.
    /// </summary>
    public static class TypeDefinitionPropertyNames
    {
        public const string BaseTypeDefinition = "BaseTypeDefinition";
        public const string IsClone = "IsClone";
        public const string IsDeclarable = "IsDeclarable";
        public const string IsImmutable = "IsImmutable";
    }

    /// <summary>
    /// Names of the properties of editable components, raised in their change notifications.
    /// </summary>
    public static class EditableComponentProperty
    {
        public const string IsClone = "IsClone";
        public const string IsImmutable = "IsImmutable";
    }

    /// <summary>
    /// Names of the properties of model identifiers, raised in their change notifications.
    /// </summary>
    public static class ModelIdentifierProperty
    {
        public const string Namespace = "Namespace";
        public const string QualifiedName = "QualifiedName";
    }

    /// <summary>
    /// Names of the properties of model taxonomy, raised in their change notifications.
    /// </summary>
    public static class ModelTaxonomyProperty
    {
        public const string Description = "Description";
    }

    /// <summary>
    /// Names of the properties of entity definitions, raised in their change notifications.
    /// </summary>
    public static class EntityDefinitionProperties
    {
        public const string TargetChangeSetId = "TargetChangeSetId";
    }

    /// <summary>
    /// Names of the properties of a missing view element pack definition, raised in its change notifications.
    /// </summary>
    public static class t_PropertyChangedEventArgs
    {
        public const string Description = "Description";
        public const string GroupName = "GroupName";
        public const string IsClone = "IsClone";
        public const string IsImmutable = "IsImmutable";
        public const string Namespace = "Namespace";
        public const string PropertyNamespace = "PropertyNamespace";
        public const string QualifiedName = "QualifiedName";
        public const string ViewDiagramModel = "ViewDiagramModel";
        public const string ViewElementPackDefinitionProperties = "ViewElementPackDefinitionProperties";
    }
}
