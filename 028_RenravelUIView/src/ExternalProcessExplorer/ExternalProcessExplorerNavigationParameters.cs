using System;
using Renravel.Common.Identifiers;
using Renravel.Common.Utility;
using Renravel.Infrastructure.Navigation;
using Prism.Regions;

namespace Renravel.UI.View.ExternalProcessExplorer;

/// <summary>
/// Parameters that must accompany navigation to the external process explorer.
/// </summary>
public class ExternalProcessExplorerNavigationParameters : RenravelNavigationParameters
{
    #region properties

    #region ExternalProcessId

    public Identifier ExternalProcessId { get; private set; }

    #endregion

    #endregion Properties

    #region constructors

    /// <summary>
    /// Create a new instance of <see cref="ExternalProcessExplorerNavigationParameters"/>.
    /// </summary>
    /// <param name="externalProcessId"></param>
    public ExternalProcessExplorerNavigationParameters(Identifier externalProcessId)
    {
        // A missing id is replaced with a new guid, so ExternalProcessId is never null when built
        // from code.
        ExternalProcessId = externalProcessId ?? GuidIdentifier.NewGuid;
    }

    /// <summary>
    /// Sets properties of the <see cref="ExternalProcessExplorerNavigationParameters"/> to the underlying values of the string dictionary.
    /// This constructor is only for internal use of the Prism framework.
    /// </summary>
    /// <param name="navigationUriQueryParameters"></param>
    public ExternalProcessExplorerNavigationParameters(NavigationParameters navigationUriQueryParameters) : base(navigationUriQueryParameters)
    {
        // Used by Prism to rebuild parameters from the navigation query, keyed by property name.
        Guard.NullArgument(navigationUriQueryParameters, nameof(navigationUriQueryParameters));

        var externalProcessIdString = navigationUriQueryParameters.GetValue<string>(nameof(ExternalProcessId));
        // An empty or absent value leaves ExternalProcessId null, unlike the other constructor.
        if (externalProcessIdString.IsNotEmpty())
            ExternalProcessId = Identifier.Parse(externalProcessIdString);
    }
    #endregion
}
