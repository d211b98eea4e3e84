/*
 * Concurrency failure whose client-facing Display text is also passed on as Message, together with
 * the underlying cause.
 */
namespace VelroLor.Core.CustomException
{
   public class ConcurrencyException : ALDENORException
    {
        public ConcurrencyException()
        {
        }

        public ConcurrencyException(string display, global::System.Exception innerException) : base(display, innerException)
        {
            _display = display;
        }

		private string _display;
		#region Properties
        /// <summary>
        /// Setter changes only Display, never Message.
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
