/*
 * Wraps one RewardVideosBehaviour component behind a lazily created singleton. Initialize creates
 * that component on a persistent GameObject and hooks up its completion callback. Each Show method
 * then asks the behaviour to play a rewarded ad tagged with a RewardVideoType. When the behaviour
 * rewards the player, OnRewardVideoComplete routes that type to the matching per-feature
 * completion action that game code subscribes to.
 */
using Evrivik.RCTM.Debugging;
using System;
using UnityEngine;

public class RewardVideosManager
{
    /// <summary>
    /// The behaviour uses None to mean no video request is in progress, and resets currentVideoType
    /// to it after every close or show failure.
    /// </summary>
    public enum RewardVideoType
    {
        None,
        FreePack,
        Marketing,
        Billboard,
        ScenarioResearch,
        FireworksShow
    };

    private RewardVideosBehaviour rewardVideoBehaviour;
    private static RewardVideosManager instance;

    /// <summary>
    /// Each action starts as a no-op lambda, so invoking it is harmless until a listener is
    /// attached; the null checks below only matter if someone assigns null.
    /// </summary>
    public Action OnDailyVideoCompletedEvent = () => { };
    public Action OnMarketingVideoCompletedEvent = () => { };
    public Action OnBillboardVideoCompletedEvent = () => { };
    public Action OnScenarioResearchVideoCompletedEvent = () => { };
    public Action OnFireworksShowVideoCompletedEvent = () => { };

    /// <summary>
    /// The constructor is private by default, so Instance is the only way to obtain the object.
    /// </summary>
    RewardVideosManager() { }

    public static RewardVideosManager Instance
    {
        get
        {
            if (RewardVideosManager.instance == null)
            {
                RewardVideosManager.instance = new RewardVideosManager();
            }

            return RewardVideosManager.instance;
        }
    }

    /// <summary>
    /// Must run before CanPlayVideos or any Show method, because those dereference
    /// rewardVideoBehaviour without a null check. Repeated calls do nothing once the behaviour
    /// exists.
    /// </summary>
    public void Initialize()
    {
        if (this.rewardVideoBehaviour == null)
        {
            this.rewardVideoBehaviour = new GameObject("RewardVideoManager").AddComponent<RewardVideosBehaviour>();
            // Plain assignment replaces the behaviour's default no-op callback, so this manager is
            // its sole completion listener.
            this.rewardVideoBehaviour.OnRewardVideoCompleted = this.OnRewardVideoComplete;
            
            // Passing the component keeps its whole root GameObject alive across scene loads.
            UnityEngine.Object.DontDestroyOnLoad(this.rewardVideoBehaviour);
        }
    }

    public bool CanPlayVideos()
    {
        return this.rewardVideoBehaviour.CanPlayVideos();
    }

    public void ShowRewardVideo()
    {
        this.rewardVideoBehaviour.ShowVideo(RewardVideosManager.RewardVideoType.FreePack);
    }
    
    public void ShowMarketingVideo()
    {
        this.rewardVideoBehaviour.ShowVideo(RewardVideosManager.RewardVideoType.Marketing);
    }

    public void ShowBillboardVideo()
    {
        this.rewardVideoBehaviour.ShowVideo(RewardVideosManager.RewardVideoType.Billboard);
    }

    public void ShowScenarioResearchVideo()
    {
        this.rewardVideoBehaviour.ShowVideo(RewardVideosManager.RewardVideoType.ScenarioResearch);
    }

    public void ShowFireworksShowVideo()
    {
        this.rewardVideoBehaviour.ShowVideo(RewardVideosManager.RewardVideoType.FireworksShow);
    }

    public void ShowOfferWall()
    {
        this.rewardVideoBehaviour.ShowOfferWall();
    }

    /// <summary>
    /// Called from RewardPlayer with the type recorded when the video was requested. If that type
    /// is None, the default branch logs it as unsupported.
    /// </summary>
    void OnRewardVideoComplete(RewardVideosManager.RewardVideoType videoType)
    {
        switch (videoType)
        {
            case RewardVideosManager.RewardVideoType.FreePack:
                if (this.OnDailyVideoCompletedEvent != null)
                {
                    this.OnDailyVideoCompletedEvent();
                }
                break;
            case RewardVideosManager.RewardVideoType.Marketing:
                if (this.OnMarketingVideoCompletedEvent != null)
                {
                    this.OnMarketingVideoCompletedEvent();
                }
                // Marketing completions also trigger a memory cleanup after the listener has run.
                Evrivik.RCTM.MemoryManagement.MemoryCleaner.CleanMemory();
                break;
            case RewardVideosManager.RewardVideoType.Billboard:
                if (this.OnBillboardVideoCompletedEvent != null)
                {
                    this.OnBillboardVideoCompletedEvent();
                }
                break;
            case RewardVideosManager.RewardVideoType.ScenarioResearch:
                if (this.OnScenarioResearchVideoCompletedEvent != null)
                {
                    this.OnScenarioResearchVideoCompletedEvent();
                }
                break;
            case RewardVideosManager.RewardVideoType.FireworksShow:
                if (this.OnFireworksShowVideoCompletedEvent != null)
                {
                    this.OnFireworksShowVideoCompletedEvent();
                }
                break;
            default:
                DebugTools.LogError("RewardVideosManager - Reward Video Type not supported: " + videoType.ToString());
                break;
        }
    }

    /// <summary>
    /// Returns None when Initialize has not run yet, meaning no video has been attempted.
    /// </summary>
    public RewardVideosManager.RewardVideoType PreviousVideoType()
    {
        if (this.rewardVideoBehaviour != null)
        {
            return this.rewardVideoBehaviour.PreviousVideoType;
        }

        return RewardVideosManager.RewardVideoType.None;
    }

    public bool LastVideoRequestSucceeded()
    {
        if (this.rewardVideoBehaviour != null)
        {
            return this.rewardVideoBehaviour.LastVideoRequestSucceeded;
        }

        // If the rewardVideosBehaviour is null means no try was possible at the moment, we return true to make sure we don't increase the error count on a false basis
        return true;
    }
}
