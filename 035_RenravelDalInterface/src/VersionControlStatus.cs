/*
 * Flags for an item's version-control state. Each member is a distinct power of two, so states
 * combine with bitwise OR; for example, Available | CheckedOutToCurrentUser gives 2 + 4 = 6.
 */
namespace Renravel.Dal.Interface
{
	using System;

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
        /// None is 512, not zero, so a default value of 0 matches no named member.
        /// </summary>
        None = 512,
        Writeable = 1024,
		Added = 2048,
		AvailableForNew = 4096,
		BrokenItem = 8192,
		ChangeDetected = 16384,
		CheckInRequired = 32768,
		Current = 65536,
		Exclusive = 131072,
		Invalid = 524288,
		Managed = 1048576,
		PendingCheckOut = 2097152,
		Read = 4194304,
		ReadOnly = 8388608,
		Tracked = 16777216,
		Unknown = 33554432,
		VersionControlled = 67108864,
	}
}
