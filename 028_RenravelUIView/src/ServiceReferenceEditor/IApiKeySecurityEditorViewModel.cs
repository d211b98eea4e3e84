/*
 * Declares two editors for REST service reference security, one for API keys and one for basic
 * credentials. Each pairs the owning IRestServiceReferenceDefinition with its own security
 * definition and holds the secret as a SecureString rather than a plain string.
 */
using Renravel.Infrastructure.Composition;
using Renravel.Infrastructure.UserInterface;
using MiriRa.WebService;
using System.Security;

namespace Renravel.UI.View.ServiceReferenceEditor
{
    public interface IApiKeySecurityEditorViewModel
        : IDataEditorViewModel
    {
        IRestServiceReferenceDefinition ModelDefinition { get; set; }

        IApiKeySecurityDefinition SecurityDefinition { get; set; }

        SecureString ApiKey { get; set; }
    }

    public interface IBasicSecurityEditorViewModel
        : IDataEditorViewModel
    {
        SecureString Password { get; set; }

        IRestServiceReferenceDefinition ModelDefinition { get; set; }

        IBasicSecurityDefinition SecurityDefinition { get; set; }
    }
}
