/*
 * A theme provider whose current theme is always the one dictionary at
 * EvneVexPackUris.ThemeResources; the target resources go to the base class.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace EvneVex.UI.Controls
{
	public class DefaultThemeProvider : ResourceDictionaryBasedThemeProvider
	{
		public DefaultThemeProvider(ResourceDictionary targetResources)
			: base(targetResources)
		{
		}

		protected override IEnumerable<Uri> GetSourceUrisForCurrentTheme()
		{
			yield return EvneVexPackUris.ThemeResources;
		}
	}
}
