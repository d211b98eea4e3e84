namespace Renravel.Common
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;
    using System.Threading;

    /// <summary>
    ///     Provides diagnostic information about an exception that has been
    ///     logged by the <see cref="ExceptionLogger" />.
    /// </summary>
    public class ExceptionDetail : INotifyPropertyChanged
    {
        private PropertyChangedEventHandler m_loggedPropertyChanged;

        #region Properties

        /// <summary>
        /// Add and remove use a compare-exchange loop, so concurrent subscribers never lose each
        /// other's handler.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            add
            {
                PropertyChangedEventHandler prevHandler = m_loggedPropertyChanged, newHandler, currHandler;

                do
                {
                    currHandler = prevHandler;
                    newHandler = (PropertyChangedEventHandler)Delegate.Combine(currHandler, value);
                    // If another thread changed the field since it was read, the swap fails and
                    // the loop retries with the new value.
                    prevHandler = Interlocked.CompareExchange(ref m_loggedPropertyChanged, newHandler, currHandler);
                }
                while (!ReferenceEquals(prevHandler, currHandler));
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            remove
            {
                PropertyChangedEventHandler prevHandler = m_loggedPropertyChanged, newHandler, currHandler;

                do
                {
                    currHandler = prevHandler;
                    newHandler = (PropertyChangedEventHandler)Delegate.Remove(currHandler, value);
                    prevHandler = Interlocked.CompareExchange(ref m_loggedPropertyChanged, newHandler, currHandler);
                }
                while (!ReferenceEquals(prevHandler, currHandler));
            }
        }

        /// <summary>
        ///     Gets or sets the flag that indicates when an <see cref="ExceptionDetail" />
        ///     has been logged to file.
        /// </summary>
        public bool HasBeenLogged
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;

            [MethodImpl(MethodImplOptions.NoInlining)]
            set;
        }

        /// <summary>
        ///     A description of the exception that was caught.
        /// </summary>
        public string Description
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;

            [MethodImpl(MethodImplOptions.NoInlining)]
            private set;
        }

        /// <summary>
        ///     Gets a dictionary of values that were present in the surrounding context at
        ///     the time of the exception.
        /// </summary>
        public Dictionary<string, object> ContextData
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;

            [MethodImpl(MethodImplOptions.NoInlining)]
            private set;
        }

        /// <summary>
        ///     Gets the description of the exception suitable for formatted output.
        /// </summary>
        public string FormattedMessage
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return "Error " + Description + ": " + CaughtException.Message; }
        }

        /// <summary>
        ///     Gets the <see cref="Exception" /> that was caught.
        /// </summary>
        public System.Exception CaughtException
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;

            [MethodImpl(MethodImplOptions.NoInlining)]
            private set;
        }

        /// <summary>
        ///     Gets the time at which the exception was caught.
        /// </summary>
        public DateTime Timestamp
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;

            [MethodImpl(MethodImplOptions.NoInlining)]
            private set;
        }

        /// <summary>
        ///     Gets a string representation of the stack trace of the <see cref="CaughtException" />.
        /// </summary>
        public string StackTrace
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;

            [MethodImpl(MethodImplOptions.NoInlining)]
            private set;
        }

        /// <summary>
        ///     Gets or sets an <see cref="ILoggerDataProvider" ></see> for this <see cref="ExceptionDetail"/>.
        ///     The surrounding context.
        /// </summary>
        public ILoggerDataProvider LoggerDataProvider
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;

            [MethodImpl(MethodImplOptions.NoInlining)]
            set;
        }

        #endregion

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ExceptionDetail(System.Exception caughtException, string description, Dictionary<string, object> contextData)
        {
            // Local time; the logger copies it to the provider's Timestamp for the first entry of
            // a period.
            Timestamp = DateTime.Now;
            CaughtException = caughtException;
            // Copied once here, so the value stays as it was at construction.
            StackTrace = caughtException.StackTrace;
            Description = description;
            ContextData = contextData;
        }

        #region Methods

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override string ToString()
        {
            return FormattedMessage;
        }

        #endregion

        #region Event Emitters

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual void OnPropertyChanged(string propertyName)
        {
            // The handler is read into a local first so a concurrent remove cannot null it between
            // the check and the call.
            PropertyChangedEventHandler handler = m_loggedPropertyChanged;

            handler?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
