using System.ComponentModel;
using System.Threading.Tasks;

namespace EvneVex.UI
{
    /// <summary>
    /// Watches a task and raises property changes when it completes, for binding to its state.
    /// </summary>
    public static class NotifyTask
    {
        public static NotifyTask<TResult> Create<TResult>(Task<TResult> task) => new NotifyTask<TResult>(task);
    }

    public sealed class NotifyTask<TResult> : INotifyPropertyChanged
    {
        internal NotifyTask(Task<TResult> task)
        {
            this.Task = task;
            this.TaskCompleted = this.WatchTaskAsync();
        }

        public Task<TResult> Task { get; }

        /// <summary>
        /// Completes when Task completes, without faulting.
        /// </summary>
        public Task TaskCompleted { get; }

        public bool IsNotCompleted => !this.Task.IsCompleted;

        public event PropertyChangedEventHandler PropertyChanged;

        private async Task WatchTaskAsync()
        {
            try
            {
                await this.Task;
            }
            catch
            {
            }
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(this.IsNotCompleted)));
        }
    }
}
