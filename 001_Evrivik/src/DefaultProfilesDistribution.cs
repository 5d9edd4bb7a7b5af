/*
 * Loads three tables of peep generation settings from the game database and picks one entry from
 * each by a weighted random roll. Initialize must run before GetPeepGenerationData, because the
 * static lists start null and the picker walks them directly. Each pick adds the weights into a
 * running threshold and takes the first entry whose band holds the roll.
 */
using Evrivik.RCTM.Data;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.Social;
using System;
using System.Collections.Generic;
using UnityEngine;

// Initializable PeepGenerations Profile.
public class DefaultProfilesDistribution
{
    #region public variables
    /// <summary>
    /// Null until Initialize runs; the public getters below expose these same list references.
    /// </summary>
    static List<PeepGenerationProfileData> peepsCategories;
    static List<RidePriceRatioBonusData> priceRatioBonus;
    static List<PeepGenerationFoodPreferenceData> peepsFoodPreferences;
    public static List<PeepGenerationProfileData> PeepsCategories { get { return peepsCategories; } }
    public static List<RidePriceRatioBonusData> PriceRatioBonus { get { return priceRatioBonus; } }
    public static List<PeepGenerationFoodPreferenceData> PeepsFoodPreferences { get { return peepsFoodPreferences; } }
    #endregion


    public static void Initialize()
    {
        peepsCategories = GameDataManager.GetListFromDatabase<PeepGenerationProfileData>("PeepGenerationProfile", true, GameStatus.MainPark);
        priceRatioBonus = GameDataManager.GetListFromDatabase<RidePriceRatioBonusData>("PriceRatioBonus", true, GameStatus.MainPark);
        peepsFoodPreferences = GameDataManager.GetListFromDatabase<PeepGenerationFoodPreferenceData>("PeepGenerationFoodPref", true, GameStatus.MainPark);
    }

    public static void GetPeepGenerationData(out PeepGenerationProfileData profileData, out RidePriceRatioBonusData priceToleranceData, out PeepGenerationFoodPreferenceData foodPreferenceData)
    {
        //Get Profile Data
        profileData = null;
        float playedLine = 0;
        // Roll in 0 to 100, so profile weights act as percentages: with weights 30, 50 and 20, a
        // roll of 45 passes the 0 to 30 band and lands in 30 to 80, the second entry. A roll of
        // exactly 0 fails the strict greater-than test, and a roll above the weight sum matches
        // nothing, so profileData stays null in both cases.
        float probability = (RandomNumberGenerator.Instance.Range(0f, 1f) * 100f);

        foreach (var category in peepsCategories)
        {
            if (probability > playedLine && probability <= category.profileWeight + playedLine)
            {
                profileData = category;
                break;
            }
            playedLine += category.profileWeight;
        }

        //Get Ride Price Tolerance Data
        priceToleranceData = null;
        playedLine = 0;
        // Rolls 0 to 1.2 with UnityEngine.Random, not the RandomNumberGenerator used for the
        // profile roll.
        probability = UnityEngine.Random.Range(0f, 1.2f);

        foreach (RidePriceRatioBonusData setting in priceRatioBonus)
        {
            // Entries above 1 are skipped and add nothing to the running total, so only the rest
            // act as weights; if they sum below the roll, priceToleranceData stays null.
            if (setting.priceRatioBonus > 1)
                continue; //only normal ones

            if (probability > playedLine && probability <= setting.priceRatioBonus + playedLine)
            {
                priceToleranceData = setting;
                break;
            }
            playedLine += setting.priceRatioBonus;
        }

        //Get Food Preference Data
        foodPreferenceData = null;
        playedLine = 0;
        // Food weights use the same 0 to 100 scale as profile weights.
        probability = (UnityEngine.Random.Range(0f, 1f) * 100f);

        foreach (PeepGenerationFoodPreferenceData setting in peepsFoodPreferences)
        {
            if (probability > playedLine && probability <= setting.foodPrefWeight + playedLine)
            {
                foodPreferenceData = setting;
                break;
            }
            playedLine += setting.foodPrefWeight;
        }
    }
}
