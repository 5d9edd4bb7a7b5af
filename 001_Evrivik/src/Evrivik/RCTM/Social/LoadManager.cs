using UnityEngine;
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.UI;

namespace Evrivik.RCTM.Social
{
    public class LoadManager : MonoBehaviour
    {
        // Use this for initialization
        public void Start()
        {
            // The loading view is shown before the park opens, so it covers the loading time.
            ViewManager.Instance.AddView((int)UIViewKeys.ViewKeys.VisitingModeLoading, null);
            ParkManager.OpenPark();
        }
    }
}
