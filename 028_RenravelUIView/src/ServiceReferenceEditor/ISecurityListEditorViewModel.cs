/*
 * Declares the security list editor component for a REST service reference, with add, edit and
 * delete commands for both API-key and basic security definitions.
 */
using System.Runtime.CompilerServices;
using Renravel.Infrastructure.Composition;
using Renravel.Infrastructure.UserInterface;
using MiriRa.WebService;
using Renravel.UI.Common.UserControls;
using Prism.Commands;

namespace Renravel.UI.View.ServiceReferenceEditor
{
    public interface ISecurityListEditorViewModel 
        : IServiceReferenceEditorComponentViewModel<IRestServiceReferenceDefinition>
    {
        /// <summary>
        /// Add commands take no argument, while edit and delete commands are typed per scheme, so
        /// an API-key definition cannot be passed to a basic-security command.
        /// </summary>
        DelegateCommand AddApiKeySecurityCommand { get; set; }
        DelegateCommand AddBasicSecurityCommand { get; set; }
        DelegateCommand<IApiKeySecurityDefinition> EditApiKeySecurityCommand { get; set; }
        DelegateCommand<IBasicSecurityDefinition> EditBasicSecurityCommand { get; set; }
        DelegateCommand<IApiKeySecurityDefinition> DeleteApiKeySecurityCommand { get; set; }
        DelegateCommand<IBasicSecurityDefinition> DeleteBasicSecurityCommand { get; set; }
    }
}
