using System;
using Renravel.Build.BuildTemplates;

namespace Renravel.Build
{
  /// <summary>
  /// Represents the event arguments for signaling build messages.
  /// </summary>
	public class RenravelBuildEventArgs : EventArgs
	{
    /// <summary>
    /// Gets the detail of the message being passed in this instance.
    /// </summary>
		public RenravelBuildDetail BuildDetail { get; private set; }

    /// <summary>
    /// Initializes a new instance of the <see cref = "RenravelBuildEventArgs" /> class.
    /// </summary>
    /// <param name = "buildDetail">
    /// The build detail includes the information needed to log build messages.
    /// </param>
    public RenravelBuildEventArgs(RenravelBuildDetail buildDetail)
		{
			// The detail is fixed at construction; the setter is private, so handlers cannot
			// replace it.
			BuildDetail = buildDetail;
		}
	}
}
