/*
 * Carries the library, REST service reference and REST service process identifiers used when
 * navigating to the REST service process editor. They are either given directly, with a new GUID
 * identifier made when no process id is supplied, or read back from Prism navigation parameters
 * keyed by the property names.
 */
using System;
using Renravel.Common.Identifiers;
using Renravel.Common.Utility;
using Renravel.Infrastructure.Navigation;
using Prism.Regions;

namespace Renravel.UI.View.ServiceProcess
{
  public class RestServiceProcessEditorNavigationParameters : RenravelNavigationParameters
  {
    public Identifier LibraryId { get; private set; }
    public Identifier ServiceProcessId { get; private set; }
    public Identifier ServiceReferenceId { get; private set; }

    public RestServiceProcessEditorNavigationParameters(Identifier libraryId, Identifier serviceReferenceId)
      : this(libraryId, serviceReferenceId, null)
    {
    }

    public RestServiceProcessEditorNavigationParameters(Identifier libraryId, Identifier serviceReferenceId, Identifier serviceProcessId)
    {
      LibraryId = libraryId;
      ServiceReferenceId = serviceReferenceId;

      // The two-argument constructor passes null here, so it always ends with a freshly generated
      // process id.
      ServiceProcessId = serviceProcessId ?? GuidIdentifier.NewGuid;
    }

    public RestServiceProcessEditorNavigationParameters(NavigationParameters navigationUriQueryParameters)
      : base(navigationUriQueryParameters)
    {
      Guard.NullArgument(navigationUriQueryParameters, nameof(navigationUriQueryParameters));

      // Keys are the property names, and an empty value leaves that identifier unset.
      var libraryId = navigationUriQueryParameters.GetValue<string>(nameof(LibraryId));
      if (libraryId.IsNotEmpty())
      {
        LibraryId = Identifier.Parse(libraryId);
      }

      var serviceReferenceId = navigationUriQueryParameters.GetValue<string>(nameof(ServiceReferenceId));
      if (serviceReferenceId.IsNotEmpty())
      {
        ServiceReferenceId = Identifier.Parse(serviceReferenceId);
      }

      // Unlike the identifier constructor, this one generates no GUID when the process id is
      // absent.
      var serviceProcessId = navigationUriQueryParameters.GetValue<string>(nameof(ServiceProcessId));
      if (serviceProcessId.IsNotEmpty())
      {
        ServiceProcessId = Identifier.Parse(serviceProcessId);
      }
    }
  }
}
