/*
 * Carries the identifier of one service process through navigation. The identifier is either given
 * directly or read back from Prism navigation parameters under the "ServiceProcessId" key.
 */
using System;
using Renravel.Common.Identifiers;
using Renravel.Infrastructure.Navigation;
using Renravel.Common.Utility;
using Prism.Regions;

namespace Renravel.UI.View.ServiceProcessExplorer
{
	public class ServiceProcessExplorerNavigationParameters : RenravelNavigationParameters
	{
		#region Properties

		public Identifier ServiceProcessId { get; private set; }

		#endregion

		#region Constructors

		public ServiceProcessExplorerNavigationParameters( Identifier serviceProcessId )
		{
			ServiceProcessId = serviceProcessId;
		}

		public ServiceProcessExplorerNavigationParameters( NavigationParameters navigationUriQueryParameters )
			: base( navigationUriQueryParameters )
		{
			Guard.NullArgument( navigationUriQueryParameters, "navigationUriQueryParameters" );

			string serviceProcessId = navigationUriQueryParameters.GetValue<string>( "ServiceProcessId" );
			// When the key holds no value, ServiceProcessId is left unset and nothing is parsed.
			if( serviceProcessId.IsNotEmpty() )
			{
				ServiceProcessId = Identifier.Parse( serviceProcessId );
			}
		}

		#endregion
	}
}
