/*
 * Reports achievement progress to the platform social service as a percentage computed from the
 * current player's counters. One instance persists across scenes: Awake keeps the first instance,
 * sets up Google Play Games and destroys any later copies. Start then authenticates the local
 * user, and the callback sets isInitialized. Each Report method returns early until authentication
 * has succeeded, and logs the result of the asynchronous report.
 */
using System;
using Facebook.Unity;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using UnityEngine;
using UnityEngine.UI;
using Boomlagoon.JSON;

public class SocialManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake; Create only adds the component, so Instance can be used once that Awake has
    /// run.
    /// </summary>
    public static SocialManager Instance {get; private set;}

    public bool isInitialized {get; private set;}



    public static void Create()
    {
        new GameObject("SocialManager").AddComponent<SocialManager>();
    }

    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);

            //social creation
            PlayGamesClientConfiguration config = new PlayGamesClientConfiguration.Builder().Build();
            GooglePlayGames.PlayGamesPlatform.InitializeInstance(config);
            GooglePlayGames.PlayGamesPlatform.DebugLogEnabled = true;
            PlayGamesPlatform.Activate();

            //google play games
            isInitialized = false;

        }
        else
        {
            if (Instance != this)
            {
                // Duplicate instances, whether from another Create call or a scene load, are
                // destroyed.
                Utils.Destroy(gameObject, 0f);
            }
        }
    }

    void Start()
    {
        
		 Social.localUser.Authenticate((bool success) =>
        {
            // A failed authentication leaves reporting disabled; this class makes no further
            // attempt.
            isInitialized = success;
            Debug.Log("SocialManager isInitialized: " + isInitialized);
        });
            }

    public void ReportGoldEarned()
    {
        if (!isInitialized)
            return;

        // A counter that is missing counts as 0.
        float goldFromWheel = 0;
        if (UserState.CurrentPlayer.counters.ContainsKey("GoldFromWheel")) {
            goldFromWheel = UserState.CurrentPlayer.counters.GetInt("GoldFromWheel");
        }

        float stolenGold = 0;
        if (UserState.CurrentPlayer.counters.ContainsKey("GoldStolenByUser"))
        {
            stolenGold = UserState.CurrentPlayer.counters.GetInt("GoldStolenByUser");
        }

        // Progress is (wheel gold + stolen gold) / 10,000,000 × 100, so 2,500,000 in total gives
        // 25. Stolen gold counts toward both gold achievements.
        Social.ReportProgress("ACHIEVEMENT_EARN_10M_GOLD_ID", (goldFromWheel + stolenGold) / 10000000d * 100d, (bool success) =>
        {
            Debug.Log("achievement_earn_10m_gold report success: " + success);
        });

        Social.ReportProgress("ACHIEVEMENT_STEAL_10M_GOLD_ID", (stolenGold) / 10000000d * 100d, (bool success) =>
        {
            Debug.Log("achievement_steal_10m_gold report success: " + success);
        });
    }

    public void ReportBuild()
    {
        if (!isInitialized)
            return;

        float buildings = 0;
        if (UserState.CurrentPlayer.counters.ContainsKey("BuildingsPurchased"))
        {
            buildings = UserState.CurrentPlayer.counters.GetInt("BuildingsPurchased");
        }

        // Example: 3 buildings gives 60. Counts past the target produce values above 100 and are
        // sent unchanged.
        Social.ReportProgress("ACHIEVEMENT_BUILD_5_BUILDINGS_ID", (buildings) / 5d * 100d, (bool success) =>
            {
                Debug.Log("achievement_build_5_buildings report success: " + success);
            });
    }

    public void ReportAttack()
    {
        if (!isInitialized)
            return;

        float attacks = 0;
        if (UserState.CurrentPlayer.counters.ContainsKey("AttacksCompleted"))
        {
            attacks = UserState.CurrentPlayer.counters.GetInt("AttacksCompleted");
        }

        Social.ReportProgress("ACHIEVEMENT_ATTACK_10_TIMES_ID", (attacks) / 10d * 100d, (bool success) =>
            {
                Debug.Log("achievement_attack_10_times report success: " + success);

            });
    }

    public void ReportIslandComplete()
    {
        if (!isInitialized)
            return;

        // Each islandHistory entry counts as one completed island, so 2 entries give 66.67.
        Social.ReportProgress("ACHIEVEMENT_COMPLETE_3_ISLANDS_ID", (UserState.CurrentPlayer.islandHistory.Count) / 3d * 100d, (bool success) =>
            {
                Debug.Log("achievement_complete_3_islands report success: " + success);

            });
    }

    public void ReportStealHitPower(float power)
    {
        if (!isInitialized)
            return;

        // Power is scaled against 10 here but against 30 for the steal achievement: a power of 7.5
        // gives 75 here and 25 there.
        Social.ReportProgress("ACHIEVEMENT_PERFECT_HIT_ID", (power) / 10d * 100d, (bool success) =>
            {
                Debug.Log("achievement_perfect_hit report success: " + success);
            });
    }

    public void ReportCompleteStealPower(float power)
    {
        if (!isInitialized)
            return;

        Social.ReportProgress("ACHIEVEMENT_PERFECT_STEAL_ID", (power) / 30d * 100d, (bool success) =>
            {
                Debug.Log("achievement_perfect_steal report success: " + success);
            });
    }
}
