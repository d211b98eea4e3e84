/*
 * Each lookup resolves the model for a build error. Most store it in
 * result.AssociatedModelDefinition; GetAssociatedModelDefinition returns it instead. MapModel
 * marks the error as an Entity error and finds the entity from the file name. The other lookups
 * pass a method or model name and the error's library to GetModelDefinition, each with its own
 * ModelType.
 */
using System.Linq;
using Renravel.Common;
using MiriRa.Common;
using MiriRa.Entity;

namespace Renravel.Build
{
    /// <summary>
    /// The model lookups behind BuildErrorMessageDetail: each finds the model a generated file was
    /// written for, by name within the error's library.
    /// </summary>
    public partial class CSharpErrorMessageDetail
    {
        private static string MapModel(CSharpErrorMessageDetail result, string partThree)
        {
            result.SubCategory = "Entity";
            // With an empty suffix only ".cs" is removed, so "Order.cs" looks up "Order".
            return GetEntityModelDefinition(result, partThree, string.Empty);
        }

        /// <summary>
        /// "OrderRepository.cs" with the suffix "Repository" names the entity "Order"; the entity's
        /// name is shown.
        /// </summary>
        private static string GetEntityModelDefinition(CSharpErrorMessageDetail result, string fileName, string suffix)
        {
            // Only a trailing ".cs" is stripped, case-sensitively; other names pass through
            // unchanged.
            var entityName = fileName.EndsWith(".cs") ? fileName.Remove(fileName.Length - 3) : fileName;
            // The suffix is cut only when present, so "OrderService.cs" with "Repository" stays
            // "OrderService".
            if (suffix.Length > 0 && entityName.EndsWith(suffix))
            {
                entityName = entityName.Remove(entityName.Length - suffix.Length);
            }

            // Entities of the same name can exist in several libraries. The first one in the
            // error's library is taken, and if none matches the result is null.
            result.AssociatedModelDefinition = EntityDefinitionService.Current.FindAllByName(entityName)
                .FirstOrDefault(entityDefinition => entityDefinition.LibraryDefinition.Name == result.Library);
            // The name is returned even when no entity matched.
            return entityName;
        }

        private static IModelDefinition GetAssociatedModelDefinition(string modelName, string libraryName)
        {
            return GetModelDefinition(modelName, libraryName, ModelType.DataTransfer);
        }

        private static void GetAssociatedDataTransferDefinition(CSharpErrorMessageDetail result, string methodName)
        {
            result.AssociatedModelDefinition = GetModelDefinition(methodName, result.Library, ModelType.ExternalProcess);
        }

        private static void GetAssociatedRestServiceDefinition(CSharpErrorMessageDetail result, string methodName)
        {
            result.AssociatedModelDefinition = GetModelDefinition(methodName, result.Library, ModelType.RestServiceProcess);
        }

        private static void GetAssociatedSoapServiceDefinition(CSharpErrorMessageDetail result, string methodName)
        {
            result.AssociatedModelDefinition = GetModelDefinition(methodName, result.Library, ModelType.SoapServiceProcess);
        }

        private static void GetAssociatedGrpcServiceDefinition(CSharpErrorMessageDetail result, string methodName)
        {
            result.AssociatedModelDefinition = GetModelDefinition(methodName, result.Library, ModelType.GrpcServiceProcess);
        }
    }
}
