using System;
using System.Collections.Generic;
using System.Linq;
using Renravel.Common;
using MiriRa.BoundedContext;
using MiriRa.Common;
using MiriRa.ExternalService;
using MiriRa.Process;
using MiriRa.Translation;
using MiriRa.WebService;
using Debugging;

namespace MiriRa.TypeDefinition
{
    /// <summary>
    /// Helpful extension methods.
    /// </summary>
    public static class TypeDefinitionExtensions
    {
        /// <summary>
        /// Resolves the type reference for a particular operating context.
        /// </summary>
        /// <param name="typeDefinitionService">the type definition service</param>
        /// <param name="typeReference">the type reference</param>
        /// <param name="operatingContext">the operating context</param>
        /// <returns>the type definition</returns>
        public static ITypeDefinition ResolveTypeReference(this ITypeDefinitionService typeDefinitionService, TypeReference typeReference, IOperatingContext operatingContext)
        {
            try
            {
                // The general lookup runs first, so a type that is registered directly always wins
                // over the process and data-transfer fallbacks below; those fallbacks only run
                // when this returns null.
                var retVal = typeDefinitionService.FindTypeDefinitions(typeDefinition => typeReference.IsReferenceFor(typeDefinition, operatingContext), operatingContext).FirstOrDefault();
                // A name ending in "Process" may refer to a process definition whose own type name
                // lacks that suffix, so this lookup goes through the process definition services
                // instead of the plain type list.
                if (retVal == null && typeReference.TypeName.EndsWith("Process"))
                    retVal = FindProcessTypeReference(typeReference, operatingContext);
                // This fallback runs even when the name also ended in "Process" and that search
                // found nothing. A reference can therefore go through both fallbacks before null
                // is returned.
                if (retVal == null && typeReference.TypeNamespace.EndsWith("DataTransfer"))
                    retVal = FindDataTransferTypeReference(typeDefinitionService, typeReference, operatingContext);
                // Null here means no registered type, process type or data-transfer type matched;
                // callers must handle that case.
                return retVal;
            }
            catch (Exception ex)
            {
                // The exception is logged with the reference and then rethrown unchanged, so
                // callers still see the original failure and its stack trace.
                ExceptionLogger.LogException(ex, "resolving type reference [{0}]", typeReference);
                throw;
            }
        }
        
        /// <summary>
        /// Retrieves whether this type definition is the reference for a particular operating context. This takes into account any type replacement/translation.
        /// </summary>
        /// <param name="typeReference">the type reference</param>
        /// <param name="typeDefinition">the type definition</param>
        /// <param name="operatingContext">the operating context</param>
        /// <returns>whether this type definition is a reference</returns>
        public static bool IsReferenceFor(this TypeReference typeReference, ITypeDefinition typeDefinition, IOperatingContext operatingContext)
        {
            try
            {
                if (typeDefinition.Name != typeReference.TypeName)
                    return false;

                // The reference namespace has ".Model" removed by RemoveAll before it is compared
                // with the definition's localized namespace. The comparison therefore ignores that
                // segment wherever it appears in the namespace.
                var fixedModelNamepace = typeReference.TypeNamespace.RemoveAll(".Model");
                // A definition in the global namespace matches any reference namespace once the
                // names are equal, so global types resolve from every namespace.
                if (typeDefinition.Namespace.LocalizedName == fixedModelNamepace || typeDefinition.Namespace == NamespaceInfo.Global)
                    return true;

                // The replacement type is only consulted after the definition's own namespace
                // fails to match. This lets a reference written against the replaced type's
                // namespace still resolve to the original definition.
                var repacementType = typeDefinition.FindReplacementType(operatingContext);
                // Only the namespace of the replacement is compared. The name was already checked
                // against the original definition, not the replacement.
                return repacementType.Namespace.LocalizedName == fixedModelNamepace || repacementType.Namespace == NamespaceInfo.Global;
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "determining if type matches reference");
                throw;
            }
        }

        /// <summary>
        /// Retrieves whether this type definition is the process reference for a particular operating context. This takes into account any type replacement/translation.
        /// </summary>
        /// <param name="typeReference">the type reference</param>
        /// <param name="typeDefinition">the type definition</param>
        /// <param name="operatingContext">the operating context</param>
        /// <returns>whether this type definition is a reference</returns>
        public static bool IsProcessReferenceFor(this TypeReference typeReference, ITypeDefinition typeDefinition, IOperatingContext operatingContext)
        {
            try
            {
                // The reference name has "Process" removed by RemoveLastOccurrence, because the
                // process definition's type is named without that suffix.
                var processName = typeReference.TypeName.RemoveLastOccurrence("Process");
                if (typeDefinition.Name != processName)
                    return false;

                // Unlike IsReferenceFor, this removes only ".Process" and leaves ".Model" in
                // place. It also has no global-namespace shortcut for the original definition; the
                // global test applies only to the replacement type.
                var fixedModelNamepace = typeReference.TypeNamespace.RemoveLastOccurrence(".Process");
                if (typeDefinition.Namespace.LocalizedName == fixedModelNamepace)
                    return true;

                var repacementType = typeDefinition.FindReplacementType(operatingContext);
                return repacementType.Namespace.LocalizedName == fixedModelNamepace || repacementType.Namespace == NamespaceInfo.Global;
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "determining if type matches reference");
                throw;
            }
        }

        /// <summary>
        /// Retrieves whether this type definition is the data transfer reference for a particular operating context. This takes into account any type replacement/translation.
        /// </summary>
        /// <param name="typeReference">the type reference</param>
        /// <param name="typeDefinition">the type definition</param>
        /// <param name="operatingContext">the operating context</param>
        /// <returns>whether this type definition is a reference</returns>
        public static bool IsDataTransferReferenceFor(this TypeReference typeReference, ITypeDefinition typeDefinition, IOperatingContext operatingContext)
        {
            try
            {
                // ModelDefinition is checked before the other conditions, so definitions without a
                // model never match. There is also no replacement-type fallback here, unlike the
                // process variants.
                if (typeDefinition.ModelDefinition != null && typeDefinition.IsDataTransfer() && typeDefinition.Name == typeReference.TypeName && typeReference.TypeNamespace.EndsWith("DataTransfer"))
                {
                    // A data-transfer reference lives in a namespace ending in ".DataTransfer".
                    // The definition must sit in the namespace with that segment removed.
                    var modelDataTransferNamepace = typeReference.TypeNamespace.RemoveLastOccurrence(".DataTransfer");
                    if (typeDefinition.Namespace.LocalizedName == modelDataTransferNamepace)
                        return true;
                }
                // A false result here covers every failed condition, including a null
                // ModelDefinition.
                return false;
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "determining if type matches reference");
                throw;
            }
        }

        /// <summary>
        /// Retrieves whether this type definition is the external process reference for a particular operating context. This takes into account any type replacement/translation.
        /// </summary>
        /// <param name="typeReference">the type reference</param>
        /// <param name="typeDefinition">the type definition</param>
        /// <param name="operatingContext">the operating context</param>
        /// <returns>whether this type definition is a reference</returns>
        public static bool IsExternalProcessReferenceFor(this TypeReference typeReference, ITypeDefinition typeDefinition, IOperatingContext operatingContext)
        {
            try
            {
                // Every service-process check shares the same shape: the name must equal the
                // reference name without "Process", and the reference namespace must contain the
                // kind's marker segment.
                var processName = typeReference.TypeName.RemoveLastOccurrence("Process");
                if (typeDefinition.Name != processName)
                    return false;

                // Contains is used here rather than EndsWith, so the marker may appear anywhere in
                // the namespace. Only its last occurrence is removed below.
                if (!typeReference.TypeNamespace.Contains(".ExternalProcessReference"))
                    return false;

                // The definition's namespace is expected to equal the reference namespace with the
                // marker segment removed.
                var modelProcessNamepace = typeReference.TypeNamespace.RemoveLastOccurrence(".ExternalProcessReference");
                if (typeDefinition.Namespace.LocalizedName == modelProcessNamepace)
                    return true;

                // As in the other checks, the replacement type matches either on the stripped
                // namespace or on being global.
                var repacementType = typeDefinition.FindReplacementType(operatingContext);
                return repacementType.Namespace.LocalizedName == modelProcessNamepace || repacementType.Namespace == NamespaceInfo.Global;
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "determining if type matches reference");
                throw;
            }
        }

        /// <summary>
        /// Retrieves whether this type definition is the SOAP process reference for a particular operating context. This takes into account any type replacement/translation.
        /// </summary>
        /// <param name="typeReference">the type reference</param>
        /// <param name="typeDefinition">the type definition</param>
        /// <param name="operatingContext">the operating context</param>
        /// <returns>whether this type definition is a reference</returns>
        public static bool IsSoapServiceProcessReferenceFor(this TypeReference typeReference, ITypeDefinition typeDefinition, IOperatingContext operatingContext)
        {
            try
            {
                var processName = typeReference.TypeName.RemoveLastOccurrence("Process");
                if (typeDefinition.Name != processName)
                    return false;

                // A missing ".SoapServiceReference" segment rejects the reference before the
                // replacement type is looked up.
                if (!typeReference.TypeNamespace.Contains(".SoapServiceReference"))
                    return false;

                var modelProcessNamepace = typeReference.TypeNamespace.RemoveLastOccurrence(".SoapServiceReference");
                if (typeDefinition.Namespace.LocalizedName == modelProcessNamepace)
                    return true;

                var repacementType = typeDefinition.FindReplacementType(operatingContext);
                return repacementType.Namespace.LocalizedName == modelProcessNamepace || repacementType.Namespace == NamespaceInfo.Global;
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "determining if type matches reference");
                throw;
            }
        }

        /// <summary>
        /// Retrieves whether this type definition is the REST process reference for a particular operating context. This takes into account any type replacement/translation.
        /// </summary>
        /// <param name="typeReference">the type reference</param>
        /// <param name="typeDefinition">the type definition</param>
        /// <param name="operatingContext">the operating context</param>
        /// <returns>whether this type definition is a reference</returns>
        public static bool IsRestServiceProcessReferenceFor(this TypeReference typeReference, ITypeDefinition typeDefinition, IOperatingContext operatingContext)
        {
            try
            {
                var processName = typeReference.TypeName.RemoveLastOccurrence("Process");
                if (typeDefinition.Name != processName)
                    return false;

                // A missing ".RestServiceReference" segment rejects the reference before the
                // replacement type is looked up.
                if (!typeReference.TypeNamespace.Contains(".RestServiceReference"))
                    return false;

                var modelProcessNamepace = typeReference.TypeNamespace.RemoveLastOccurrence(".RestServiceReference");
                if (typeDefinition.Namespace.LocalizedName == modelProcessNamepace)
                    return true;

                var repacementType = typeDefinition.FindReplacementType(operatingContext);
                return repacementType.Namespace.LocalizedName == modelProcessNamepace || repacementType.Namespace == NamespaceInfo.Global;
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "determining if type matches reference");
                throw;
            }
        }

        /// <summary>
        /// Retrieves whether this type definition is the GRPC process reference for a particular operating context. This takes into account any type replacement/translation.
        /// </summary>
        /// <param name="typeReference">the type reference</param>
        /// <param name="typeDefinition">the type definition</param>
        /// <param name="operatingContext">the operating context</param>
        /// <returns>whether this type definition is a reference</returns>
        public static bool IsGrpcServiceProcessReferenceFor(this TypeReference typeReference, ITypeDefinition typeDefinition, IOperatingContext operatingContext)
        {
            try
            {
                var processName = typeReference.TypeName.RemoveLastOccurrence("Process");
                if (typeDefinition.Name != processName)
                    return false;

                // A missing ".GrpcServiceReference" segment rejects the reference before the
                // replacement type is looked up.
                if (!typeReference.TypeNamespace.Contains(".GrpcServiceReference"))
                    return false;

                var modelProcessNamepace = typeReference.TypeNamespace.RemoveLastOccurrence(".GrpcServiceReference");
                if (typeDefinition.Namespace.LocalizedName == modelProcessNamepace)
                    return true;

                var repacementType = typeDefinition.FindReplacementType(operatingContext);
                return repacementType.Namespace.LocalizedName == modelProcessNamepace || repacementType.Namespace == NamespaceInfo.Global;
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "determining if type matches reference");
                throw;
            }
        }

        /// <summary>
        /// Retrieves whether this type is an enum.
        /// </summary>
        /// <param name="typeDefinition">the type definition</param>
        /// <returns>whether this is an enum</returns>
        public static bool IsEnum(this ITypeDefinition typeDefinition)
        {
            try
            {
                // HasFlag is true when the Enum bits are set, even if other classification flags
                // are set too, so a type can satisfy several of these tests at once.
                return typeDefinition.Classification.HasFlag(TypeDefinitionClassification.Enum);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "determining if a type is an enum");
                throw;
            }
        }

        /// <summary>
        /// Retrieves whether this type is an enum entry provider.
        /// </summary>
        /// <param name="typeDefinition">the type definition</param>
        /// <returns>whether this is an enum entry provider</returns>
        public static bool IsEnumEntryProvider(this ITypeDefinition typeDefinition)
        {
            try
            {
                return typeDefinition.Classification.HasFlag(TypeDefinitionClassification.EnumEntryProvider);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "determining if a type is an enum entry provider");
                throw;
            }
        }

        /// <summary>
        /// Retrieves whether this type is built-in.
        /// </summary>
        /// <param name="typeDefinition">the type definition</param>
        /// <returns>whether this type definition is built-in</returns>
        public static bool IsBuiltIn(this ITypeDefinition typeDefinition)
        {
            try
            {
                return typeDefinition.Classification.HasFlag(TypeDefinitionClassification.BuiltIn);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "determining if a type is built in");
                throw;
            }
        }

        /// <summary>
        /// Retrieves whether this type is missing.
        /// </summary>
        /// <param name="typeDefinition">the type definition</param>
        /// <returns>whether this is a missing type definition</returns>
        public static bool IsMissing(this ITypeDefinition typeDefinition)
        {
            try
            {
                return typeDefinition.Classification.HasFlag(TypeDefinitionClassification.Missing);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "determining if a type is a missing type");
                throw;
            }
        }

        /// <summary>
        /// Retrieves whether this type is a convertible type.
        /// </summary>
        /// <param name="typeDefinition">the type definition</param>
        /// <returns>whether this is a convertible</returns>
        public static bool IsConvertible(this ITypeDefinition typeDefinition)
        {
            try
            {
                return typeDefinition.Classification.HasFlag(TypeDefinitionClassification.Convertible);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "determining if a type is convertible");
                throw;
            }
        }

        /// <summary>
        /// Retrieves whether this type is an entity.
        /// </summary>
        /// <param name="typeDefinition">the type definition</param>
        /// <returns>whether this is an entity</returns>
        public static bool IsEntity(this ITypeDefinition typeDefinition)
        {
            try
            {
                return typeDefinition.Classification.HasFlag(TypeDefinitionClassification.Entity);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "determining if a type is an entity");
                throw;
            }
        }

        /// <summary>
        /// Retrieves whether this type is a data transfer.
        /// </summary>
        /// <param name="typeDefinition">the type definition</param>
        /// <returns>whether this is a data transfer</returns>
        public static bool IsDataTransfer(this ITypeDefinition typeDefinition)
        {
            try
            {
                return typeDefinition.Classification.HasFlag(TypeDefinitionClassification.DataTransfer);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "determining if a type is a data transfer");
                throw;
            }
        }

        /// <summary>
        /// Retrieves whether this type is a view element.
        /// </summary>
        /// <param name="typeDefinition">the type definition</param>
        /// <returns>whether this is a view element</returns>
        public static bool IsViewElement(this ITypeDefinition typeDefinition)
        {
            try
            {
                return typeDefinition.Classification.HasFlag(TypeDefinitionClassification.ViewElement);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "determining if a type is a view element");
                throw;
            }
        }

        /// <summary>
        /// Retrieves whether this type is a view element pack.
        /// </summary>
        /// <param name="typeDefinition">the type definition</param>
        /// <returns>whether this is a view element pack</returns>
        public static bool IsViewElementPack(this ITypeDefinition typeDefinition)
        {
            try
            {
                return typeDefinition.Classification.HasFlag(TypeDefinitionClassification.ViewElementPack);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "determining if a type is a view element pack");
                throw;
            }
        }
        /// <summary>
        /// Retrieves whether this type is a nullable wrapper.
        /// </summary>
        /// <param name="typeDefinition">the type definition</param>
        /// <returns>whether this is a nullable wrapper</returns>
        public static bool IsNullableWrapper(this ITypeDefinition typeDefinition)
        {
            try
            {
                // This is the only flag test that accepts a null definition and returns false for
                // it. The other flag tests dereference Classification directly.
                return typeDefinition != null && typeDefinition.Classification.HasFlag(TypeDefinitionClassification.NullableWrapper);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "determining if a type is a nullable wrapper");
                throw;
            }
        }
        /// <summary>
        /// Retrieves whether this type is a list.
        /// </summary>
        /// <param name="typeDefinition">the type definition</param>
        /// <returns>whether this is a list</returns>
        public static bool IsList(this ITypeDefinition typeDefinition)
        {
            try
            {
                return typeDefinition.Classification.HasFlag(TypeDefinitionClassification.List);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "determining if a type is a list");
                throw;
            }
        }

        /// <summary>
        /// Retrieves the normalized name
        /// </summary>
        /// <param name="typeDefinition">the type definition</param>
        /// <returns>the normalized name</returns>
        public static string NormalizedName(this ITypeDefinition typeDefinition)
        {
            try
            {
                // Normalization is delegated to the current translation model service, so the
                // result depends on that service's state when this is called.
                return TranslationModelManagementService.Current.RetrieveNormalizedName(typeDefinition);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "getting normalized name for type [{0}]", typeDefinition);
                throw;
            }
        }

        /// <summary>
        /// Retrieves the normalized namespace
        /// </summary>
        /// <param name="typeDefinition">the type definition</param>
        /// <returns>the normalized namespace</returns>
        public static string NormalizedQualifiedName(this ITypeDefinition typeDefinition)
        {
            try
            {
                // The qualified form comes from the same current service as NormalizedName.
                return TranslationModelManagementService.Current.RetrieveNormalizedQualifiedName(typeDefinition);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "getting normalized qualified name for type [{0}]", typeDefinition);
                throw;
            }
        }

        /// <summary>
        /// Finds the replacement type for a type.
        /// </summary>
        /// <param name="typeDefinition">the type definition</param>
        /// <param name="operatingContext">the operating context</param>
        /// <returns>the replacement type</returns>
        public static ITypeDefinition FindReplacementType(this ITypeDefinition typeDefinition, IOperatingContext operatingContext)
        {
            try
            {
                // The replacement is resolved per operating context, so the same definition can
                // map to different replacements in different contexts.
                return TranslationModelManagementService.Current.FindReplacementType(typeDefinition, operatingContext);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "finding replacement for type [{0}]", typeDefinition);
                throw;
            }
        }

        /// <summary>
        /// Retrieves the normalized namespace after replacement occurs.
        /// </summary>
        /// <param name="typeDefinition">the type definition</param>
        /// <param name="operatingContext">the operating context</param>
        /// <returns>the normalized namespace</returns>
        public static string FinalQualifiedNameForILOutput(this ITypeDefinition typeDefinition, IOperatingContext operatingContext)
        {
            try
            {
                // The replacement is resolved first and then its name is normalized, so the output
                // names the replacement type rather than the original.
                return TranslationModelManagementService.Current.FindReplacementType(typeDefinition, operatingContext).NormalizedQualifiedName();
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "finding replacement for type [{0}]", typeDefinition);
                throw;
            }
        }

        /// <summary>
        /// Attempts to resolve a process type reference from the other external action process definitions.
        /// </summary>
        /// <param name="typeReference">the type name</param>
        /// <param name="operatingContext">the operating context</param>
        /// <returns>the process type reference, will return null if it is not a process type</returns>
        private static ITypeDefinition FindProcessTypeReference(TypeReference typeReference, IOperatingContext operatingContext)
        {
            // The process kinds are searched in a fixed order: plain, external, SOAP, REST, then
            // gRPC. If several kinds define the same name and namespace, the earliest kind in that
            // order is returned, so reordering these calls changes which definition a reference
            // resolves to.
            ITypeDefinition retVal = ProcessDefinitionService.Current.RetrieveDefinitions(operatingContext).Select(processDefinition => processDefinition.GetTypeDefinition()).FirstOrDefault(typeDefinition => typeReference.IsProcessReferenceFor(typeDefinition, operatingContext));
            // Each later search runs only while nothing has matched, so the later services are not
            // queried once an earlier kind succeeds.
            if (retVal == null)
                retVal = ExternalProcessDefinitionService.Current.RetrieveDefinitions(operatingContext).Select(externalProcessDefinition => externalProcessDefinition.GetTypeDefinition()).FirstOrDefault(typeDefinition => typeReference.IsExternalProcessReferenceFor(typeDefinition, operatingContext));
            if (retVal == null)
                retVal = SoapServiceProcessDefinitionService.Current.RetrieveDefinitions(operatingContext).Select(serviceProcessDefinition => serviceProcessDefinition.GetTypeDefinition()).FirstOrDefault(typeDefinition => typeReference.IsSoapServiceProcessReferenceFor(typeDefinition, operatingContext));
            if (retVal == null)
                retVal = RestServiceProcessDefinitionService.Current.RetrieveDefinitions(operatingContext).Select(restServiceProcessDefinition => restServiceProcessDefinition.GetTypeDefinition()).FirstOrDefault(typeDefinition => typeReference.IsRestServiceProcessReferenceFor(typeDefinition, operatingContext));
            if (retVal == null)
                retVal = GrpcServiceProcessDefinitionService.Current.RetrieveDefinitions(operatingContext).Select(grpcServiceProcessDefinition => grpcServiceProcessDefinition.GetTypeDefinition()).FirstOrDefault(typeDefinition => typeReference.IsGrpcServiceProcessReferenceFor(typeDefinition, operatingContext));

            // This is null when no process kind matched, and ResolveTypeReference then falls
            // through to its data-transfer check.
            return retVal;
        }

        /// <summary>
        /// Attempts to resolve a data transfer type reference from the data transfer types of any model.
        /// </summary>
        /// <param name="typeDefinitionService">the type definition service</param>
        /// <param name="typeReference">the type reference</param>
        /// <param name="operatingContext">the operating context</param>
        /// <returns>the data transfer type reference, will return null if it is not a data transfer</returns>
        private static ITypeDefinition FindDataTransferTypeReference(ITypeDefinitionService typeDefinitionService, TypeReference typeReference, IOperatingContext operatingContext)
        {
            // IsDataTransfer is also checked inside IsDataTransferReferenceFor. Testing it first
            // here lets non-data-transfer types be rejected before any namespace work.
            return typeDefinitionService.FindTypeDefinitions(typeDefinition => typeDefinition.IsDataTransfer() && typeReference.IsDataTransferReferenceFor(typeDefinition, operatingContext), operatingContext).FirstOrDefault();
        }
    }
}
