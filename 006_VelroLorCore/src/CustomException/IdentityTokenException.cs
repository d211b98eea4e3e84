/*
 * Identity-token failure that keeps its display text both as Message and in Display, wrapping the
 * underlying exception as the inner one.
 */
namespace VelroLor.Core.CustomException
{
    public class IdentityTokenException : ALDENORException
    {
        /// <summary>
        /// Parameterless form leaves Display null and uses the default Message.
        /// </summary>
        public IdentityTokenException()
        {
        }

        public IdentityTokenException(string display, global::System.Exception innerException) : base(display, innerException)
        {
            _display = display;
        }

        private string _display;

        #region Properties
        
        /// <summary>
        /// Display message for the client
        /// </summary>
        public string Display
        {
            get
            {
                return _display;
            }
            set
            {
                _display = value;
            }
        }
        #endregion Properties
    }
}
