/*
 * Runs a side-scrolling arcade minigame on a UI canvas. It scrolls parallax background layers,
 * spawns waves of aliens from a shuffled bag of types at typed spawn points, pools aliens and
 * missiles, and drives a pulsing danger overlay. Start, stop and score-bracket changes arrive as
 * MiniGamesEvents through HandleEvent; a bracket change swaps the tuning data mid-game. Aliens and
 * missiles reach back through the static Instance to read speed and bounds and to return
 * themselves to the pools, so Awake must run before they start. Update times the waves, while
 * AnimateBackground and the spawn and overlay coroutines run on CoroutineRunner.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Copper.Module.ViewManagerSystem;
using Copper.Utils;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.Debugging;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.Sound;
using Evrivik.RCTM.Utils;
using UnityEngine.UI;

using static Evrivik.RCTM.Database.MiniGamesDatabase;

public class Arcade : MonoBehaviour, IEventObserver
{
    [SerializeField] private ArcadeShip ship;
    [SerializeField] private RectTransform reactor;
    [SerializeField] private ArcadeAlien alienPrefab;
    [SerializeField] private ArcadeMissile missilePrefab;
    [SerializeField] private RectTransform playground;
    [SerializeField] private Transform scoreBoard;
    [SerializeField] private Transform alienPool;
    [Space]
    [SerializeField] private RectTransform[] firstBuildings;
    [SerializeField] private RectTransform[] secondBuildings;
    [SerializeField] private RectTransform[] thirdBuildings;
    [SerializeField] private RectTransform[] stars;
    [Space]
    [SerializeField] private List<Transform> communSpawners = new List<Transform>();
    [SerializeField] private List<Transform> rareSpawners = new List<Transform>();
    [SerializeField] private List<Transform> epicSpawners = new List<Transform>();
    [SerializeField] private List<Transform> legendarySpawners = new List<Transform>();
    [Space]
    [SerializeField] private Color stunColor;
    [SerializeField] private Color recoverColor;
    [SerializeField] private Image overlay;

    /// <summary>
    /// Default layer speeds in units per second. Awake replaces a layer's speed with
    /// aiMovementSpeed divided by that layer's divisor, but only when the layer has elements.
    /// </summary>
    private float firstBuildingSpeed = 132f;
    private float secondBuildingSpeed = 88f;
    private float thirdBuildingSpeed = 44f;
    private float starSpeed = 20f;
    private float reactorSpeed = 1.5f;
    /// <summary>
    /// Direction of the reactor pulse, flipped between growing and shrinking by AnimateBackground.
    /// </summary>
    private Vector3 reactorScaler = Vector3.one;
    /// <summary>
    /// Local position each layer element snaps back to once it scrolls past the left edge, taken
    /// from the last element of its array.
    /// </summary>
    private Vector3 firstBuildingStart;
    private Vector3 secondBuildingStart;
    private Vector3 thirdBuildingStart;
    private Vector3 starStart;
    /// <summary>
    /// Half widths in unscaled units, taken from each layer's last element; AnimateBackground
    /// multiplies them by lossyScale before comparing against world x.
    /// </summary>
    private float firstBuildingWidth;
    private float secondBuildingWidth;
    private float thirdBuildingWidth;
    private float starsWidth;
    private ArcadeScoreData scoreData;
    private ArcadeGameplayData gameplayData;
    private ArcadeAIData aiData;
    /// <summary>
    /// Vertical limits for the ship, inset by half the ship's height; see the worked example in
    /// Awake.
    /// </summary>
    private float playGroundYMin;
    private float playGroundYMax;
    private float playGroundXMin;
    private float speed;
    /// <summary>
    /// Inactive aliens parented under alienPool, reused first-in, first-out.
    /// </summary>
    private List<ArcadeAlien> alienReserve = new List<ArcadeAlien>();
    private List<ArcadeMissile> missileReserve = new List<ArcadeMissile>();
    private List<ArcadeMissile> activeMissiles = new List<ArcadeMissile>();
    /// <summary>
    /// Bag of wave types, filled and shuffled by GetWaveArray and drained from the front one wave
    /// at a time.
    /// </summary>
    private List<ArcadeAlien.AlienType> waves = new List<ArcadeAlien.AlienType>();

    /// <summary>
    /// The stun pulse swings alpha between these two values at overlaySpeed per second, so going
    /// from 0.5 to 0.25 takes 0.25 / 1.25 = 0.2 s each way.
    /// </summary>
    private const float overlayMaxAlpha = 0.5f;
    private const float overlayMinAlpha = 0.25f;
    private const float overlaySpeed = 1.25f;
    private static Arcade instance;

    /// <summary>
    /// One shared wait, reused between the aliens of a wave so they appear half a second apart.
    /// </summary>
    private WaitForSeconds innerWaveSpawnDelay = new WaitForSeconds(0.5f);
    /// <summary>
    /// waveTimer is the drawn interval between waves; currentWaveTime is the time elapsed since the
    /// last wave.
    /// </summary>
    private float waveTimer;
    private float currentWaveTime;
    /// <summary>
    /// Handles kept so each overlay coroutine can be stopped when the other one starts.
    /// </summary>
    private IEnumerator stunOverlay;
    private IEnumerator recoverOverlay;

    public float PlaygroundYMin => playGroundYMin;
    public float PlaygroundYMax => playGroundYMax;
    public RectTransform Playground => playground;
    public float AlienSpeed => speed;
    public ArcadeGameplayData GameplayData => gameplayData;
    public static Arcade Instance => instance;

    private void Awake()
    {
        // The first Arcade to wake becomes Instance; a later one destroys only its own component,
        // not its GameObject.
        if(instance == null)
        {
            instance = this;
        }
        else
        {
            Destroy(this);
        }

        // Single touch stays on for the whole game; StopMinigame turns multi-touch back on.
        InputSystem.MultiTouchEnabled = false;

        // Score data depends on the current bracket, while gameplay and AI data are loaded once
        // and kept.
        scoreData = GetArcadeScoreData(MiniGamesManager.Instance.CurrentMiniGameBracket);
        gameplayData = GetArcadeGameplayData;
        aiData = GetArcadeAIData;
        waveTimer = RandomNumberGenerator.Instance.Range(scoreData.waveTimerMin * 2f, scoreData.waveTimerMax * 2f) / 2f;

        // Example: a playground at y 0 with height 600 and a ship of height 100 gives 300 - 50 =
        // 250, so the ship ranges over -250..250 and stays fully inside.
        var playgroundHalfHeight = playground.GetHeight() / 2f;
        var shipRectTransform = ship.GetComponent<RectTransform>();
        var shipHalfHeight = shipRectTransform.GetHeight() / 2f;
        playGroundYMin = playground.anchoredPosition.y - playgroundHalfHeight + shipHalfHeight;
        playGroundYMax = playground.anchoredPosition.y + playgroundHalfHeight - shipHalfHeight;
        // Uses world space, as AnimateBackground compares world x against it; both spaces
        // must agree for layers to wrap at the left edge.
        playGroundXMin = playground.position.x - (playground.GetWidth() / 2f) * playground.lossyScale.x;
        speed = scoreData.aiMovementSpeed;

        // Each layer's wrap width and start come from its last element, so elements of one layer
        // are expected to share a width. Empty layers keep their default speeds.
        if (firstBuildings.Length > 0)
        {
            firstBuildingWidth = firstBuildings[firstBuildings.Length - 1].GetWidth() / 2f;
            firstBuildingStart = firstBuildings[firstBuildings.Length - 1].localPosition;
            // Larger divisors give slower layers: with aiMovementSpeed 300 and buildingFront 2,
            // the front row moves at 150 units per second.
            firstBuildingSpeed = scoreData.aiMovementSpeed / aiData.buildingFront;
        }
        if (secondBuildings.Length > 0)
        {
            secondBuildingWidth = secondBuildings[secondBuildings.Length - 1].GetWidth() / 2f;
            secondBuildingStart = secondBuildings[secondBuildings.Length - 1].localPosition;
            secondBuildingSpeed = scoreData.aiMovementSpeed / aiData.buildingMiddle;
        }
        if (thirdBuildings.Length > 0)
        {
            thirdBuildingWidth = thirdBuildings[thirdBuildings.Length - 1].GetWidth() / 2f;
            thirdBuildingStart = thirdBuildings[thirdBuildings.Length - 1].localPosition;
            thirdBuildingSpeed = scoreData.aiMovementSpeed / aiData.buildingBack;
        }
        if (stars.Length > 0)
        {
            starsWidth = stars[stars.Length - 1].GetWidth() / 2f;
            starStart = stars[stars.Length - 1].localPosition;
            starSpeed = scoreData.aiMovementSpeed / aiData.stars;
        }
    }

    /// <summary>
    /// Paired with OnDisable so a disabled arcade receives no events.
    /// </summary>
    private void OnEnable()
    {
        EventSystem.Register(this,
            typeof(MiniGamesEvents));
    }

    private void OnDisable()
    {
        EventSystem.Unregister(this,
            typeof(MiniGamesEvents));
    }

    #region RECEIVED EVENTS
    /// <summary>
    /// Events that are not MiniGamesEvents are ignored.
    /// </summary>
    public void HandleEvent(IComparable gameEvent,
        object data)
    {
        if (gameEvent is MiniGamesEvents)
        {
            switch ((MiniGamesEvents)gameEvent)
            {
                // Speeds are rebuilt from the new score data while aiData is kept. waveTimer is
                // redrawn but currentWaveTime is not reset, so if the elapsed time already exceeds
                // the new interval, the next Update spawns a wave at once.
                case MiniGamesEvents.ScoreBracketUpdated:
                    scoreData = GetArcadeScoreData(MiniGamesManager.Instance.CurrentMiniGameBracket);
                    speed = scoreData.aiMovementSpeed;
                    firstBuildingSpeed = scoreData.aiMovementSpeed / aiData.buildingFront;
                    secondBuildingSpeed = scoreData.aiMovementSpeed / aiData.buildingMiddle;
                    thirdBuildingSpeed = scoreData.aiMovementSpeed / aiData.buildingBack;
                    starSpeed = scoreData.aiMovementSpeed / aiData.stars;
                    waveTimer = RandomNumberGenerator.Instance.Range(scoreData.waveTimerMin * 2f, scoreData.waveTimerMax * 2f) / 2f;
                    break;
                case MiniGamesEvents.OnMiniGameStopped:
                    StopMinigame();
                    break;
                case MiniGamesEvents.OnMiniGameStarted:
                    StartMinigame();
                    break;
            }
        }
    }
    #endregion

    /// <summary>
    /// The first wave spawns immediately instead of waiting for waveTimer; Update spawns the later
    /// waves.
    /// </summary>
    private void StartMinigame()
    {
        CoroutineRunner.RunCoroutine(AnimateBackground());
        CoroutineRunner.RunCoroutine(SpawnAlienWave());

        for (int i = 0; i < stars.Length; i++)
        {
            stars[i].GetComponent<ArcadeStars>().StartBlinking();
        }

        ship.StartMinigame();
    }

    /// <summary>
    /// Setting speed to zero freezes every alien, because aliens read AlienSpeed on every physics
    /// step. The recover fade starts even if no stun was running, so the overlay ends up disabled
    /// after recoverTime. AnimateBackground ends on its own once IsMiniGameInProgress reports
    /// false.
    /// </summary>
    private void StopMinigame()
    {
        speed = 0f;
        ship.StopMinigame();
        StopDangerOverlay();
        InputSystem.MultiTouchEnabled = true;
    }

    private IEnumerator AnimateBackground()
    {
        while (MiniGamesManager.Instance.IsMiniGameInProgress)
        {
            for (int i = 0; i < firstBuildings.Length; i++)
            {
                // The right edge is the world x plus the scaled half width. Once it passes left of
                // playGroundXMin, the element snaps back to the shared start and still moves
                // during this frame.
                if (firstBuildings[i].position.x + firstBuildingWidth * firstBuildings[i].lossyScale.x < playGroundXMin)
                {
                    firstBuildings[i].localPosition = firstBuildingStart;
                }
                // Movement is applied to world position, so layer speeds are in world units per
                // second.
                firstBuildings[i].position += Vector3.left * firstBuildingSpeed * Time.deltaTime;
            }
            for (int i = 0; i < secondBuildings.Length; i++)
            {
                if (secondBuildings[i].position.x + secondBuildingWidth * secondBuildings[i].lossyScale.x < playGroundXMin)
                {
                    secondBuildings[i].localPosition = secondBuildingStart;
                }
                secondBuildings[i].position += Vector3.left * secondBuildingSpeed * Time.deltaTime;
            }
            for (int i = 0; i < thirdBuildings.Length; i++)
            {
                if (thirdBuildings[i].position.x + thirdBuildingWidth * thirdBuildings[i].lossyScale.x < playGroundXMin)
                {
                    thirdBuildings[i].localPosition = thirdBuildingStart;
                }
                thirdBuildings[i].position += Vector3.left * thirdBuildingSpeed * Time.deltaTime;
            }
            for (int i = 0; i < stars.Length; i++)
            {
                if (stars[i].position.x + starsWidth * stars[i].lossyScale.x < playGroundXMin)
                {
                    stars[i].localPosition = starStart;
                }
                stars[i].position += Vector3.left * starSpeed * Time.deltaTime;
            }

            // Reactor scale bounces between 0.7 and 1 at 1.5 per second, so each half of the pulse
            // takes about 0.2 s. Only x is tested, but all three axes change together.
            if (reactor.localScale.x <= 0.7f)
            {
                reactorScaler = Vector3.one;
            }
            else if (reactor.localScale.x >= 1f)
            {
                reactorScaler = -Vector3.one;
            }
            reactor.localScale += reactorScaler * reactorSpeed * Time.deltaTime;
            yield return null;
        }
    }

    #region WAVES AND ALIEN MANAGEMENT
    private void Update()
    {
        if (MiniGamesManager.Instance.IsMiniGameInProgress)
        {
            // Example: with waveTimer 3, a wave spawns on the first frame after about 3 s; then a
            // new interval is drawn and the count restarts from zero.
            if (currentWaveTime > waveTimer)
            {
                CoroutineRunner.RunCoroutine(SpawnAlienWave());
                waveTimer = RandomNumberGenerator.Instance.Range(scoreData.waveTimerMin * 2f, scoreData.waveTimerMax * 2f) / 2f;
                currentWaveTime = 0f;
            }
            else
            {
                currentWaveTime += Time.deltaTime;
            }
        }
    }

    /// <summary>
    /// The wave type is popped from the bag before a spawn point is looked for, so if no point is
    /// free that wave is skipped and lost from the current bag.
    /// </summary>
    private IEnumerator SpawnAlienWave()
    {
        ArcadeAlien.AlienType waveType = GetWaveType();

        // The spawn point is removed from its list, so overlapping waves of the same type cannot
        // share it; it goes back after the last alien.
        Transform spawnPoint = GetSpawnPointByType(waveType);
        if (spawnPoint != null)
        {
            int scoreValue = GetScoreValueByType(waveType);
            // Speed, score and count are fixed when the wave starts; a bracket change during a
            // wave only affects later waves.
            float speed = scoreData.aiMovementSpeed;
            int aiCount = scoreData.aiCount;
            // The loop also waits after the last alien. With aiCount 4, the aliens appear at 0,
            // 0.5, 1 and 1.5 s, and the spawn point is returned at 2 s.
            for (int i = 0; i < aiCount; i++)
            {
                ArcadeAlien alien = GetAlienFromPool();
                alien.SetUpAlien(waveType, speed, scoreValue, spawnPoint);
                yield return innerWaveSpawnDelay;
            }
            ReturnSpawnPoint(spawnPoint, waveType);
        }
        else
        {
            DebugTools.LogError("Minigames Arcade - no " + waveType + " spawn points are available, canceling the alien wave");
        }
    }

    /// <summary>
    /// Example: commonSpawn 3, rareSpawn 1, epicSpawn 1 and legendarySpawn 0 give five shuffled
    /// entries, so every run of five waves holds exactly that mix. A fractional count such as 2.5
    /// adds three entries, since the loop runs while i &lt; 2.5.
    /// </summary>
    private void GetWaveArray()
    {
        float commonCount = scoreData.commonSpawn;
        float rareCount = scoreData.rareSpawn;
        float epicCount = scoreData.epicSpawn;
        float legendaryCount = scoreData.legendarySpawn;

        for (int i = 0; i < commonCount; i++)
        {
            waves.Add(ArcadeAlien.AlienType.Commun);
        }
        for (int i = 0; i < rareCount; i++)
        {
            waves.Add(ArcadeAlien.AlienType.Rare);
        }
        for (int i = 0; i < epicCount; i++)
        {
            waves.Add(ArcadeAlien.AlienType.Epic);
        }
        for (int i = 0; i < legendaryCount; i++)
        {
            waves.Add(ArcadeAlien.AlienType.Legendary);
        }

        waves.Shuffle();
    }

    private ArcadeAlien.AlienType GetWaveType()
    {
        // GetWaveArray must add at least one entry, otherwise the index below is out of range.
        if (waves.Count == 0)
        {
            GetWaveArray();
        }

        ArcadeAlien.AlienType waveType = waves[0];
        waves.RemoveAt(0);
        return waveType;
    }

    /// <summary>
    /// None and any unlisted type score 0.
    /// </summary>
    private int GetScoreValueByType(ArcadeAlien.AlienType type)
    {
        switch (type)
        {
            case ArcadeAlien.AlienType.Commun:
                return aiData.commonScore;
            case ArcadeAlien.AlienType.Rare:
                return aiData.rareScore;
            case ArcadeAlien.AlienType.Epic:
                return aiData.epicScore;
            case ArcadeAlien.AlienType.Legendary:
                return aiData.legendaryScore;
            default:
                return 0;
        }
    }

    /// <summary>
    /// Returns null when the list for the type is empty or when the type is None. Remove drops only
    /// the first match, so a Transform listed twice keeps one copy available.
    /// </summary>
    private Transform GetSpawnPointByType(ArcadeAlien.AlienType type)
    {
        Transform spawnPoint = null;
        switch (type)
        {
            case ArcadeAlien.AlienType.Commun:
                if (communSpawners.Count > 0)
                {
                    spawnPoint = communSpawners[RandomNumberGenerator.Instance.Range(0, communSpawners.Count)];
                    communSpawners.Remove(spawnPoint);
                }
                break;
            case ArcadeAlien.AlienType.Rare:
                if (rareSpawners.Count > 0)
                {
                    spawnPoint = rareSpawners[RandomNumberGenerator.Instance.Range(0, rareSpawners.Count)];
                    rareSpawners.Remove(spawnPoint);
                }
                break;
            case ArcadeAlien.AlienType.Epic:
                if (epicSpawners.Count > 0)
                {
                    spawnPoint = epicSpawners[RandomNumberGenerator.Instance.Range(0, epicSpawners.Count)];
                    epicSpawners.Remove(spawnPoint);
                }
                break;
            case ArcadeAlien.AlienType.Legendary:
                if (legendarySpawners.Count > 0)
                {
                    spawnPoint = legendarySpawners[RandomNumberGenerator.Instance.Range(0, legendarySpawners.Count)];
                    legendarySpawners.Remove(spawnPoint);
                }
                break;
        }

        return spawnPoint;
    }

    /// <summary>
    /// The point is appended at the end, which changes list order; this has no effect because picks
    /// use a random index.
    /// </summary>
    private void ReturnSpawnPoint(Transform spawnPoint,
        ArcadeAlien.AlienType type)
    {
        switch (type)
        {
            case ArcadeAlien.AlienType.Commun:
                communSpawners.Add(spawnPoint);
                break;
            case ArcadeAlien.AlienType.Rare:
                rareSpawners.Add(spawnPoint);
                break;
            case ArcadeAlien.AlienType.Epic:
                epicSpawners.Add(spawnPoint);
                break;
            case ArcadeAlien.AlienType.Legendary:
                legendarySpawners.Add(spawnPoint);
                break;
        }
    }

    /// <summary>
    /// Called when an alien leaves the playground, touches the ship, or finishes its death
    /// animation. It is reset before being deactivated so the next SetUpAlien starts from clean
    /// visuals.
    /// </summary>
    public void SendAlienToPool(ArcadeAlien alien)
    {
        alien.ResetAlien();
        alien.transform.SetParent(alienPool);
        alienReserve.Add(alien);
        alien.gameObject.SetActive(false);
    }

    private ArcadeAlien GetAlienFromPool()
    {
        ArcadeAlien alien;
        if(alienReserve.Count > 0)
        {
            alien = alienReserve[0];
            alienReserve.RemoveAt(0);
        }
        else
        {
            // Instances are created from the prefab only when the reserve is empty.
            alien = Instantiate(alienPrefab);
        }
        alien.gameObject.SetActive(true);
        // SetParent keeps world scale by default, so the local scale is forced back to one under
        // playground.
        alien.transform.SetParent(playground);
        alien.transform.localScale = Vector3.one;
        return alien;
    }
    #endregion

    #region MISSILE MANAGEMENT
    /// <summary>
    /// Missiles are parked under alienPool as well and dropped from the active list.
    /// </summary>
    public void SendMissileToPool(ArcadeMissile missile)
    {
        activeMissiles.Remove(missile);
        missile.transform.SetParent(alienPool);
        missileReserve.Add(missile);
        missile.gameObject.SetActive(false);
    }

    /// <summary>
    /// Only activates, reparents and registers the missile; callers must place it themselves.
    /// </summary>
    public ArcadeMissile GetMissileFromPool()
    {
        ArcadeMissile missile;
        if (missileReserve.Count > 0)
        {
            missile = missileReserve[0];
            missileReserve.RemoveAt(0);
        }
        else
        {
            missile = Instantiate(missilePrefab);
        }

        missile.gameObject.SetActive(true);
        missile.transform.SetParent(playground);
        missile.transform.localScale = Vector3.one;
        activeMissiles.Add(missile);
        return missile;
    }
    #endregion

    #region MINIGAME MANAGEMENT
    /// <summary>
    /// Moves a killed alien under scoreBoard so its explosion and score text draw in that branch of
    /// the UI hierarchy. SetParent keeps the world position, so the effect stays where the hit
    /// happened.
    /// </summary>
    public void SendScoreOnFront(Transform alienT)
    {
        if (alienT != null
            && scoreBoard != null)
        {
            alienT.SetParent(scoreBoard);
        }
        else
        {
            DebugTools.LogError("Problem when trying to show alien score");
        }
    }

    public void StartDangerOverlay()
    {
        // Each call creates a new pulse coroutine starting at full danger alpha.
        stunOverlay = StunOverlay();

        overlay.enabled = true;
        Color color = overlay.color;
        color.a = overlayMaxAlpha;
        overlay.color = color;
        overlay.enabled = true;
        // A running recover fade is cancelled so it cannot keep fading or later disable the
        // overlay.
        if(recoverOverlay != null)
        {
            CoroutineRunner.StopCoroutine(recoverOverlay);
            recoverOverlay = null;
        }
        CoroutineRunner.RunCoroutine(stunOverlay);
    }

    /// <summary>
    /// Stops the pulse, then fades the overlay out over recoverTime.
    /// </summary>
    public void StopDangerOverlay()
    {
        CoroutineRunner.StopCoroutine(stunOverlay);
        stunOverlay = null;

        recoverOverlay = RecoverOverlay();
        CoroutineRunner.RunCoroutine(recoverOverlay);
    }
    #endregion

    #region COROUTINES
    /// <summary>
    /// Starts at the maximum alpha, so the first step heads down; the loop runs until
    /// StopDangerOverlay stops it.
    /// </summary>
    private IEnumerator StunOverlay()
    {
        float direction = 1f;
        stunColor.a = overlayMaxAlpha;
        overlay.color = stunColor;
        while (true)
        {
            Color c = overlay.color;
            if (c.a >= overlayMaxAlpha)
            {
                direction = -1f;
            }
            else if (c.a <= overlayMinAlpha)
            {
                direction = 1f;
            }
            c.a += direction * overlaySpeed * Time.deltaTime;
            overlay.color = c;
            yield return null;
        }
    }

    /// <summary>
    /// Example: recoverTime 2 gives a multiplier of 0.25, so alpha falls from 0.5 to 0 over 2 s,
    /// after which the overlay is disabled. The full alpha from recoverColor is replaced before the
    /// first yield, so it is never drawn.
    /// </summary>
    private IEnumerator RecoverOverlay()
    {
        float alpha = overlayMaxAlpha;
        recoverColor.a = 1f;
        overlay.color = recoverColor;
        float recoverTime = gameplayData.recoverTime;
        float multiplier = overlayMaxAlpha / recoverTime;
        while (recoverTime >= 0)
        {
            Color c = overlay.color;
            recoverTime -= Time.deltaTime;
            alpha -= multiplier * Time.deltaTime;
            c.a = alpha;
            overlay.color = c;
            yield return null;
        }
        overlay.enabled = false;
    }
    #endregion
}
