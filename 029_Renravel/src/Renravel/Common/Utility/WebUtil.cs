/*
 * Opens a website with the shell's default handler, which needs UseShellExecute so the URL is not
 * run as an executable. It also HTML-encodes text through WebUtility after Guard.Empty checks it.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Runtime.CompilerServices;

namespace Renravel.Common.Utility
{
	public static class WebUtil
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void OpenDefaultBrowser(String website)
		{
			var processInfo = new ProcessStartInfo(website) { UseShellExecute = true };
			Process.Start(processInfo);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static String HtmlEncode(String text)
		{
			Guard.Empty(text, nameof(text));

			return WebUtility.HtmlEncode(text);
		}
	}
}
