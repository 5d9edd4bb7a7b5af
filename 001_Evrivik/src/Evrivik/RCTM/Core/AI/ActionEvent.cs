namespace Evrivik.RCTM.Core.AI
{
    /// <summary>
    /// Shares its name with Evrivik.RCTM.AI.ActionEvent, so the using directives decide which one
    /// binds.
    /// </summary>
    public delegate void ActionEvent(bool result);
}
