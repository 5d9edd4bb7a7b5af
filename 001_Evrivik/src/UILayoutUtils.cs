/*
 * Static layout helpers: a side-distance query that always reports 0 on the left side, and a
 * coroutine that checks the screen orientation once per second. The coroutine raises
 * OnOrientationChange when the screen moves to a different non-portrait orientation. The coroutine
 * handle, the last-seen orientation and the shared WaitForSeconds are all static, so one detection
 * loop is tracked at a time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Copper.Utils;
using Evrivik.RCTM.Events;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class UILayoutUtils
{
    private static readonly int IPHONEX_SIDE_DISTANCE = 65;
    public static event Action OnOrientationChange;
    static IEnumerator screenOrientationCoroutine = null;
    static ScreenOrientation currentOrientation;
    static ScreenOrientation orientationToCheck;
    static WaitForSeconds checkDelay = new WaitForSeconds(1);

    public static void GetSideDistanceValue(out int distanceValue, out bool isLeftSide)
    {
        distanceValue = 0;
        isLeftSide = true;
    }

    public static void StartScreenOrientationDetection()
    {
    }

    public static void StopScreenOrientationDetection()
    {
        // Does nothing when no coroutine handle is stored.
        if(screenOrientationCoroutine != null)
       {
       CoroutineRunner.StopCoroutine(screenOrientationCoroutine);
       screenOrientationCoroutine = null;
       }
    }

    static IEnumerator ScreenOrientationDetection()
    {
        currentOrientation = Screen.orientation;
        while (true)
        {
            orientationToCheck = Screen.orientation;
            #region Switch
            // Portrait and unknown orientations are skipped without updating currentOrientation.
            // So LandscapeLeft → Portrait → LandscapeLeft raises no event, while LandscapeLeft →
            // LandscapeRight raises one.
            switch (orientationToCheck)
            {
                case ScreenOrientation.Unknown:
                    break;
                case ScreenOrientation.Portrait:
                    break;
                case ScreenOrientation.PortraitUpsideDown:
                    break;
                default:
                    if(currentOrientation != orientationToCheck)
                    {
                        currentOrientation = orientationToCheck;
                        DispatchOnOrientationChange();
                    }
                    break;
            }
            #endregion
            // One shared WaitForSeconds is reused so no new wait object is allocated each loop.
            yield return checkDelay;
        } 
    }

    static void DispatchOnOrientationChange()
    {
        if(OnOrientationChange != null)
        {
            OnOrientationChange();
        }
    }
   
}
