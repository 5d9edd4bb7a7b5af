/*
 * Keeps a bounded, last-in-first-out history of undo actions shared across the program, and tells
 * the coaster building view when the history's first entry is a coaster-editor action.
 */
using System.Collections.Generic;
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.Views;

public class UndoAction
{
}

public static class UndoManager
{
    const int maxActions = 15;

    static Stack<UndoAction> currentUndoHistory = new Stack<UndoAction>();

    public static void ClearUndoHistory()
    {
        currentUndoHistory.Clear();
    }

    /// <summary>
    /// At 15 entries the oldest is dropped. The top 14 are popped into a temporary stack, which
    /// reverses them; the remainder is cleared; and the 14 are pushed back in their original order,
    /// so the new action becomes entry 15.
    /// </summary>
    public static void AddUndoActionToHistory(UndoAction action)
    {
        if (currentUndoHistory.Count == maxActions)
        {
            Stack<UndoAction> tempStack = new Stack<UndoAction>();
            for (int i = 0, n = currentUndoHistory.Count - 1; i < n; i++)
            {
                tempStack.Push(currentUndoHistory.Pop());
            }
            currentUndoHistory.Clear();
            for (int i = 0, n = tempStack.Count; i < n; i++)
            {
                currentUndoHistory.Push(tempStack.Pop());
            }
        }
        currentUndoHistory.Push(action);

        if (currentUndoHistory.Count == 1 && action is CoasterEditorUndoAction)
        {
            CoasterBuildingView.CoasterBuildingViewCommandStruct request = new CoasterBuildingView.CoasterBuildingViewCommandStruct();
            request.command = CoasterBuildingView.COASTER_BUILDING_VIEW_COMMAND.REGISTER_UNDO_ACTION;
            ViewManager.Instance.UpdateView(Evrivik.RCTM.GeneratedEnums.ViewEnum.COASTER_BUILDING, request);
        }
    }

    public static int GetNumberOfActions()
    {
        return currentUndoHistory.Count;
    }

    /// <summary>
    /// Removes the action it returns. Like PeekAtLastAction, it throws on an empty history.
    /// </summary>
    public static UndoAction GetLastAction()
    {
        return currentUndoHistory.Pop();
    }

    public static UndoAction PeekAtLastAction()
    {
        return currentUndoHistory.Peek();
    }
}
