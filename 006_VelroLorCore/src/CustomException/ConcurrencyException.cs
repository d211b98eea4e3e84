namespace VelroLor.Core.CustomException
{
   /// <summary>
   /// No constructor takes a message, so Display is the only way to carry text.
   /// </summary>
   public class ConcurrencyException : ALDENORException
    {
		private string _display;
		#region Properties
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
