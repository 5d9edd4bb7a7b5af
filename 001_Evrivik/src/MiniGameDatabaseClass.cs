using Evrivik.RCTM.GeneratedEnums;
using System;
using System.Linq;
using UnityEngine;

/// <summary>
/// The container that holds the Whack-A-Mole Gameplay Data
/// </summary>
[System.Serializable]
public class WhackAMoleGameplayData
{
    /// <summary>
    /// The time the mole will be up (Delay)
    /// </summary>
    public float moleDelay;

    /// <summary>
    /// The mole Delay decrease amount
    /// </summary>
    public float delayDecreaseAmount;

    /// <summary>
    /// The mole mimimum delay
    /// </summary>
    public float moleMinDelay;

    /// <summary>
    /// The mole duration
    /// </summary>
    public float moleDuration;

    /// <summary>
    /// The mole Duration decrease amount
    /// </summary>
    public float moleDurationDecreaseAmount;

    /// <summary>
    /// The mole mimimum duration
    /// </summary>
    public float moleMinDuration;

    /// <summary>
    /// The increased score amount by hitting a mole
    /// </summary>
    public int scoreUpAmount;

    /// <summary>
    /// The gold added when you earn score
    /// </summary>
    public int goldScoreAmount;

    /// <summary>
    /// The score mole amount to deduct when you fail to hit a mole
    /// </summary>
    public int scoreDownAmount;

    /// <summary>
    /// How much time allowed to play the game
    /// </summary>
    public int timeAllowed;

    /// <summary>
    /// The score bracket
    /// </summary>
    public int[] scoreBracket;
} 

/// <summary>
/// The container that holds the Whack-A-Mole Score Data
/// </summary>
[System.Serializable]
public class WhackAMoleScoreData
{
    /// <summary>
    /// The score bracket
    /// </summary>
    public int bracket;

    /// <summary>
    /// How many mole per row
    /// </summary>
    public int moleCount;

    /// <summary>
    /// How many moles there are
    /// </summary>
    public int[] mole;
}

/// <summary>
/// The container that holds the Arcade Gameplay Data
/// </summary>
[System.Serializable]
public partial class ArcadeGameplayData
{
    /// <summary>
    /// The Player Ship Y Lower Limit
    /// </summary>
    public float playerYLowerLimit;

    /// <summary>
    /// The Player Ship Y Upper Limit
    /// </summary>
    public float playerYUpperLimit;

    /// <summary>
    /// The Player ship X Left Limit
    /// </summary>
    public float playerXLeftLimit;

    /// <summary>
    /// The Player ship X Right Limit;
    /// </summary>
    public float playerXRightLimit;

    /// <summary>
    /// The bomb start locatoin when dropped by the boss
    /// </summary>
    public float bossBombStartLoc;

    /// <summary>
    /// The bomb X position where the boss drops the bomb
    /// </summary>
    public float bossBombXloc;

    /// <summary>
    /// The bomb Y position where the boss drops the bomb
    /// </summary>
    public float bossBombYloc;

    /// <summary>
    /// The count from single to triple
    /// </summary>
    public int[] bombDropCountPerBossPhase;

    /// <summary>
    /// The time when the single bomb delay
    /// </summary>
    public float[] delayForSingleBombPerBossPhase;

    /// <summary>
    /// The time when the boss shoots the double bomb delay
    /// </summary>
    public float[] delayForDoubleBombPerBossPhase;

    /// <summary>
    /// The time when the boss shoots the triple bomb delay
    /// </summary>
    public float[] delayForTripleBombPerBossPhase;

    /// <summary>
    /// The bomb speed
    /// </summary>
    public float bombFallSpeed;

    /// <summary>
    /// The bomb angle fall speed X
    /// </summary>
    public float bombAngleFallSpeedX;

    /// <summary>
    /// The maxionion bomb speed X
    /// </summary>
    public float maxBombAngleSpeedX;

    /// <summary>
    /// The hit reward
    /// </summary>
    public int[] hitReward;
    
    /// <summary>
    /// The dodge reward
    /// </summary>
    public int[] dodgeReward;

    /// <summary>
    /// The power reward
    /// </summary>
    public int[] powerReward;

    /// <summary>
    /// The boss reward
    /// </summary>
    public int[] bossReward;

    /// <summary>
    /// The boss health
    /// </summary>
    public int[] bossHealth;

    /// <summary>
    /// The player attack delay
    /// </summary>
    public float[] playerAttackDelay;

    /// <summary>
    /// How much time allowed to play the game
    /// </summary>
    public int timeAllowed;

    /// <summary>
    /// The amount per hit
    /// </summary>
    public int hitAmount;

    /// <summary>
    /// The amount per dodge
    /// </summary>
    public int dodgeAmount;

    /// <summary>
    /// The amount per power
    /// </summary>
    public int powerAmount;
} 

/// <summary>
/// The container that holds the Arcade AI Data
/// </summary>
[System.Serializable]
public partial class ArcadeAIData
{
    /// <summary>
    /// The speed boost time in seconds
    /// </summary>
    public float speedBoostTime;

    /// <summary>
    /// The AI delay after each move
    /// </summary>
    public float AImoveDelay;

    /// <summary>
    /// The AI delay after each shoot
    /// </summary>
    public float AIshootDelay;

    /// <summary>
    /// The 3rd bot speeds
    /// </summary>
    public float thirdBotSpeed;

    /// <summary>
    /// The hp limit in bracket
    /// </summary>
    public int scoreLimitBracket;

    /// <summary>
    /// The 3rd bot health
    /// </summary>
    public int[] thidBotHp;

    /// <summary>
    /// The 4th bot speed in %
    /// </summary>
    public int fourthBotSpeed;

    /// <summary>
    /// The minimum AI die speed
    /// </summary>
    public float minimumFourthBotDieSpeed;

    /// <summary>
    /// The limite where the bot can randomly increase their speed
    /// </summary>
    public float fourthBotSpeedLimit;

    /// <summary>
    /// Time before the 4th bot increase using randomized range
    /// </summary>
    public Vector2 fourthBotSpeedChangeIntervalMinMax;

    /// <summary>
    /// Time before the 4th bot increase using randomized range
    /// </summary>
    public Vector2 fourthBotSpeedChangeWaitIntervalMinMax;

    /// <summary>
    /// The 4th bot die speed
    /// </summary>
    public float fourthBotDieSpeed;
}

/// <summary>
/// The container that holds the Arcade Score Data
/// </summary>
[System.Serializable]
public partial class ArcadeScoreData
{
    /// <summary>
    /// The score bracket
    /// </summary>
    public int bracket;

    /// <summary>
    /// The bomb fall speed decreased amount
    /// </summary>
    public float bombFallSpeedDec;

    /// <summary>
    /// The triple bomb count
    /// </summary>
    public int tripleBombCount;

    /// <summary>
    /// The triple bomb delay
    /// </summary>
    public float tripleBombDelay;

    /// <summary>
    /// The double bomb decreased amount
    /// </summary>
    public float doubleBombDec;

    /// <summary>
    /// The single bomb decreased amount
    /// </summary>
    public float singleBombDec;
}

/// <summary>
/// The container that holds the Hammer Gameplay Data
/// </summary>
[System.Serializable]
public partial class HammerGameplayData
{
    /// <summary>
    /// The eliminate per row
    /// </summary>
    public int eliminateCount;

    /// <summary>
    /// The first shelf reward
    /// </summary>
    public int shelf_1_reward;

    /// <summary>
    /// The health
    /// </summary>
    public int health;

    /// <summary>
    /// The dynamic for crate and plank speed
    /// </summary>
    public float dynamicOfPlanksAndCrates;

    /// <summary>
    /// The each column last item speed control
    /// </summary>
    public float columnLastItemSpeed;

    /// <summary>
    /// The seconds value for barrier
    /// </summary>
    public float barrierSeconds;

    /// <summary>
    /// The up wave speed per bracket
    /// </summary>
    public float[] upSpeedPerBracket;

    /// <summary>
    /// The column wave delay
    /// </summary>
    public float[] columnDelayPerBracket;

    /// <summary>
    /// The Each column wave delay
    /// </summary>
    public float[] eachColumnDelayPerBracket;

    /// <summary>
    /// Whats the heavy object drop rate per bracket
    /// </summary>
    public int[] heavyObjDropRatePerBracket;

    /// <summary>
    /// The available item per bracket
    /// </summary>
    public int[] availableItem;
}

/// <summary>
/// The container that holds the WaterGun Gameplay Data
/// </summary>
[System.Serializable]
public class WaterGunGameplayData
{
    #region Public
    /// <summary>
    /// Duck1 Score
    /// </summary>
    public int duck1Score;

    /// <summary>
    /// Duck2 Score
    /// </summary>
    public int duck2Score;

    /// <summary>
    /// Fish Score
    /// </summary>
    public int fishScore;

    /// <summary>
    /// Score Penalty
    /// </summary>
    public int scoreDown;

    /// <summary>
    /// How much time allowed to play the game
    /// </summary>
    public int timeAllowed;

    /// <summary>
    /// Speed Score Delta
    /// </summary>
    public int speedScoreDelta;
    #endregion

    #region Delay
    /// <summary>
    /// Duck1 Start Delay
    /// </summary>
    public float duck1StartDelay;

    /// <summary>
    /// Duck1 End Delay
    /// </summary>
    public float duck1EndDelay;

    /// <summary>
    /// Duck1 Delay Decrease
    /// </summary>
    public float duck1DelayDecrease;

    /// <summary>
    /// Duck2 Start Delay
    /// </summary>
    public float duck2StartDelay;

    /// <summary>
    /// Duck2 End Delay
    /// </summary>
    public float duck2EndDelay;

    /// <summary>
    /// Duck2 Delay Decrease
    /// </summary>
    public float duck2DelayDecrease;

    /// <summary>
    /// Fish Start Delay
    /// </summary>
    public float fishStartDelay;

    /// <summary>
    /// Fish End Delay
    /// </summary>
    public float fishEndDelay;

    /// <summary>
    /// Fish Delay Decrease
    /// </summary>
    public float fishDelayDecrease;
    #endregion

    #region Screen Time
    /// <summary>
    /// Duck1 Start Screen Time
    /// </summary>
    public float duck1StartScreenTime;

    /// <summary>
    /// Duck1 End Screen Time
    /// </summary>
    public float duck1EndScreenTime;

    /// <summary>
    /// Duck1 Screen Time Decrease
    /// </summary>
    public float duck1ScreenTimeDecrease;

    /// <summary>
    /// Duck2 Start Screen Time
    /// </summary>
    public float duck2StartScreenTime;

    /// <summary>
    /// Duck2 End Screen Time
    /// </summary>
    public float duck2EndScreenTime;

    /// <summary>
    /// Duck2 Screen Time Decrease
    /// </summary>
    public float duck2ScreenTimeDecrease;

    /// <summary>
    /// Fish Start Screen Time
    /// </summary>
    public float fishStartScreenTime;

    /// <summary>
    /// Fish End Screen Time
    /// </summary>
    public float fishEndScreenTime;

    /// <summary>
    /// Fish Screen Time Decrease
    /// </summary>
    public float fishScreenTimeDecrease;
    #endregion

    /// <summary>
    /// The each score bracket score
    /// </summary>
    public int[] scoreBracket;
}
 
/// <summary>
/// The container that holds the FortuneTeller Gameplay Data
/// </summary>
[System.Serializable]
public partial class FortuneTellerGameplayData
{
    /// <summary>
    /// The each card count
    /// </summary>
    public int[] cardDrawVar;

    /// <summary>
    /// The card last image count
    /// </summary>
    public int[] artLevelCardVar;

    /// <summary>
    /// The card colliders count
    /// </summary>
    public int[] potatoCountVar;

    /// <summary>
    /// The head spawn count
    /// </summary>
    public int[] girlHeadSpawnCount;

    /// <summary>
    /// The spot wait seconds
    /// </summary>
    public float[] spotWaitSeconds;

    /// <summary>
    /// The spot wait seconds change
    /// </summary>
    public float spotSecondsChange;
}

/// <summary>
/// The container that holds the FortuneTeller Art ID
/// </summary>
[Serializable]
public class FortuneTellerArtPoolData
{
    /// <summary>
    /// The FortuneTeller Game current session art level
    /// </summary>
    public string artPool;
}
