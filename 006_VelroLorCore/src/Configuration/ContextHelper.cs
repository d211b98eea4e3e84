using Microsoft.AspNetCore.Http;

namespace VelroLor.Core.Configuration
{
    public class ContextHelper
    {
        /// <summary>
        /// Configues the specified http context accessor.
        /// </summary>
        /// <param name="httpContextAccessor">The HTTP context accessor.</param>
        public static void Configure(IHttpContextAccessor httpContextAccessor)
        {
            // Must be called before any other member; until then contextAccessor is null and every
            // property throws NullReferenceException.
            contextAccessor = httpContextAccessor;
        }

        /// <summary>
        /// The HTTP context accessor.
        /// </summary>
        private static IHttpContextAccessor contextAccessor;

        /// <summary>
        /// Gets the HTTP context.
        /// </summary>
        /// <value>
        /// The HTTP context.
        /// </value>
        public static HttpContext HttpContext
        {
            // Returns null outside a request, since the accessor has no current context there.
            get { return contextAccessor.HttpContext; }
        }

        /// <summary>
        /// Gets the get remote ip.
        /// </summary>
        /// <value>
        /// The get remote ip.
        /// </value>
        public static string GetRemoteIp
        {
            // Outside a request or without a known remote address this yields "Unknown".
            get { return contextAccessor.HttpContext?.Connection.RemoteIpAddress?.ToString() ?? "Unknown"; }
        }

        /// <summary>
        /// Gets the get user agent.
        /// </summary>
        /// <value>
        /// The get user agent.
        /// </value>
        public static string GetUserAgent
        {
            // A request lacking the header gives an empty string, not "Unknown"; the fallback
            // applies only when there is no request.
            get { return contextAccessor.HttpContext?.Request.Headers["User-Agent"].ToString() ?? "Unknown"; }
        }

        /// <summary>
        /// Gets the get scheme.
        /// </summary>
        /// <value>
        /// The get scheme.
        /// </value>
        public static string GetScheme
        {
            // Falls back to "http" only when no request is current.
            get { return contextAccessor.HttpContext?.Request.Scheme.ToString() ?? "http"; }
        }
    }
}
