/*
 * Event data for a web view navigation request. The preview content is fixed at construction,
 * while the theme, locale and desired size can be set freely.
 */
using System;
using MiriRa.View.Preview;

namespace Renravel.Infrastructure.UserInterface
{
	public class WebViewNavigationRequestEventArgs : EventArgs
	{
		#region Construction

		public WebViewNavigationRequestEventArgs(PreviewContent previewContent)
		{
			PreviewContent = previewContent;
		}

		#endregion

		public PreviewContent PreviewContent { get; private set; }

		public string ContentTheme { get; set; }

		public string ContentLocale { get; set; }

		public int DesiredWidth { get; set; }

		public int DesiredHeight { get; set; }
	}
}
