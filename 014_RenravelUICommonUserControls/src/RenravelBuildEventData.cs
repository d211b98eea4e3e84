/*
 * Event payload that carries one build stage, set by the constructor; nothing in the class changes
 * it afterwards.
 */
namespace Renravel.UI.Common.UserControls;

#region

#region

using Renravel.Build;
using Renravel.Common.Events;

#endregion

#endregion

public class RenravelBuildEventData : EventDataBase
{
    public RenravelBuildEventData(RenravelBuildStage renravelBuildStage)
    {
        this.RenravelBuildStage = renravelBuildStage;
    }

    public RenravelBuildStage RenravelBuildStage { get; private set; }
}
