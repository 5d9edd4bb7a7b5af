/// <summary>
/// A game dialog's button action; data is the callback data the dialog holds for that button.
/// </summary>
public delegate void GameDialogCallback(object data);
