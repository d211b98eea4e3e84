using System;

namespace Renravel.Build
{
  /// <summary>
  /// Represents the event arguments for signaling error messages.
  /// </summary>
  public class RenravelErrorEventArgs : EventArgs
  {
    /// <summary>
    /// Gets or sets the detail of the message being passed in this instance.
    /// </summary>
    public RenravelErrorDetail ErrorDetail { get; set; }

    /// <summary>
    /// Initializes a new instance of the <see cref = "RenravelErrorEventArgs" /> class.
    /// </summary>
    /// <param name = "errorDetail">The error detail includes the information needed to log error messages.</param>
    public RenravelErrorEventArgs(RenravelErrorDetail errorDetail)
    {
      // The detail is passed through unchanged and can be replaced later through the setter.
      ErrorDetail = errorDetail;
    }
  }
}
