/*
 * Drives one pooled alien on the arcade playground. Arcade configures it through SetUpAlien, and
 * each physics step moves it along a type-specific path at the arcade's current AlienSpeed. It
 * returns itself to the pool when it leaves the area, touches the ship, or finishes its death
 * animation after a missile hit. ResetAlien restores the visuals so a pooled alien can be set up
 * again.
 */
using UnityEngine;
using System.Collections;
using Evrivik.RCTM.Sound;
using Copper.Module.ViewManagerSystem;
using UnityEngine.UI;

public class ArcadeAlien : MonoBehaviour
 {
    /// <summary>
    /// None marks a reset, pooled alien.
    /// </summary>
    public enum AlienType
    {
        Commun,
        Rare,
        Epic,
        Legendary,
        None
    }
    
    [SerializeField] private Sprite communSprite;
    [SerializeField] private Sprite rareSprite;
    [SerializeField] private Sprite epicSprite;
    [SerializeField] private Sprite legendarySprite;
    [SerializeField] private GameObject explosion;
    [SerializeField] private Image alienImage;
    [SerializeField] private Image explosionTop;
    [SerializeField] private Image explosionBottom;
    [SerializeField] private Text scoreText;
    [SerializeField] private Color communColor;
    [SerializeField] private Color rareColor;
    [SerializeField] private Color epicColor;
    [SerializeField] private Color legendaryColor;
    [SerializeField] private Collider2D alienCollider;

    private AlienType alienType;
    private float speed = 0f;
    private int scoreValue = 0;
    private bool isAlive = false;
                            
    private Transform transformComp;
    private Vector3 movement;
    private string plusSign = "+";
    private float playgroungMaxY;
    private float playgroungMinY;
    private float playgroundX;

    private float explosionSpeed = 3f;
    private float scoreSpeed = 250f;
    private WaitForSeconds deathDelay = new WaitForSeconds(0.5f);

    /// <summary>
    /// Bounds are computed once in the playground's parent space; FixedUpdate adds a 200-unit
    /// margin beyond them.
    /// </summary>
    private void Start()
    {
        playgroundX = Arcade.Instance.Playground.localPosition.x - Arcade.Instance.Playground.GetWidth() / 2f;
        playgroungMinY = Arcade.Instance.Playground.localPosition.y - Arcade.Instance.Playground.GetHeight() / 2f;
        playgroungMaxY = Arcade.Instance.Playground.localPosition.y + Arcade.Instance.Playground.GetHeight() / 2f;
    }

    private void SetType(AlienType type)
    {
        alienType = type;
        alienImage.gameObject.SetActive(true);
        // Rare sets no movement here, because FixedUpdate recomputes it on every step.
        switch (alienType)
        {
            case AlienType.Commun:
                alienImage.sprite = communSprite;
                scoreText.color = communColor;
                scoreText.text = plusSign + scoreValue;
                movement = new Vector3(-1, 0, 0);
                break;
            case AlienType.Rare:
                alienImage.sprite = rareSprite;
                scoreText.color = rareColor;
                scoreText.text = plusSign + scoreValue;
                break;
            case AlienType.Epic:
                alienImage.sprite = epicSprite;
                scoreText.color = epicColor;
                scoreText.text = plusSign + scoreValue;
                // Epic heads diagonally toward the playground's horizontal center line;
                // normalizing gives about (-0.707, ±0.707), the same speed as a straight run.
                int direction = transformComp.position.y > Arcade.Instance.Playground.transform.position.y ? -1 : 1;
                movement = new Vector3(-1, direction, 0).normalized;
                break;
            case AlienType.Legendary:
                alienImage.sprite = legendarySprite;
                scoreText.color = legendaryColor;
                scoreText.text = plusSign + scoreValue;
                // direction is declared in the Epic case and reused here, since switch sections
                // share one scope. Legendary moves straight up or down toward and across the
                // center line.
                direction = transformComp.position.y > Arcade.Instance.Playground.transform.position.y 
                            ? -1 
                            : 1;
                movement = new Vector3(0, direction, 0);
                break;
        }
    }

    /// <summary>
    /// Restores the explosion alpha to 1 because Agonize faded it out. The collider is left alone;
    /// SetUpAlien re-enables it.
    /// </summary>
    public void ResetAlien()
    {
        alienImage.gameObject.SetActive(false);
        scoreValue = 0;
        speed = 0;
        explosion.SetActive(false);
        alienType = AlienType.None;
        isAlive = false;
        scoreText.gameObject.SetActive(false);
        movement = Vector3.zero;
        explosion.transform.localScale = Vector3.zero;
		scoreText.transform.localPosition = Vector3.zero;
        Color color = explosionTop.color;
        color.a = 1f;
        explosionTop.color = color;
        explosionBottom.color = color;
    }

    public void SetUpAlien(AlienType type, 
        float movementSpeed, 
        int score,
        Transform spawnPoint)
    {
        // Position is set before SetType because Epic and Legendary read it, and scoreValue is set
        // before SetType because the score text shows it.
        transformComp = transform;
        transformComp.position = spawnPoint.position;
        scoreValue = score;
        SetType(type);
        speed = movementSpeed;
        isAlive = true;
        alienCollider.enabled = true;
    }

    /// <summary>
    /// Inside FixedUpdate, Time.deltaTime returns the fixed step. Speed comes from Arcade on every
    /// step, so StopMinigame's zero freezes all aliens.
    /// </summary>
    private void FixedUpdate()
    {
        if (isAlive)
        {
            if (alienType == AlienType.Rare)
            {
                // The vertical part follows the sine of x, so Rare aliens weave while
                // normalization keeps their speed constant.
                movement = new Vector3(-1, Mathf.Sin(transformComp.localPosition.x * Arcade.Instance.GameplayData.sineWidth), 0).normalized;
            }
            transformComp.localPosition += movement * Arcade.Instance.AlienSpeed * Time.deltaTime;
            // An alien is pooled once it is more than 200 units past the left edge, or, if it is
            // not Rare, 200 units past the top or bottom in the direction it is moving. Rare
            // aliens leave only by the left because their vertical direction keeps flipping.
            if (transformComp.localPosition.x < playgroundX - 200 || (alienType != AlienType.Rare 
                    && ((movement.y < 0 && transformComp.localPosition.y < playgroungMinY - 200)
                        || (movement.y > 0 && transformComp.localPosition.y > playgroungMaxY + 200))))
            {
                Arcade.Instance.SendAlienToPool(this);
            }
        }
    }

    /// <summary>
    /// isAlive and the collider are switched off first, so the alien stops moving and a second
    /// missile cannot hit it during the animation.
    /// </summary>
    public void GettingKilled()
    {
        isAlive = false;
        ViewManager.Instance.UpdateView(MiniGamesManager.Instance.CurrentMiniGameScoreIdentifier, scoreValue);
        alienCollider.enabled = false;
        alienImage.gameObject.SetActive(false);
        explosion.SetActive(true);
        scoreText.gameObject.SetActive(true);
        Arcade.Instance.SendScoreOnFront(transformComp);
        Copper.Utils.CoroutineRunner.RunCoroutine(Agonize());
        SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.ArcadeDestroy, 0.8f);
    }

    /// <summary>
    /// The explosion grows at 3 per second, taking about 0.33 s, while the score rises at 250 per
    /// second, about 83 units by then, under the 100 cap. The explosion then fades at 1 per second
    /// for about 1 s before the alien is pooled.
    /// </summary>
    private IEnumerator Agonize()
    {
        explosion.transform.localScale = Vector3.zero;
        while (explosion.transform.localScale.x < 1f)
        {
            explosion.transform.localScale += Vector3.one * explosionSpeed * Time.deltaTime;
			if (scoreText.transform.localPosition.y < 100f)
			{
				scoreText.transform.localPosition += Vector3.up * scoreSpeed * Time.deltaTime;
			}
            yield return null;
        }

        Color color = explosionTop.color;
        while (color.a > 0f)
        {
            color.a -= 1f * Time.deltaTime;
            explosionTop.color = color;
            explosionBottom.color = color;
            yield return null;
        }

        Arcade.Instance.SendAlienToPool(this);
    }

    /// <summary>
    /// A missile kills the alien and is pooled itself. The ship instead removes the alien at once
    /// without scoring and is notified.
    /// </summary>
    private void OnTriggerEnter2D(Collider2D other)
    {
        ArcadeMissile missile = other.gameObject.GetComponent<ArcadeMissile>();
        if (missile != null)
        {
            GettingKilled();
            Arcade.Instance.SendMissileToPool(missile);
        }
        else
        {
            ArcadeShip ship = other.gameObject.GetComponent<ArcadeShip>();
            if (ship != null)
            {
                Arcade.Instance.SendAlienToPool(this);
                ship.CloseEncounterOfTheSixthKind();
            }
        }
    }
 }
