/*
 * Moves a player ship vertically by touch and fires pooled missiles while the touch is held and a
 * minigame is running. Input events from InputSystem set isTouching and drive Move. FixedUpdate
 * turns held touches into shots spaced by the cooldown from Arcade's gameplay data. StartMinigame
 * and StopMinigame gate shooting. A hit runs Stun and then Recover in sequence, which briefly
 * stops shooting and keeps the collider off a little longer.
 */
using Copper.Utils;
using Evrivik.RCTM.Sound;
using System.Collections;
using UnityEngine;

public class ArcadeShip : MonoBehaviour
{
    [SerializeField]
    private RectTransform shipT = null;
    [SerializeField]
    private Collider2D shipColl = null;

    private float playGroundYMin = 0f;
    private float playGroundYMax = 0f;
    private bool isTouching = false;
    private bool canShoot = false;
    private float shootTimer = 0f;
    private float currentShootTime = 0f;
    /// <summary>
    /// Offset added to the ship's position to place each new missile.
    /// </summary>
    private Vector3 halfShipX = new Vector3();
    private WaitForSeconds stunTime;
    private WaitForSeconds recoverTime;
    private Vector3 startingPosition;
    private Vector2 shipPosition = new Vector2();

    // Monobehaviour methods
    private void Start()
    {
        // These subscriptions last for the object's lifetime and are removed in OnDestroy.
        InputSystem.onUiDrag += OnDragHandler;
        InputSystem.onUiSingleTouchEnded += OnUISingleTouchEnded;
        InputSystem.onScreenInputOnUI += OnUISingleTouchStarted;
        halfShipX = new Vector3(shipT.GetWidth() * 0.5f, 0);
        shootTimer = Arcade.Instance.GameplayData.shotCooldown;
        playGroundYMax = Arcade.Instance.PlaygroundYMax;
        playGroundYMin = Arcade.Instance.PlaygroundYMin;
        stunTime = new WaitForSeconds(Arcade.Instance.GameplayData.stunTime);
        recoverTime = new WaitForSeconds(Arcade.Instance.GameplayData.recoverTime);
    }

    private void FixedUpdate()
    {
        // Outside a running minigame nothing fires, and the cooldown timer does not advance.
        if (!MiniGamesManager.Instance.IsMiniGameInProgress)
        {
            return;
        }

        // The timer grows on every step that does not fire, including while the player is not
        // touching. A touch after an idle spell therefore fires at once; afterwards a shot comes
        // on the first step where the accumulated time exceeds the cooldown, and the timer
        // restarts at zero.
        if (canShoot && isTouching && (currentShootTime > shootTimer))
        {
            var missile = Arcade.Instance.GetMissileFromPool();
            SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.ArcadeShoot, 0.4f);
            missile.transform.position = transform.position + halfShipX;
            currentShootTime = 0f;
        }
        else
        {
            currentShootTime += Time.deltaTime;
        }
    }

    private void OnDestroy()
    {
        InputSystem.onUiDrag -= OnDragHandler;
        InputSystem.onUiSingleTouchEnded -= OnUISingleTouchEnded;
        InputSystem.onScreenInputOnUI -= OnUISingleTouchStarted;
    }

    // Listeners Functions

    private void OnUISingleTouchStarted(GameObject target, Vector2 position)
    {
        isTouching = true;
        // Kept so StartMinigame can snap the ship to a touch that began before the game started.
        startingPosition = position;

        if (MiniGamesManager.Instance.IsMiniGameInProgress)
        {
            Move(position);
        }
    }

    private void OnUISingleTouchEnded(Vector2 position)
    {
        isTouching = false;
    }

    private void OnDragHandler(Vector2 previous, Vector2 current)
    {
        if (MiniGamesManager.Instance.IsMiniGameInProgress)
        {
            Move(current);
        }
    }

    // Class methods

    private void Move(Vector2 position)
    {
        // Converts the input position into Playground-local space. Only y is taken and clamped to
        // the playground bounds, so the ship never moves horizontally.
        position = Arcade.Instance.Playground.InverseTransformPoint(position);
        shipPosition.x = transform.localPosition.x;
        shipPosition.y = Mathf.Clamp(position.y, playGroundYMin, playGroundYMax);
        transform.localPosition = shipPosition;
    }

    public void StartMinigame()
    {
        canShoot = true;
        if(isTouching)
        {
            // A touch already held when the game starts moves the ship to that touch's clamped y
            // straight away.
            transform.position = new Vector2(transform.position.x, Mathf.Clamp(startingPosition.y, playGroundYMin, playGroundYMax));
        }
    }

    public void StopMinigame()
    {
        isTouching = false;
        canShoot = false;
    }

    public void CloseEncounterOfTheSixthKind()
    {
        // The canShoot guard ignores hits outside a running game and repeat hits during a stun,
        // because canShoot is false in both cases.
        if(canShoot)
        {
            shipColl.enabled = false;
            canShoot = false;
            CoroutineRunner.RunCoroutine(Stun());
            Arcade.Instance.StartDangerOverlay();
        }
    }

    /// <summary>
    /// Timeline after a hit: the collider goes off at once; after stunTime shooting resumes and the
    /// danger overlay stops; after a further recoverTime the collider returns. With a stun of 1 and
    /// a recover of 2, for example, the ship can shoot after 1 s and be hit again after 3 s.
    /// </summary>
    private IEnumerator Stun()
    {
        SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.ArcadeStun, 1f);
        yield return stunTime;
        canShoot = true;
        CoroutineRunner.RunCoroutine(Recover());
        Arcade.Instance.StopDangerOverlay();
    }

    private IEnumerator Recover()
    {
        yield return recoverTime;
        shipColl.enabled = true;
    }
}
