/*
 * Tracks gameplay conditions and raises one-shot achievement events. Each event is invoked and
 * then set to null, so every subscriber fires at most once until it subscribes again. Some
 * conditions arrive as Photon RPCs, others by direct calls. Update checks the bush timer, and
 * ResetValues clears the counters but not the events.
 */
using Photon.Pun;
using UnityEngine;

public class PlayerAchievementListener : MonoBehaviourPunSingleton<PlayerAchievementListener>
{
    /// <summary>
    /// Compared against Time.unscaledTime, so BushPenetrated must get unscaled time. Entering at
    /// 100 fires the event once past 130 while still in the bush.
    /// </summary>
    private float bushEnterTime;
    private int killsOnIce;
    private float timeInBushNeededToAchievement = 30f;
    private int killsOnIceNeededForAchievement = 2;

    /// <summary>
    /// The count only grows here, one per call, until ResetValues. The sixth call reaches the goal.
    /// </summary>
    public int leverHitCount;
    private int leverHitsNeededForAchievement = 6;

    #region Achievement events
    public event ConditionFulfilled RicochetKillAchieved;

    #region Shit buddy

    public event ConditionFulfilled ShitKillAchieved;

    #endregion


    #region Camping out

    public event ConditionFulfilled HidingKillAchieved;

    #endregion


    #region Far from home

    public event ConditionFulfilled EscapedRiverWithLittleStaminaAchieved;

    #endregion


    #region Getting lost

    public event ConditionFulfilled StayingInBushAchieved;

    #endregion


    #region Perfect double!

    public event ConditionFulfilled DoubleKillOnIceAchieved;

    #endregion


    #region Today at the railroads...

    public event ConditionFulfilled LeverHitCountAchieved;

    #endregion

    #endregion

    void Update()
    {
        // Fires only for the local player while the game is running.
        if (PlayerManager.LocalPlayerManagerInstance != null
            && GameplayController.Instance.gameState == GameplayController.GameState.GameRunning
            && PlayerManager.LocalPlayerManagerInstance.InBush
            && Time.unscaledTime - bushEnterTime > this.timeInBushNeededToAchievement)
        {
            if (this.StayingInBushAchieved != null)
            {
                this.StayingInBushAchieved();
                this.StayingInBushAchieved = null;
            }
        }
    }

    #region Photon RPC events

    [PunRPC]
    void RicochetKill()
    {
        if (this.RicochetKillAchieved != null)
        {
            this.RicochetKillAchieved();
            this.RicochetKillAchieved = null;
        }
    }

    [PunRPC]
    void ShitKill()
    {
        if (this.ShitKillAchieved != null)
        {
            this.ShitKillAchieved();
            this.ShitKillAchieved = null;
        }
    }

    [PunRPC]
    void HidingKill()
    {
        if (this.HidingKillAchieved != null)
        {
            this.HidingKillAchieved();
            this.HidingKillAchieved = null;
        }
    }

    public void EscapedRiverWithLittleStamina()
    {
        if (this.EscapedRiverWithLittleStaminaAchieved != null)
        {
            this.EscapedRiverWithLittleStaminaAchieved();
            this.EscapedRiverWithLittleStaminaAchieved = null;
        }
    }

    public void BushPenetrated(float time)
    {
        this.bushEnterTime = time;
    }

    /// <summary>
    /// Resets the count, so both kills needed for the event must happen in the same visit to the
    /// ice.
    /// </summary>
    public void IceEntered()
    {
        this.killsOnIce = 0;
    }

    public void KillOnIceAdded()
    {
        this.killsOnIce++;

        if (this.killsOnIce >= this.killsOnIceNeededForAchievement)
        {
            if (this.DoubleKillOnIceAchieved != null)
            {
                this.DoubleKillOnIceAchieved();
                this.DoubleKillOnIceAchieved = null;
            }
        }
    }


    /// <summary>
    /// An RPC, so the count rises on every client that receives the call.
    /// </summary>
    [PunRPC]
    public void IncrementLeverHitCount()
    {
        this.leverHitCount++;

        if (leverHitCount >= this.leverHitsNeededForAchievement)
        {
            if (LeverHitCountAchieved != null)
            {
                this.LeverHitCountAchieved();
                this.LeverHitCountAchieved = null;
            }
        }
    }



    #endregion


    /// <summary>
    /// Events already fired and nulled stay null; subscribers must add themselves again.
    /// </summary>
    public void ResetValues()
    {
        this.bushEnterTime = 0f;
        this.killsOnIce = 0;
        this.leverHitCount = 0;
    }

    public delegate void ConditionFulfilled();
}
