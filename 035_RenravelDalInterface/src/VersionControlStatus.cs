namespace Renravel.Dal.Interface
{
	using System;

	/// <summary>
	/// Values are powers of two so flags combine, e.g. CheckedOutToCurrentUser | LaterVersionExists
	/// = 132.
	/// </summary>
	[Flags]
	public enum VersionControlStatus
	{
		Available = 2,
		CheckedOutToCurrentUser = 4,
		Unavailable = 16,

		NotTracked = 32,
		Offline = 64,
		LaterVersionExists = 128,
		Pending = 256,
        /// <summary>
        /// None is 512, not 0, so a zero value matches no named member and must be tested as zero.
        /// </summary>
        None = 512,
        Writeable = 1024
	}
}
