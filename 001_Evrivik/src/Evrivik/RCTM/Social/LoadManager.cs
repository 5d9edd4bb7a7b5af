/*
 * On start, shows the interstitial loading view and then starts loading the main park.
 */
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
            ViewManager.Instance.AddView(GeneratedEnums.ViewEnum.InterstitialLoadingView, null);
            ParkManager.LoadPark(GameSystem.GameStatus.MainPark);
        }
    }
}
