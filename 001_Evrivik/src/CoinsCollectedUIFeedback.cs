using Evrivik.RCTM.L10N;
using Evrivik.RCTM.Utils;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Coin popup that follows a world position on screen until its animation event turns it off.
/// </summary>
public class CoinsCollectedUIFeedback : MonoBehaviour
{
    private Animator animator;

    [SerializeField]
    private Text amountText = null;
    [SerializeField]
    private Text sign = null;

    private Vector3? anchorPosition = null;

    /// <summary>
    /// Starts inactive and is shown only by Initialize, so OnEnable plays the animation when it is
    /// used and not when it loads.
    /// </summary>
    protected void Awake()
    {
        animator = gameObject.GetComponent<Animator>();
        gameObject.SetActive(false);
    }

    public void OnEnable()
    {
        animator.Play("anim_UI_CollectedCoinsFeedback");
    }

    /// <summary>
    /// Called from the animation clip when it ends; clearing the anchor stops LateUpdate from
    /// moving the object.
    /// </summary>
    public void AnimEvent_ResetFeedbackObject()
    {
        if (gameObject != null)
        {
            anchorPosition = null;
            gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// The anchor is set before SetActive(true), so the first LateUpdate already has a position;
    /// amount is unsigned, so isGain alone picks the sign.
    /// </summary>
    public void Initialize(Vector3 anchorPosition, ulong amount, bool isGain)
    {
        this.anchorPosition = anchorPosition;

        //Initialize texts
        amountText.text = Localization.Instance.StringFormatGameCurrency(amount);

        if (isGain)
        {
            sign.text = "+";
        }
        else
        {
            sign.text = "-";
        }

        //Activate game object that contains this script
        gameObject.SetActive(true);
    }

    /// <summary>
    /// Runs in LateUpdate so it reads the camera after this frame's movement; it follows the park's
    /// camera, which a mini-game hides (Camera.main is null then).
    /// </summary>
    protected void LateUpdate()
    {
        Vector3? anchorCacheObject = anchorPosition;
        if (anchorCacheObject != null)
        {
            gameObject.transform.position = CameraUtils.MainCamera.WorldToScreenPoint(anchorPosition.Value);
        }
    }
}
