#region Using

using System;
using System.Linq;
using System.Runtime.CompilerServices;
using Renravel.Common.Attribute;
using Renravel.Common.Utility;

#endregion

namespace Renravel.Common
{
    /// <summary>
    /// Extensions to the model definition model to assist with logic.
    /// </summary>
    public static class ModelDefinitionExtensions
    {
        /// <summary>
        /// Gets the standard model type for a given model definition type by its consumer name attribribute.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ModelType AssociatedModelType(this Type sourceType)
        {
            //// Guard.
            Guard.NullArgument(sourceType, "sourceType");
            // Inherit is true, so an attribute on a base class counts. If several are found, the
            // first one returned by reflection is used.
            if (sourceType.GetCustomAttributes(typeof(ModelTypeAssociationAttribute), true).OfType<ModelTypeAssociationAttribute>().FirstOrDefault() is ModelTypeAssociationAttribute modelTypeAssociationAttribute) {
                return modelTypeAssociationAttribute.ModelType;
            }
            // There is no fallback value, so callers must pass only types that carry the
            // attribute.
            throw new ArgumentException(string.Format("The type [{0}] does not have an associated model type.", sourceType.Name), "sourceType");
        }

        /// <summary>
        /// Indicates whether or not a user is allowed to remove a given model.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsModelRemovalAllowed(this ModelType modelType)
        {
            // The three lists are independent. Process, ViewElement, Locale and RestServiceProcess
            // are built but not removable, and QueryService, the service references, DataTransfer
            // and ServiceResource are removable but not built. A new ModelType member falls to
            // false in every list until it is added.
            switch (modelType) {
            case ModelType.Entity:
            case ModelType.View:
            case ModelType.ViewElementPack:
            case ModelType.SoapServiceProcess:
            case ModelType.GrpcServiceProcess:
            case ModelType.QueryService:
            case ModelType.ExternalReference:
            case ModelType.RestServiceReference:
            case ModelType.SoapServiceReference:
            case ModelType.GrpcServiceReference:
            case ModelType.DataTransfer:
            case ModelType.ServiceResource:
                return true;
            default:
                return false;
            }
        }

        /// <summary>
        /// Indicates whether or not a given model type contains content that is generated on build.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsModelOutputGeneratedOnBuild(this ModelType modelType)
        {
            switch (modelType) {
            case ModelType.Process:
            case ModelType.Entity:
            case ModelType.SoapServiceProcess:
            case ModelType.GrpcServiceProcess:
            case ModelType.ViewElement:
            case ModelType.View:
            case ModelType.ViewElementPack:
            case ModelType.Locale:
            case ModelType.ExternalReference:
            case ModelType.RestServiceProcess:
                return true;
            default:
                return false;
            }
        }

        /// <summary>
        /// Indicates whether or not a given model type contains content that is hidden from users.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsModelHiddenFromUser(this ModelType modelType)
        {
            // ChangeLog is the only hidden kind. It is in neither the removable nor the built
            // list.
            switch (modelType) {
                case ModelType.ChangeLog:
                    return true;
                default:
                    return false;
            }
        }

    }
}
