/*
 * Wraps Helpshift support for the game. The lazily built singleton installs the SDK only when
 * running on iPhone. Initialize spawns the callback object once, and OpenFAQ starts a coroutine
 * that first asks PlayFab for the player's lifetime purchase value. After waiting for that answer,
 * the coroutine builds a connection status string, a metadata dictionary and spender tags. It then
 * opens the FAQ screen with them. The SDK handle and the tag list are kept between calls.
 */
using Helpshift;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;


using UnityEngine;
using PlayFab;
using PlayFab.ClientModels;
using Copper.Utils;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Social;
using Evrivik.RCTM.IAP;

public class HelpshiftHelper
{
    public static HelpshiftHelper Instance
    {
        get
        {
            if ( instance == null )
            {
                instance = new HelpshiftHelper () ;
            }

             return instance ;
        }
    }
    private static readonly string FacebookToken = "FB" ;
    private static readonly string GameCenterToken = "GC" ;
    private static readonly string GooglePlayToken = "GP" ;
    private static readonly string AnonymousToken = "Anonymous" ;

    private static readonly string PlayerIdParameter = "PlayerID" ;
    private static readonly string ConnectStatusParameter = "ConnectStatus" ;
    private static readonly string PlayerLevelParameter = "PlayerLevel" ;
    private static readonly string LifeTimeSpendingsParameter = "LifeTimeSpendings" ;
    private static readonly string PlayerIsVIPParameter = "PlayerIsVIP" ;

    // Spender levels.
    private const float TwentyDollars = 20 ;
    private const float OneHundredDollars = 100 ;
    private const float FiveHundredDollars = 500 ;

    private static readonly string PaidUserTag = "paid_user" ;
    private static readonly string MinnowUserTag = "minnow" ;
    private static readonly string DolphinsUserTag = "dolphins" ;
    private static readonly string WhaleUserTag = "whale" ;
    private static readonly string SuperWhaleUserTag = "superwhale" ;

    private static readonly string HelpshiftEventsPrefab = "HelpshiftEvents" ;

    private Helpshift.HelpshiftSdk help ;

    private List < string > userTags = new List<string> () ;

    private GameObject helpshiftEvents ;

    private string [] userTagsArray ;

    private static HelpshiftHelper instance ;

    /// <summary>
    /// Help is assigned only on iPhone, so every method that calls it needs an instance created
    /// there.
    /// </summary>
    private HelpshiftHelper ()
    {
        // HELPSHIFT. - Instead of calling install the SDK on Start or Awake,
        // we do it just like this and it's working.
        if ( Application.platform == RuntimePlatform.IPhonePlayer )
        {
            help = Helpshift.HelpshiftSdk.getInstance () ;
            if ( help != null )
                help.install ();
        }
    }

    public void Initialize ()
    {
        if ( helpshiftEvents == null )
        {
            // When the prefab is missing nothing is created, and the next call tries again.
            UnityEngine.Object helpSprite = Resources.Load ( HelpshiftEventsPrefab ) as GameObject ;
            if ( helpSprite != null )
            {
                helpshiftEvents = GameObject.Instantiate ( helpSprite ) as GameObject ;
                helpshiftEvents.name = HelpshiftEventsPrefab ;
            }
        }
    }

    public void InstallHelpshiftSDK ()
    {

    }

    public int GetHelpshiftNotificationCount ()
    {
        // Needs the SDK handle set in the constructor.
        return help.getNotificationCount(false);
    }

    public void OpenFAQ ()
    {
        if ( Application.platform == RuntimePlatform.IPhonePlayer )
        {
            CoroutineRunner.RunCoroutine(OpenFAQCoroutine());
        }
        else
        {
            // On other platforms this throws a plain Exception, so callers must check the platform
            // or catch it.
            throw new Exception();
        }
    }

    private IEnumerator OpenFAQCoroutine ()
    {
        // Stays 0 when the request fails, throws or returns no value, and then no spender tags are
        // sent.
        float spendings = 0 ;

        // GET USER VALUE .
        bool isRequesting = true ;

        GetPlayerProfileRequest request = new GetPlayerProfileRequest()
        {
            PlayFabId = SocialPlatformsManager.Instance.PlayerBasicInfo.PlayfabId,
            ProfileConstraints = new PlayerProfileViewConstraints()
            {
                ShowTotalValueToDateInUsd = true
            }
        };

        // This may fail if user is not connected / fb / gc / gp
        try
        {
        PlayFab.PlayFabClientAPI.GetPlayerProfile ( request,
                                                    delegate ( GetPlayerProfileResult result )
                                {
                                    // if user value is accessible, return it as a float for the percentage of money / value
                                    uint? spendingsResult = result.PlayerProfile.TotalValueToDateInUSD ;
                                    if ( spendingsResult != null )
                                    {
                                        // Scaled down by 100 before it is compared with the
                                        // thresholds, so a value of 2500 becomes 25.
                                        spendings = spendingsResult.Value / OneHundredDollars ;
                                    }
                                    isRequesting = false ;
                                },
                                delegate ( PlayFabError error )
                                {
                                    isRequesting = false ;
                                }
                                );
        }
        catch( Exception )
        {
            isRequesting = false;
        }

        while ( isRequesting )
        {
            yield return null ;
        }

        // Yields "FB+GC" on iPhone when both networks are connected, "FB" for Facebook alone, "GC"
        // or "GP" for the gaming network alone, and "Anonymous" otherwise.
        StringBuilder strBuilder = new StringBuilder () ;

        // PER users basis
        // - Current FB - Current Game network (Game center/gp) is connected
        // - Current FB connecrted, current gaming network not
        // - Current FB not conected, current gaming network connected.
        // - both not connected

        if ( SocialPlatformsManager.Instance.IsFacebookConnected () == true )
        {
            strBuilder.Append(HelpshiftHelper.FacebookToken);
            if ( SocialPlatformsManager.Instance.IsGamingNetworkConnected () == true )
            {
            strBuilder.Append ( "+" ).Append(Application.platform == RuntimePlatform.IPhonePlayer ? HelpshiftHelper.GameCenterToken : HelpshiftHelper.GooglePlayToken);
            }
        }
        else if ( SocialPlatformsManager.Instance.IsGamingNetworkConnected () == true )
        {
            strBuilder.Append(Application.platform == RuntimePlatform.IPhonePlayer ? HelpshiftHelper.GameCenterToken : HelpshiftHelper.GooglePlayToken );
        }
        else
        {
            strBuilder.Append(HelpshiftHelper.AnonymousToken);
        }

        Dictionary<string, object> helpshiftCustomMetadata = new Dictionary<string, object> ()
        {
            { HelpshiftHelper.PlayerIdParameter, SocialPlatformsManager.Instance.PlayerBasicInfo.PlayfabId },
            { HelpshiftHelper.ConnectStatusParameter, strBuilder.ToString () },
            { HelpshiftHelper.PlayerLevelParameter, Evrivik.RCTM.Player.Account.Instance.PlayerLevel },
            { HelpshiftHelper.LifeTimeSpendingsParameter, spendings },
            { HelpshiftHelper.PlayerIsVIPParameter, InAppPurchaseManager.Instance.isVIP }
        } ;

        // Thresholds are inclusive: 25 gives paid_user plus dolphins, 100 gives whale and 500
        // gives superwhale.
        if ( spendings > 0) // spender.
        {
            // The list is reused between calls, so it is cleared before the new tags are added.
            userTags.Clear () ;
            userTags.Add ( HelpshiftHelper.PaidUserTag ) ;

            // categorize the spending users
            if ( spendings >= FiveHundredDollars ) {
                userTags.Add ( HelpshiftHelper.SuperWhaleUserTag ) ;
            }
            else if ( spendings >= OneHundredDollars ) {
                userTags.Add ( HelpshiftHelper.WhaleUserTag) ;
            }
            else if ( spendings >= TwentyDollars ) {
                userTags.Add ( HelpshiftHelper.DolphinsUserTag) ;
            }
            else {    // less than 20$
                userTags.Add ( HelpshiftHelper.MinnowUserTag) ;
            }

            userTagsArray = userTags.ToArray () ;

            // The tags sit inside the same dictionary as the player fields under the key
            // "hs-tags".
            helpshiftCustomMetadata.Add ( "hs-tags", userTagsArray ) ;
        }

        // The whole player dictionary is nested under "hs-custom-metadata" in the map passed to
        // showFAQs.
        Dictionary<string, object> customMetadata = new Dictionary<string, object>()
        {
            { "hs-custom-metadata", helpshiftCustomMetadata }
        };

        help.showFAQs(customMetadata);
    }
}
