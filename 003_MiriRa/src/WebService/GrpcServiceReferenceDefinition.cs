/*
 * Defines the gRPC kind of service reference definition. The base is always constructed with
 * ServiceReferenceType.Grpc, and ModelType and ReferenceType are fixed to the gRPC values. Clone
 * makes its copy by serializing this instance and deserializing it against the owning library's
 * data carrier. It uses a serializer that is created on first use and then cached in a field.
 */
using System;
using System.Runtime.CompilerServices;
using Renravel.Common;
using Renravel.Common.Identifiers;
using Renravel.Common.ServiceLocation;
using Renravel.Dal.Interface.DataCarrier.Project;
using MiriRa.BoundedContext;
using MiriRa.Common;
using MiriRa.TypeDefinition;

namespace MiriRa.WebService
   {
   public class GrpcServiceReferenceDefinition : ServiceReferenceDefinition, IGrpcServiceReferenceDefinition
      {
      private IGrpcServiceReferenceDefinitionXmlSerializer _serializer;

      public override ModelType ModelType => ModelType.GrpcServiceReference;

      public ServiceReferenceType ReferenceType => ServiceReferenceType.Grpc;

      [MethodImpl(MethodImplOptions.NoInlining)]
      public GrpcServiceReferenceDefinition(string name, Identifier identifier, LibraryDco libraryDco, NamespaceInfo namespaceInfo)
         : base(name, identifier, ServiceReferenceType.Grpc, libraryDco, namespaceInfo)
      {
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      public override object Clone()
         {
         try
            {
            // The clone is rebuilt from the serialized form rather than by copying fields.
            // Anything the serializer does not write out is therefore not carried over.
            var clone = (GrpcServiceReferenceDefinition)Serializer.Deserialize(Serializer.Serialize(this), LibraryDefinition.LibraryDco);
            // The clone is made mutable whatever the original's state, so callers can edit it.
            // IsClone lets other code tell it apart from the source definition.
            clone.SetImmutability(false);
            clone.IsClone = true;
            return clone;
            }
         catch (Exception exception)
            {
            // The reference is passed as a format argument, so the log shows the ToString text
            // with model type, name, id and reference type.
            ExceptionLogger.LogException(exception, "creating clone of gRPC service reference [{0}]", this);
            throw;
            }
         }

      [MethodImpl(MethodImplOptions.NoInlining)]
      public override TypeDefinitionAdapter CreateTypeDefinitionAdapter(IOperatingContext operatingContext)
         {
         try
            {
            return null;
            }
         catch (Exception exception)
            {
            ExceptionLogger.LogException(exception, "creating type definition");
            throw;
            }
         }

      [MethodImpl(MethodImplOptions.NoInlining)]
      public override string ToString() => $"ModelType: {ModelType}, Name: {Name}, Id: {Id}, ReferenceType: {ReferenceType}";

      /// <summary>
      /// The serializer is resolved from ServiceFactory on first access and reused for later
      /// serializations.
      /// </summary>
      private IGrpcServiceReferenceDefinitionXmlSerializer Serializer
         {
         [MethodImpl(MethodImplOptions.NoInlining)]
         get => _serializer ?? (_serializer = ServiceFactory.Current.Create<IGrpcServiceReferenceDefinitionXmlSerializer>());
         }
      }
   }
