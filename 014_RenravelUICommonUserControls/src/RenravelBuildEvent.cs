namespace Renravel.UI.Common.UserControls;

#region

using Renravel.Common.Events;

#endregion

/// <summary>
/// Event published to announce a build stage, carrying RenravelBuildEventData.
/// </summary>
public class RenravelBuildEvent : CompositeEventBase<RenravelBuildEvent, RenravelBuildEventData>
{
}
