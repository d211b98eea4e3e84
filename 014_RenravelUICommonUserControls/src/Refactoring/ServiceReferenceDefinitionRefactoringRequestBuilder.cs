/*
 * Builds removal requests for service references. The generic builder walks the address delete
 * changes and finds each deleted address in the stored reference with the same Id. Three
 * subclasses fix the type to SOAP, gRPC and REST references, and the REST builder adds its
 * security removals. Every request is queued with false as the last argument.
 */
using System.Collections.ObjectModel;
using System.Linq;
using MiriRa.Common;
using MiriRa.BoundedContext;
using MiriRa.Change;
using MiriRa.Refactoring;
using MiriRa.WebService;

namespace Renravel.UI.Common.UserControls.Refactoring
{
  /// <summary>
  /// Builds refactoring requests for a service reference: a removal for each deleted service address,
  /// looked up in the saved reference (the change holds only its id).
  /// </summary>
  public class ServiceReferenceDefinitionRefactoringRequestBuilder<TModelDefinition> : RefactoringRequestBuilder<TModelDefinition>
    where TModelDefinition : IServiceReferenceDefinition
  {
    protected override ObservableCollection<IRefactoringRequest> CreateRefactoringRequests(ChangeContainer modelChange,
      TModelDefinition modelDefinition, IOperatingContext operatingContext)
    {
      // Throws InvalidCastException unless the change is a ServiceReferenceChange.
      var serviceReferenceChange = (ServiceReferenceChange) modelChange;
      var refactoringRequests = new ObservableCollection<IRefactoringRequest>();
      var originalServiceReference = (IServiceReferenceDefinition) ModelDefinitionServicesUtil.FindModelById(modelDefinition.Id);

      foreach (ServiceAddressChange addressDeleteChange in serviceReferenceChange.GetAddressDeleteChanges())
      {
        // First throws InvalidOperationException when the stored reference has no address with
        // that id, so every deleted address must exist there.
        var serviceAddress = originalServiceReference.ServiceAddresses.First(address => address.Id == addressDeleteChange.Id);
        TryAddRefactoringRequest(new RemoveServiceAddressRefactoringTask(modelDefinition, serviceAddress), refactoringRequests, operatingContext, false);
      }

      return refactoringRequests;
    }
  }

  /// <summary>
  /// The SOAP variant behaves the same as the generic builder.
  /// </summary>
  public class ServiceReferenceDefinitionRefactoringRequestBuilder : ServiceReferenceDefinitionRefactoringRequestBuilder<ISoapServiceReferenceDefinition>
  {
  }

  /// <summary>
  /// The gRPC variant behaves the same as the generic builder.
  /// </summary>
  public class GrpcServiceReferenceDefinitionRefactoringRequestBuilder : ServiceReferenceDefinitionRefactoringRequestBuilder<IGrpcServiceReferenceDefinition>
  {
  }

  /// <summary>
  /// A REST reference also removes its deleted security definitions.
  /// </summary>
  public class RestServiceReferenceDefinitionRefactoringRequestBuilder : ServiceReferenceDefinitionRefactoringRequestBuilder<IRestServiceReferenceDefinition>
  {
    protected override ObservableCollection<IRefactoringRequest> CreateRefactoringRequests(ChangeContainer modelChange,
      IRestServiceReferenceDefinition modelDefinition, IOperatingContext operatingContext)
    {
      // Base requests come first, so address removals precede security removals in the result.
      var refactoringRequests = base.CreateRefactoringRequests(modelChange, modelDefinition, operatingContext);

      foreach (ServiceSecurityChange securityDeleteChange in ((ServiceReferenceChange) modelChange).GetSecurityDeleteChanges())
      {
        // The security is named by its name before deletion, taken from the FromValue of the Name
        // attribute change.
        var securityName = (string) securityDeleteChange.GetAttributeChange(ServiceSecurityAttributeChangeIdType.Name).FromValue;
        TryAddRefactoringRequest(new RemoveServiceSecurityRefactoringTask(modelDefinition, securityName, securityDeleteChange.Id), refactoringRequests, operatingContext, false);
      }

      return refactoringRequests;
    }
  }
}
