// Stand-in for Prism.Logging (Prism.Core): the logger contract, its categories and priorities, and the logger that drops every message.
namespace Prism.Logging
{
    public enum Category
    {
        Debug
    }

    public enum Priority
    {
        Low
    }

    public interface ILoggerFacade
    {
        void Log(string message, Category category, Priority priority);
    }

    public class EmptyLogger : ILoggerFacade
    {
        public void Log(string message, Category category, Priority priority)
        {
        }
    }
}
