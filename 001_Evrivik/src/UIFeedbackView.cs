/*
 * Shows floating coin-collected feedback on the HUD from a pool of CoinsCollectedUIFeedback
 * instances. The prefab is loaded once from Resources and cached in a static field, and Awake
 * creates five copies under hudElements. Callers use the static AddCoinsCollectedUIElement, which
 * adds the view if needed and sends CoinCollectFeedbackData through ViewManager.UpdateView.
 * UpdateView then takes a pooled instance that is not active and enabled, grows the pool when none
 * is free, and initializes it with the position, amount and gain flag.
 */
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.Views;
using UnityEngine;

public class UIFeedbackView : BaseView
{
    [SerializeField] private RectTransform hudElements;

    private const string COINS_COLLECT_UI_FEEDBACK_PATH = "UIElements/CoinsCollectedUIFeedback";

    private static CoinsCollectedUIFeedback cachedResourceCoinsCollectUIFeedback;

    /// <summary>
    /// Loaded on first access and shared by every instance of the view through the static field. If
    /// the load returns null, it is tried again on the next access.
    /// </summary>
    public static CoinsCollectedUIFeedback CachedResourceCoinsCollectUIFeedback
    {
        get
        {
            if (cachedResourceCoinsCollectUIFeedback == null)
            {
                cachedResourceCoinsCollectUIFeedback = Resources.Load<CoinsCollectedUIFeedback>(COINS_COLLECT_UI_FEEDBACK_PATH);
            }
            return cachedResourceCoinsCollectUIFeedback;
        }
    }

    /// <summary>
    /// This is only the starting pool size. GetAvailableCCFeedbackObject adds instances beyond it,
    /// and nothing here ever removes them.
    /// </summary>
    public const int COIN_COLLECT_POOL_SIZE = 5;

    System.Collections.Generic.List<CoinsCollectedUIFeedback> coinsCollectedUIFeedbackGameObjectPool;

    protected void Awake()
    {
        coinsCollectedUIFeedbackGameObjectPool = new System.Collections.Generic.List<CoinsCollectedUIFeedback>();

        for (int i = 0; i < COIN_COLLECT_POOL_SIZE; i++)
        {
            coinsCollectedUIFeedbackGameObjectPool.Add(Instantiate(CachedResourceCoinsCollectUIFeedback));
            // Passing false to SetParent keeps the instance's local layout values instead of its
            // world position, so it sits correctly inside hudElements.
            coinsCollectedUIFeedbackGameObjectPool[i].transform.SetParent(hudElements.gameObject.transform, false);
        }
    }

    public override void TransitionIn(Copper.Module.ViewManagerSystem.ViewTransitionComplete onInComplete)
    {
        base.TransitionIn(onInComplete);
    }

    public override void TransitionOut(Copper.Module.ViewManagerSystem.ViewTransitionComplete onOutComplete)
    {
        base.TransitionOut(onOutComplete);
    }

    public override void UpdateView(System.Object data)
    {
        // Handles two payload kinds: a feedback instance to re-parent under hudElements, or data
        // to play from the pool. Any other data is ignored.
        if (data is CoinsCollectedUIFeedback)
        {
            CoinsCollectedUIFeedback feedback = (CoinsCollectedUIFeedback)data;
            // Instances without a RectTransform are left where they are.
            if (feedback.GetComponent<RectTransform>() == null)
            {
                return;
            }
            feedback.transform.SetParent(hudElements.gameObject.transform, false);
        }
        else if (data is CoinCollectFeedbackData)
        {
            PlayCoinCollectFeedback((CoinCollectFeedbackData)data);
        }
    }

    public struct CoinCollectFeedbackData
    {
        public ulong amount;
        public Vector3 position;
        public bool isGain;
    }

    public static void AddCoinsCollectedUIElement(Vector3 anchorPosition, ulong coinsAmount, bool isGain)
    {
        // Adds the view when it is not active, so the UpdateView call below has a view to reach.
        if (!ViewManager.Instance.IsActiveView(Evrivik.RCTM.GeneratedEnums.ViewEnum.UIFeedback))
        {
            ViewManager.Instance.AddView(Evrivik.RCTM.GeneratedEnums.ViewEnum.UIFeedback, null);
        }
        CoinCollectFeedbackData data = new CoinCollectFeedbackData();
        data.amount = coinsAmount;
        data.position = anchorPosition;
        data.isGain = isGain;
        ViewManager.Instance.UpdateView(Evrivik.RCTM.GeneratedEnums.ViewEnum.UIFeedback,data);
    }

    private void PlayCoinCollectFeedback(CoinCollectFeedbackData data)
    {
        CoinsCollectedUIFeedback availableResource = GetAvailableCCFeedbackObject();
        availableResource.Initialize(data.position, data.amount, data.isGain);
    }

    private CoinsCollectedUIFeedback GetAvailableCCFeedbackObject()
    {
        int size = coinsCollectedUIFeedbackGameObjectPool.Count;
        for(int i=0; i < size; i++)
        {
            // An instance counts as free once it is disabled or its GameObject is inactive, so a
            // feedback returns to the pool by switching itself off.
            if(!coinsCollectedUIFeedbackGameObjectPool[i].isActiveAndEnabled)
            {
                return coinsCollectedUIFeedbackGameObjectPool[i];
            }
        }
        // if no current resources are available
        coinsCollectedUIFeedbackGameObjectPool.Add(Instantiate(CachedResourceCoinsCollectUIFeedback));
        // The new instance sits at index size, the old count, because Add appended it. For
        // example, with five busy instances, size is 5 and the sixth goes to index 5.
        coinsCollectedUIFeedbackGameObjectPool[size].transform.SetParent(hudElements.gameObject.transform, false);
        return coinsCollectedUIFeedbackGameObjectPool[size];
    }
}
