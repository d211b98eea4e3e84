using System.Threading.Tasks;
using System.Windows.Input;

namespace EvneVex.UI
{
    /// <summary>
    /// Interface for an <see cref="ICommand"/> that asynchronously executes some action.
    /// </summary>
    public interface IAsyncCommand : ICommand
    {
        /// <summary>
        /// Executes asynchronously the logic of this command with the provided argument.
        /// </summary>
        /// <param name="parameter">The provided argument for the command to execute.</param>
        /// <returns>A <see cref="Task"/> that represents the asynchronous action.</returns>
        Task ExecuteAsync(object parameter);
    }
}
