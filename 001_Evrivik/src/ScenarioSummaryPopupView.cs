/// <summary>
/// Dialog view that only sets its own view id.
/// </summary>
public class ScenarioSummaryPopupView : GameDialogView
{
    public ScenarioSummaryPopupView()
    {
        viewId = (int)ViewIds.EV_ScenarioSummaryPopupView;
    }
}
