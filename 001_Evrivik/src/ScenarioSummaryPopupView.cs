/// <summary>
/// Game dialog view registered under the scenario summary popup view id.
/// </summary>
public class ScenarioSummaryPopupView : GameDialogView
{
    public ScenarioSummaryPopupView()
    {
        viewId = (int)Evrivik.RCTM.GeneratedEnums.ViewEnum.EV_ScenarioSummaryPopupView;
    }
}
