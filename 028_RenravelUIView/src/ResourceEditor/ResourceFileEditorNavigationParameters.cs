/*
 * Carries the theme name and the optional resource identifier that the resource file editor is
 * opened with. One constructor reads both from navigation query parameters and parses the
 * identifier only when its text is present. The other takes only a theme name and leaves the
 * identifier null.
 */
using System;
using System.Runtime.CompilerServices;
using Renravel.Common.Identifiers;
using Renravel.Common.Utility;
using Renravel.Infrastructure.Navigation;
using Prism.Regions;

namespace Renravel.UI.View.ResourceEditor
{
    public class ResourceFileEditorNavigationParameters : RenravelNavigationParameters
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ResourceFileEditorNavigationParameters(string themeName) : this(null, themeName) { }
		
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ResourceFileEditorNavigationParameters(NavigationParameters navigationUriQueryParameters) : base(navigationUriQueryParameters)
        {
            Guard.NullArgument(navigationUriQueryParameters, nameof (navigationUriQueryParameters));
            string resourceIdStr = navigationUriQueryParameters.GetValue<string>("ResourceId");
            ThemeName = navigationUriQueryParameters.GetValue<string>("ThemeName");
            // An absent or empty ResourceId entry leaves ResourceId at null.
            if (resourceIdStr.IsNotEmpty())
                ResourceId = Identifier.Parse(resourceIdStr);
        }

        public string ThemeName { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        public Identifier ResourceId { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private ResourceFileEditorNavigationParameters(Identifier resourceId, string themeName)
        {
            // Only the theme name is checked here. A null resourceId is accepted, and the public
            // theme-only constructor passes exactly that.
            Guard.EmptyArgument(themeName, nameof (themeName));
            ThemeName = themeName;
            ResourceId = resourceId;
        }
    }
}
