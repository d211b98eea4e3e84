using Microsoft.Build.Framework;

namespace Renravel.LocalAuthorizationService.Utility
{
    // Under Mono, in place of ConfigurableForwardingLogger: hands the build's errors to the same event redirector.
    public class ErrorForwardingLogger : ILogger
    {
        private readonly IEventRedirector _buildEventRedirector;

        public ErrorForwardingLogger(IEventRedirector buildEventRedirector)
        {
            _buildEventRedirector = buildEventRedirector;
        }

        public LoggerVerbosity Verbosity { get; set; }

        public string Parameters { get; set; }

        public void Initialize(IEventSource eventSource)
        {
            eventSource.ErrorRaised += (sender, e) => _buildEventRedirector.ForwardEvent(e);
        }

        public void Shutdown()
        {
        }
    }
}
