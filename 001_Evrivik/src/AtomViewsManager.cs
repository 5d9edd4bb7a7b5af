using System.Collections.Generic;
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.GeneratedEnums;

namespace Evrivik.RCTM.Views
{
    /// <summary>The things that can keep the loading view up while they load.</summary>
    public enum AtomViewNames
    {
        PARK_ENTITY_LOAD,
    }

    /// <summary>
    /// Shows the loading view while at least one load is pending: every SetLoadingView is matched by one
    /// RemoveLoadingView of the same name, and the view goes once none is left.
    /// </summary>
    public static class AtomViewsManager
    {
        private static readonly Dictionary<AtomViewNames, int> pendingLoads = new Dictionary<AtomViewNames, int>();
        private static int pendingCount;

        public static void SetLoadingView(AtomViewNames name)
        {
            int count;
            pendingLoads.TryGetValue(name, out count);
            pendingLoads[name] = count + 1;
            pendingCount++;

            if (pendingCount == 1 && !ViewManager.Instance.IsActiveView(ViewEnum.LoadingView))
            {
                ViewManager.Instance.AddView(ViewEnum.LoadingView, null);
            }
        }

        public static void RemoveLoadingView(AtomViewNames name)
        {
            int count;
            if (!pendingLoads.TryGetValue(name, out count) || count == 0)
            {
                return;
            }
            pendingLoads[name] = count - 1;
            pendingCount--;

            if (pendingCount == 0 && ViewManager.Instance.IsActiveView(ViewEnum.LoadingView))
            {
                ViewManager.Instance.RemoveView(ViewEnum.LoadingView);
            }
        }
    }
}
