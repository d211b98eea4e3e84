using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Renravel.Common;
using Renravel.Dal.Interface;
using MiriRa.Common;
using MiriRa.CorrectionProcess;
using MiriRa.DataTransfer;
using MiriRa.Entity;
using MiriRa.ExternalService;
using MiriRa.Process;
using MiriRa.Refactoring;
using MiriRa.View;
using MiriRa.WebService;

using Prism.Commands;

namespace Renravel.UI.Common.UserControls.Refactoring
{
  /// <summary>
  /// Turns the bound RefactoringRequests into a tree of request, then document (model or resource),
  /// then location, then target usages, which is exposed through DisplayItems.
  /// </summary>
  public class ApplyRefactoringDisplay : ContentControl
  {
    public static readonly DependencyProperty NavigateToLocationCommandProperty =
      DependencyProperty.Register(
        "NavigateToLocationCommand", typeof(ICommand), typeof(ApplyRefactoringDisplay), new PropertyMetadata(null));

    public DelegateCommand<IUsageLocation> NavigateToLocationCommand
    {
      get
      {
        return (DelegateCommand<IUsageLocation>)this.GetValue(NavigateToLocationCommandProperty);
      }
      set
      {
        this.SetValue(NavigateToLocationCommandProperty, value);
      }
    }

    public static readonly DependencyProperty RefactoringRequestsProperty =
      DependencyProperty.Register(
        "RefactoringRequests",
        typeof(ObservableCollection<IRefactoringRequest>),
        typeof(ApplyRefactoringDisplay), new PropertyMetadata(null, OnRefactoringRequestsChanged));

    public ObservableCollection<IRefactoringRequest> RefactoringRequests
    {
      get
      {
        return (ObservableCollection<IRefactoringRequest>)this.GetValue(RefactoringRequestsProperty);
      }
      set
      {
        this.SetValue(RefactoringRequestsProperty, value);
      }
    }

    /// <summary>
    /// Rebuilt completely each time RefactoringRequests is replaced; changes made inside the same
    /// ObservableCollection do not trigger a rebuild.
    /// </summary>
    public ObservableCollection<RefactoringRequestDisplayItem> DisplayItems { get; private set; }

    public ApplyRefactoringDisplay()
    {
      this.DisplayItems = new ObservableCollection<RefactoringRequestDisplayItem>();
    }

    /// <summary>
    /// Clears and refills the existing DisplayItems collection instead of assigning a new one, so
    /// bindings to DisplayItems stay valid.
    /// </summary>
    private static void OnRefactoringRequestsChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
    {
      var refactorDisplay = (ApplyRefactoringDisplay)o;

      refactorDisplay.DisplayItems.Clear();

      var rawTree = GetRefactoringRequestDisplayItemsBeforeOrderBy(refactorDisplay);

      refactorDisplay.DisplayItems.AddRange(DisplayItemOrderByServices(rawTree));
    }

    private static List<RefactoringRequestDisplayItem> GetRefactoringRequestDisplayItemsBeforeOrderBy(ApplyRefactoringDisplay display)
    {
      var request2DisplayItem = new List<RefactoringRequestDisplayItem>();
      // Returns an empty list when RefactoringRequests is empty or null.
      foreach (var request in display.RefactoringRequests ?? Enumerable.Empty<IRefactoringRequest>())
      {
        var requestDisplayItem =  new RefactoringRequestDisplayItem(request);
        request2DisplayItem.Add(requestDisplayItem);

        // Frage die Information ab, ob die abhängigen Modelle ausgecheckt sind oder nicht
        var modelDefinitionUsageVersionControlStatuses = RefactoringService.Current.RetrieveVersionControlStatuses(request.Targets);
        foreach (var target in request.Targets)
        {
          // Check for usages in ModelDefinitions ====================
          if (target.Usage.UsageLocation.ModelDefinition != null)
          {
            var modelDefinition = target.Usage.UsageLocation.ModelDefinition;
            // Documents are matched by Id, not by reference, so two different instances of the
            // same document fall into one group; the null check skips groups built for resources.
            var targetModelDisplayItem = requestDisplayItem.TargetModelItems.FirstOrDefault(item => item.ModelDefinition != null && Equals(item.ModelDefinition.Id, modelDefinition.Id));
            if (targetModelDisplayItem == null)
            {
              // The group's Display is computed from the first target seen for this document, so
              // for WebTask, WebForm or EntityDefinition it carries that first target's location
              // suffix, not a neutral document name.
              targetModelDisplayItem = new RefactoringTargetModelDisplayItem
              {
                ModelDefinition = modelDefinition, // richtiges ModelDefinition im Moment unabhaengig von der Location da nur das RefactoringTargetLocationDisplayItem die Location richtig abbilden kann
                VersionControlStatusInfo = modelDefinitionUsageVersionControlStatuses[modelDefinition],
                Display = GetLocationDisplayName(modelDefinition, target.Usage.UsageLocation)
              };
              requestDisplayItem.TargetModelItems.Add(targetModelDisplayItem);
            }

            // Locations are matched with ==, which is reference equality unless the location type
            // overloads it; two equal but separate location objects give two rows.
            var targetLocationDisplayItem = targetModelDisplayItem.TargetLocationItems.FirstOrDefault(item => item.UsageLocation.Location == target.Usage.UsageLocation.Location);
            if (targetLocationDisplayItem == null)
            {
              // The location item gets a reference to its parent group so it can reach the
              // document from the location row.
              targetLocationDisplayItem = new RefactoringTargetLocationDisplayItem(targetModelDisplayItem)
              {
                UsageLocation = target.Usage.UsageLocation,
                Display = GetLocationDisplayName(modelDefinition, target.Usage.UsageLocation)
              };
              targetModelDisplayItem.TargetLocationItems.Add(targetLocationDisplayItem);
            }
            // Targets are collected unsorted here; DisplayItemOrderByServices sorts them
            // afterwards.
            targetLocationDisplayItem.RefactoringTargets.Add(target);
          }
          // Check for usages in ModelDefinitionResources ============
          else if (target.Usage.UsageLocation.ModelDefinitionResource != null)
          {
            var modelDefinitionResource = target.Usage.UsageLocation.ModelDefinitionResource;
            var targetModelDisplayItem = requestDisplayItem.TargetModelItems.FirstOrDefault(item => item.ModelDefinitionResource != null && Equals(item.ModelDefinitionResource.Id, modelDefinitionResource.Id));
            if (targetModelDisplayItem == null)
            {
              targetModelDisplayItem = new RefactoringTargetModelDisplayItem
              {
                ModelDefinitionResource = modelDefinitionResource, // richtiges ModelDefinition im Moment unabhaengig von der Location da nur das RefactoringTargetLocationDisplayItem die Location richtig abbilden kann
                VersionControlStatusInfo = modelDefinitionUsageVersionControlStatuses[modelDefinitionResource],
                Display = GetLocationDisplayName(modelDefinitionResource)
              };
              requestDisplayItem.TargetModelItems.Add(targetModelDisplayItem);
            }

            var targetLocationDisplayItem = targetModelDisplayItem.TargetLocationItems.FirstOrDefault(item => item.UsageLocation.Location == target.Usage.UsageLocation.Location);
            if (targetLocationDisplayItem == null)
            {
              targetLocationDisplayItem = new RefactoringTargetLocationDisplayItem(targetModelDisplayItem)
              {
                UsageLocation = target.Usage.UsageLocation,
                Display = GetLocationDisplayName(modelDefinitionResource)
              };
              targetModelDisplayItem.TargetLocationItems.Add(targetLocationDisplayItem);
            }
            targetLocationDisplayItem.RefactoringTargets.Add(target);
          }
        }
      }
      return request2DisplayItem;
    }

    /// <summary>
    /// Sorts in place at three levels (targets, locations, models) by replacing each child
    /// collection with a new sorted one, then returns the requests sorted by Description. Bindings
    /// must follow the property change, since the old collection instances are dropped. OrderBy is
    /// stable, so equal names keep their insertion order.
    /// </summary>
    private static ObservableCollection<RefactoringRequestDisplayItem> DisplayItemOrderByServices(List<RefactoringRequestDisplayItem> requestDisplayItems)
    {
      foreach (var requestDisplayItem in requestDisplayItems)
      {
        // Order TargetModelItems by model display name
        foreach (var targetModelDisplayItem in requestDisplayItem.TargetModelItems)
        {
          // Order TargetLocationItems by location display name (i.e. ElementName)
          foreach (var targetLocationDisplayItem in targetModelDisplayItem.TargetLocationItems)
          {
            // Order RefactoringTargets by model display name
            var orderedRows =
              targetLocationDisplayItem.RefactoringTargets.OrderBy(usage =>
                usage.Usage.DisplayName);
            targetLocationDisplayItem.RefactoringTargets = new ObservableCollection<IRefactoringTargetUsage>(orderedRows);
          }

          var orderedLocations =
            targetModelDisplayItem.TargetLocationItems.OrderBy(location =>
              location.UsageLocation.DisplayName);
          targetModelDisplayItem.TargetLocationItems = new ObservableCollection<RefactoringTargetLocationDisplayItem>(orderedLocations);
        }

        var orderedModels =
          requestDisplayItem.TargetModelItems.OrderBy(model =>
            model.Display);
        requestDisplayItem.TargetModelItems = new ObservableCollection<RefactoringTargetModelDisplayItem>(orderedModels);
      }
      return new ObservableCollection<RefactoringRequestDisplayItem>(requestDisplayItems.OrderBy(request => request.Description));
    }

    #region GetLocationDisplayName :

    /// <summary>
    /// Gibt den Anzeigenamen des Usage-Ortes zurück in der Form:
    ///   "&lt;Dokumentname&gt; > &lt;Ortskoordinate&gt;"
    /// </summary>
    private static string GetLocationDisplayName(IModelDefinition modelDefinition, IUsageLocation usageLocation)
    {
      // Der Name des die Referenz enthaltenden Dokumentes
      var modelDefinitionFromModelster = ModelDefinitionServicesUtil.FindModelById(modelDefinition.Id);
      // Prefers the name of the currently loaded model with the same Id and falls back to the name
      // stored on the usage, e.g. after a rename that has not been saved yet.
      var locationName = modelDefinitionFromModelster != null
        ? modelDefinitionFromModelster.DisplayName
        : modelDefinition.DisplayName;

      // Model types without a case keep the plain document name.
      switch (modelDefinition.ModelType)
      {
        case ModelType.WebTask:
        case ModelType.WebForm:
          // Ohne weitere Spezifizierung der Ortskoordinate
          var viewDiagramNode = usageLocation.Location as ViewDiagramNode;
          if (viewDiagramNode != null)
            locationName = string.Format("{0} > {1}", locationName, viewDiagramNode.Name);
          break;

        case ModelType.WebService:
          locationName = GetLocationDisplayNameForTypeWebService(modelDefinition, usageLocation, locationName);
          break;

        case ModelType.RestServiceProcess:
          locationName = GetLocationDisplayNameForTypeRestService(modelDefinition, usageLocation, locationName);
          break;

        case ModelType.GrpcServiceProcess:
          locationName = GetLocationDisplayNameForTypeGrpcService(modelDefinition, usageLocation, locationName);
          break;

        case ModelType.DataTransfer:
          locationName = GetLocationDisplayNameForTypeDataTransfer(modelDefinition, usageLocation, locationName);
          break;

        case ModelType.ExternalProcess:
          locationName = GetLocationDisplayNameForTypeExternalProcess(modelDefinition, usageLocation, locationName);
          break;

        case ModelType.Process:
          locationName = GetLocationDisplayNameForTypeProcess(modelDefinition, usageLocation, locationName);
          break;

        case ModelType.Entity:
          // Die Ortskoordinate ist ein EventDefinition
          var eventDefinition = usageLocation.Location as EventDefinition;
          if (eventDefinition != null)
            locationName = string.Format("{0} > {1}", locationName, eventDefinition.DisplayName);
          else
          {
            //... oder eine EntityDefinitionProperty
            var entityDefinitionProperty = usageLocation.Location as EntityDefinitionProperty;
            if (entityDefinitionProperty != null)
              locationName = string.Format("{0} > {1}", locationName, entityDefinitionProperty.Name);
          }
          break;
      }
      return locationName;
    }

    /// <summary>
    /// Besonderheiten der Anzeige von WebService-Usages.
    /// </summary>
    /// <param name="modelDefinition">Das die Referenzen enthaltende Dokument</param>
    /// <param name="usageLocation">Ortskoordinate der Referenz</param>
    /// <param name="locationName">Name des Dokumentes</param>
    /// <returns>Der für die Ortskoordinate zurückgelieferte Anzeigename</returns>
    private static string GetLocationDisplayNameForTypeWebService(IModelDefinition modelDefinition, IUsageLocation usageLocation, string locationName)
    {
      var retval = locationName; // Initialize with default value
      // This branch uses the usage location's own document and display name; the modelDefinition
      // parameter is not used.
      if (usageLocation.Location is SoapServiceProcessParameter)
      {
        // Die SoapServiceProcessParameter sind nicht direkt identifizierbar
        // Als Anzeigename wird: "MasterData.WebServices.MasterDataWS > User" genommen
        retval = $"{usageLocation.ModelDefinition.DisplayName} > {usageLocation.DisplayName}";
      }
      else
      {
        // Benutzen die Usages innerhalb von Soap-Einzelprozessen eine bestimmte WebService- Referenz?
        // Im Projekt gibt es dann demnach ein Objekt der Kategorie WahAvailableService
        var sendWebServiceProcessDefinition = modelDefinition as IWebServiceProcessDefinition;
        // When this applies, it replaces the document name from the caller completely instead of
        // adding to it.
        if (sendWebServiceProcessDefinition?.ServiceReference != null)
          // Als Anzeigename wird: "MDWS > MasterDataWebService" genommen
          retval = $"{sendWebServiceProcessDefinition.ServiceReference.DisplayName} > {sendWebServiceProcessDefinition.DisplayName}";
      }
      return retval;
    }

    /// <summary>
    /// Besonderheiten der Anzeige von RestService-Usages.
    /// </summary>
    /// <param name="modelDefinition">Das die Referenzen enthaltende Dokument</param>
    /// <param name="usageLocation">Ortskoordinate der Referenz</param>
    /// <param name="locationName">Name des Dokumentes</param>
    /// <returns>Der für die Ortskoordinate zurückgelieferte Anzeigename</returns>
    private static string GetLocationDisplayNameForTypeRestService(IModelDefinition modelDefinition, IUsageLocation usageLocation, string locationName)
    {
      var retval = locationName; // Initialize with default value
      var restServiceProcessParameter = usageLocation.Location as RestServiceProcessParameter;
      if (restServiceProcessParameter != null)
      {
        // Die RestServiceProcessParameter sind nicht direkt identifizierbar
        retval = $"{restServiceProcessParameter.Owner.ServiceReference.DisplayName} > {usageLocation.DisplayName}";
      }
      else
      {
        // Benutzen die Usages innerhalb von Rest-Einzelprozessen eine bestimmte RestService-Referenz?
        // Im Projekt gibt es dann demnach ein Objekt der Kategorie "WebTaskRestService"
        var sendWebServiceProcessDefinition = modelDefinition as IWebServiceProcessDefinition;
        if (sendWebServiceProcessDefinition?.ServiceReference != null)
          // Als Anzeigename wird: "MRS > SendRestService" genommen
          retval = $"{sendWebServiceProcessDefinition.ServiceReference.DisplayName} > {sendWebServiceProcessDefinition.DisplayName}";
      }
      return retval;
    }

    /// <summary>
    /// Besonderheiten der Anzeige von GrpcService-Usages.
    /// </summary>
    /// <param name="modelDefinition">Das die Referenzen enthaltende Dokument</param>
    /// <param name="usageLocation">Ortskoordinate der Referenz</param>
    /// <param name="locationName">Name des Dokumentes</param>
    /// <returns>Der für die Ortskoordinate zurückgelieferte Anzeigename</returns>
    private static string GetLocationDisplayNameForTypeGrpcService(IModelDefinition modelDefinition, IUsageLocation usageLocation, string locationName)
    {
      var retval = locationName; // Initialize with default value
      if (usageLocation.Location is GrpcServiceProcessParameter)
      {
        // Die GrpcServiceProcessParameter sind nicht direkt identifizierbar
        retval = $"{usageLocation.ModelDefinition.DisplayName} > {usageLocation.DisplayName}";
      }
      else
      {
        // Benutzen die Usages innerhalb von Grpc-Einzelprozessen eine bestimmte GrpcService-Referenz?
        var sendWebServiceProcessDefinition = modelDefinition as IWebServiceProcessDefinition;
        if (sendWebServiceProcessDefinition?.ServiceReference != null)
          retval = $"{sendWebServiceProcessDefinition.ServiceReference.DisplayName} > {sendWebServiceProcessDefinition.DisplayName}";
      }
      return retval;
    }

    /// <summary>
    /// Besonderheiten der Anzeige von DataTransfer-Usages.
    /// </summary>
    /// <param name="modelDefinition">Das die Referenzen enthaltende Dokument</param>
    /// <param name="usageLocation">Ortskoordinate der Referenz</param>
    /// <param name="locationName">Name des Dokumentes</param>
    /// <returns>Der für die Ortskoordinate zurückgelieferte Anzeigename</returns>
    private static string GetLocationDisplayNameForTypeDataTransfer(IModelDefinition modelDefinition, IUsageLocation usageLocation, string locationName)
    {
      var retval = locationName; // Initialize with default value
      var dataTransferDefinition = modelDefinition as IDataTransferDefinition;
      // Ignores the usage location; every DataTransfer usage of one document gets the same name,
      // e.g. "Originator > Transfer".
      if (dataTransferDefinition?.Originator != null)
        retval = $"{dataTransferDefinition.Originator.DisplayName} > {dataTransferDefinition.DisplayName}";
      return retval;
    }

    /// <summary>
    /// Besonderheiten der Anzeige von ExternalProcess-Usages.
    /// </summary>
    /// <param name="modelDefinition">Das die Referenzen enthaltende Dokument</param>
    /// <param name="usageLocation">Ortskoordinate der Referenz</param>
    /// <param name="locationName">Name des Dokumentes</param>
    /// <returns>Der für die Ortskoordinate zurückgelieferte Anzeigename</returns>
    private static string GetLocationDisplayNameForTypeExternalProcess(IModelDefinition modelDefinition, IUsageLocation usageLocation, string locationName)
    {
      var retval = locationName; // Initialize with default value
      var externalProcessParameter = usageLocation.Location as ExternalProcessParameter;
      if (externalProcessParameter != null)
        retval = $"{externalProcessParameter.Owner.ExternalReference.DisplayName} > {usageLocation.DisplayName}";
      else
      {
        // Benutzen die Usages innerhalb von ExternalProcessen eine bestimmte externe Referenz?
        var externalProcessDefinition = modelDefinition as IExternalProcessDefinition;
        if (externalProcessDefinition?.ExternalReference != null)
          retval = $"{externalProcessDefinition.ExternalReference.DisplayName} > {externalProcessDefinition.DisplayName}";
      }
      return retval;
    }

    /// <summary>
    /// Besonderheiten der Anzeige von Prozess-Usages.
    /// </summary>
    /// <param name="modelDefinition">Das die Referenzen enthaltende Dokument</param>
    /// <param name="usageLocation">Ortskoordinate der Referenz</param>
    /// <param name="locationName">Name des Dokumentes</param>
    /// <returns>Der für die Ortskoordinate zurückgelieferte Anzeigename</returns>
    private static string GetLocationDisplayNameForTypeProcess(IModelDefinition modelDefinition, IUsageLocation usageLocation, string locationName)
    {
      var retval = locationName; // Initialize with default value
      if (modelDefinition is IProcessDefinition process)
      {
        // Spezialisiere den Namen ggf ...
        if (process is ICorrectionProcessDefinition correctionProcess)
          retval = $"{retval} - {correctionProcess.CorrectionType}";

        // "<Gruppe> > <Prozessname>"
        retval = $"{process.Owner.DisplayName} > {retval}";

        // Nur bei Datentransferdokumenten: Die Auftraggeberdomäne mit anzeigen?
        if (process.Classification == ProcessClassificationType.DataTransfer)
        {
          var dataTransfer = process.Owner as IDataTransferDefinition;
          if (dataTransfer != null)
            retval = $"{dataTransfer.Originator.DisplayName} > {retval}";
        }

        // Den Prozessknoten als Ortskoordinate anhängen
        var processNode = usageLocation.Location as IProcessNode;
        if (processNode != null)
          retval = $"{retval} > {processNode.NodeText}";
      }
      return retval;
    }

    /// <summary>
    /// Gibt den Anzeigenamen des in einem anderen Modell verwendeten Modells zurück in der Form:
    ///   "&lt;Dokumentname&gt; > &lt;RessourceName&gt;"
    /// </summary>
    private static string GetLocationDisplayName(IModelDefinitionResource modelDefinitionResource)
    {
      // Der Name des die Referenz enthaltenden Dokumentes
      var modelDefinitionFromModelster = ModelDefinitionResourceServicesUtil.FindModelResourceById(modelDefinitionResource.Id);
      // Same fallback as for model definitions: the loaded resource's name wins over the stored
      // one.
      var locationName = modelDefinitionFromModelster != null
        ? modelDefinitionFromModelster.DisplayName
        : modelDefinitionResource.DisplayName;

      // Resource types without a case keep the plain resource name.
      switch (modelDefinitionResource.ModelResourceType)
      {
        case ModelResourceType.ServiceAddressDefinition:
          locationName = GetLocationDisplayNameForTypeServiceAddress(modelDefinitionResource, locationName);
          break;

        case ModelResourceType.ExternalReferenceResourceDefinition:
          locationName = GetLocationDisplayNameForTypeExternalReference(modelDefinitionResource, locationName);
          break;
      }
      return locationName;
    }

    private static string GetLocationDisplayNameForTypeExternalReference(IModelDefinitionResource modelDefinitionResource, string locationName)
    {
      var retval = locationName; // Initialize with default value
      var externalReferenceResource = modelDefinitionResource as IExternalReferenceResource;
      if (externalReferenceResource?.Owner != null)
        // Als Anzeigename wird: "domain > domain2" genommen
        retval = $"{externalReferenceResource.Owner.DisplayName} > {externalReferenceResource.DisplayName}";
      return retval;
    }

    private static string GetLocationDisplayNameForTypeServiceAddress(IModelDefinitionResource modelDefinitionResource, string locationName)
    {
      var retval = locationName; // Initialize with default value
      var serviceAddress = modelDefinitionResource as IServiceAddress;
      if (serviceAddress?.Owner != null)
        // Als Anzeigename wird: "domain > domain2" genommen
        retval = $"{serviceAddress.Owner.DisplayName} > {serviceAddress.DisplayName}";
      return retval;
    }
    #endregion
  }
}
