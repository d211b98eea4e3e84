/*
 * Carries the library, external reference and external process identifiers used to open the
 * external process editor. The identifier constructors store what they are given, and assign a
 * newly generated GUID identifier when no process id is passed. The third constructor reads the
 * same three values back from Prism navigation parameters, using the property names as keys.
 */
using System;
using Renravel.Common.Identifiers;
using Renravel.Common.Utility;
using Renravel.Infrastructure.Navigation;
using Prism.Regions;

namespace Renravel.UI.View.ExternalProcessEditor;

public class ExternalProcessEditorNavigationParameters : RenravelNavigationParameters
{
    #region Properties

    public Identifier LibraryId
    {
        get;
        private set;
    }

    public Identifier ExternalProcessId
    {
        get;
        private set;
    }

    public Identifier ExternalReferenceId
    {
        get;
        private set;
    }

    #endregion

    #region Constructors

    /// <summary>
    /// Leaving out the process id makes the chained constructor assign a freshly generated one, so
    /// the editor receives an id that no existing process has.
    /// </summary>
    public ExternalProcessEditorNavigationParameters(Identifier libraryId, Identifier externalReferenceId) : this(libraryId, externalReferenceId, null)
    {
    }

    public ExternalProcessEditorNavigationParameters(Identifier libraryId, Identifier externalReferenceId, Identifier externalProcessId)
    {
        LibraryId = libraryId;
        ExternalReferenceId = externalReferenceId;
        ExternalProcessId = externalProcessId ?? GuidIdentifier.NewGuid;
    }

    /// <summary>
    /// The keys must be exactly "LibraryId", "ExternalReferenceId" and "ExternalProcessId". A
    /// missing or empty value leaves that property null, unlike the identifier constructor, which
    /// generates a process id.
    /// </summary>
    public ExternalProcessEditorNavigationParameters(NavigationParameters navigationUriQueryParameters) : base(navigationUriQueryParameters)
    {
        Guard.NullArgument(navigationUriQueryParameters, nameof(navigationUriQueryParameters));

        string libraryIdValue = navigationUriQueryParameters.GetValue<string>(nameof(LibraryId));

        if (libraryIdValue.IsNotEmpty())
        {
            LibraryId = Identifier.Parse(libraryIdValue);
        }

        string externalReferenceIdValue = navigationUriQueryParameters.GetValue<string>(nameof(ExternalReferenceId));

        if (externalReferenceIdValue.IsNotEmpty())
        {
            ExternalReferenceId = Identifier.Parse(externalReferenceIdValue);
        }

        string externalProcessIdValue = navigationUriQueryParameters.GetValue<string>(nameof(ExternalProcessId));

        if (externalProcessIdValue.IsNotEmpty())
        {
            ExternalProcessId = Identifier.Parse(externalProcessIdValue);
        }
    }

    #endregion
}
