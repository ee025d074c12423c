/*
 * Keeps the game's achievements in step with Steam user stats. A lazily created singleton
 * registers Steamworks callbacks in OnEnable, and Update requests current stats until a request is
 * accepted. Once OnUserStatsReceived has loaded each achievement's flag, Update polls crab-level
 * unlocks and flushes pending stores. UnlockAchievement marks an entry, sets it on Steam, shows a
 * dialogue and flags a StoreStats call; Achieve is the public entry point for other code. The
 * static getters look entries up by ID in a fixed table of display names, descriptions, icons and
 * hints.
 */
using System;
using Assets.Code;
using Assets.Code.GameLogic.Things.Crabs;
using Assets.Code.GameLogic.Things.SpecialFishes;
using Assets.Code.GameLogic.UI.Dialogues;
using Assets.Code.GameLogic.UI.Settings;
using Assets.Code.Libaries.Generic;
using Steamworks;
using UnityEngine;

public class SteamStatsAndAchievements : MonoBehaviour
{
    /// <summary>
    /// Game ID cached in OnEnable; callbacks carrying any other game ID are ignored.
    /// </summary>
    private CGameID m_GameID;
    /// <summary>
    /// True once RequestCurrentStats has succeeded, which stops further requests.
    /// </summary>
    private bool m_bRequestedStats;
    /// <summary>
    /// Set only after Steam returns stats successfully; until then Update does no unlock checks or
    /// stores.
    /// </summary>
    private bool m_bStatsValid;
    /// <summary>
    /// Pending StoreStats call; it stays true and is retried each frame while StoreStats fails.
    /// </summary>
    private bool m_bStoreStats;
    /// <summary>
    /// Callback handles are held in fields so the registrations stay alive.
    /// </summary>
    protected Callback<UserStatsReceived_t> m_UserStatsReceived;
    protected Callback<UserStatsStored_t> m_UserStatsStored;
    protected Callback<UserAchievementStored_t> m_UserAchievementStored;


    /// <summary>
    /// Member names double as Steam API names through ToString(), so renaming one changes which
    /// Steam achievement it reads and sets.
    /// </summary>
    public enum Achievement
    {
        ACH_CRAB_LV5,
        ACH_CRAB_LV10,
        ACH_CONQUEROR_CRAB,
        ACH_CONQUEROR_CRAB2,
        ACH_KING_OF_THE_OCEAN,
        ACH_PIRATE_HAT,
        ACH_PIRATE_SABRE,
        ACH_XMAS_BIBOS_ROBOT,
        ACH_XMAS_BIBOS_BONE,
        ACH_XMAS_ALPHA_GREATWHITE,
        ACH_XMAS_MECHA_GREATWHITE,
        ACH_MOSA,
        ACH_MEGALODON,
        ACH_ARAPAIMA,
        ACH_HALLOWEEN_50,
        ACH_HALLOWEEN_100,
        ACH_HALLOWEEN_150,
        ACH_HALLOWEEN_200,
        ACH_HALLOWEEN_250,
        ACH_HALLOWEEN_300,
        ACH_XMAS_MECHA_EEL,
        ACH_XMAS_PUGBOS,
        ACH_XMAS_SERPENT_EEL,
    }

    /// <summary>
    /// Unity's overloaded bool check treats a destroyed manager as missing, so it is recreated on
    /// the next access.
    /// </summary>
    private static SteamStatsAndAchievements _instance;

    /// <summary>
    /// Reading Instance when no manager exists instantiates the prefab loaded from Resources, so
    /// the static getters and Achieve can create the manager on demand.
    /// </summary>
    public static SteamStatsAndAchievements Instance
    {
        get
        {
            if(!_instance)
            {
                _instance = (Instantiate(Resources.Load("#Steammanager")) as GameObject).GetComponent<SteamStatsAndAchievements>();
            }
            return _instance;
        }
        private set { _instance = value; }
    }

    /// <summary>
    /// Registers the object as the singleton when it wakes, including one already placed in a
    /// scene.
    /// </summary>
    private void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// Local record for one achievement; m_bAchieved mirrors Steam after stats arrive and is set on
    /// unlock, and entries are found by ID, so table order need not match the enum.
    /// </summary>
    private class Achievement_t
    {
        public Achievement m_eAchievementID;
        public string m_strName;
        public string m_strDescription;
        /// <summary>
        /// Icon key passed to the achievement dialogue and returned by GetIcon.
        /// </summary>
        public string sprite;
        /// <summary>
        /// Hint text returned by GetHowTo, kept apart from the Steam description.
        /// </summary>
        public string m_howToGain;
        public bool m_bAchieved;

        /// <summary>
        /// Creates an Achievement. You must also add the Achievement to m_Achievements.
        /// </summary>
        /// <param name="achievementID">The "API Name Progress Stat" used to uniquely identify the achievement.</param>
        /// <param name="name">The "Display Name" that will be shown to players in game and on the Steam Community.</param>
        /// <param name="desc">The "Description" that will be shown to players in game and on the Steam Community.</param>
        /// <param name="sprite">Icon used for displaying the achievement</param>
        /// <param name="howToGain">Text explaining how to gain the achievement</param>
        public Achievement_t(Achievement achievementID, string name, string desc, string sprite, string howToGain)
        {
            m_eAchievementID = achievementID;
            m_strName = name;
            m_strDescription = desc;
            m_bAchieved = false;
            m_howToGain = howToGain;
            this.sprite = sprite;
        }
    }


    //Achievements array which will hold data about all the Achievements
    private Achievement_t[] m_Achievements = new Achievement_t[]
    {
        new Achievement_t(Achievement.ACH_CRAB_LV5, "Giant crab", "Grow a Crab to Level 5", "crab_silver",
            "Grow a Crab to Level 5"),
        new Achievement_t(Achievement.ACH_CRAB_LV10, "King crab", "Grow a Crab to Level 10", "crab_gold",
            "Grow a Crab to Level 10"),
        new Achievement_t(Achievement.ACH_CONQUEROR_CRAB, "Conqueror crab April 2016",
            "As a King Crab defeat the Evil King Crab and take his scepter. ( 2016 Special Achievement )", "crab_conqueror",
            "As a King Crab defeat the Evil King Crab and take his scepter."),
        new Achievement_t(Achievement.ACH_CONQUEROR_CRAB2, "Conqueror crab",
            "As a King Crab defeat the Evil King Crab and take his scepter.", "crab_conqueror",
            "As a King Crab defeat the Evil King Crab and take his scepter."),
        new Achievement_t(Achievement.ACH_KING_OF_THE_OCEAN, "King of the Ocean",
            "Defeat the Great white shark!", "king_of_the_ocean",
            "Defeat the Great white shark in Coral reef map."),

        new Achievement_t(Achievement.ACH_PIRATE_HAT, "Cabin Boy",
            "Gather 5 pirate coins!", "cabin_boy", "As a Pirate Crab drag 5 pirate coins into the treasure chest!"),
        new Achievement_t(Achievement.ACH_PIRATE_SABRE, "First Mate",
            "Gather 10 pirate coins!", "first_mate", "As a Pirate Crab drag 10 pirate coins into the treasure chest!"),
        new Achievement_t(Achievement.ACH_XMAS_BIBOS_ROBOT, "Mecha Bibos", "Merry Christmas!", "bibos_robot",
            "Available only during Christmas event. - Open your gifts in River map"),
        new Achievement_t(Achievement.ACH_XMAS_MECHA_GREATWHITE, "Mecha Shark", "Merry Christmas!", "mecha_great",
            "Available only during Christmas event. - Open your gifts in River map"),
        new Achievement_t(Achievement.ACH_XMAS_BIBOS_BONE, "Fossil Bibos", "Merry Christmas!", "bibos_bone",
            "Available only during Christmas event. - Open your gifts in River map"),
        new Achievement_t(Achievement.ACH_XMAS_ALPHA_GREATWHITE, "Alpha Greatwhite", "Merry Christmas!",
            "alpha_greatwhite",
            "Available only during Christmas event. - Open your gifts in River map"),
        new Achievement_t(Achievement.ACH_MOSA, "Cretaceous reptile", "Defeat the Prognathodon!", "mosa-achievment",
            "Defeat the Prognathodon in Great map."),
        new Achievement_t(Achievement.ACH_MEGALODON, "The Big Tooth", "Defeat the Megalodon!", "megalodon",
            "Defeat the Megalodon shark in Great map."),
        new Achievement_t(Achievement.ACH_ARAPAIMA, "River Queen", "Defeat the Arapaima!", "river-queen",
            "Defeat the Arapaima in River map."),

        //Halloween
        new Achievement_t(Achievement.ACH_HALLOWEEN_50, "Silver pumpkin", "Eat 50 candy without dying.",
            "Hallowen-silver",
            "Available only during Halloween event - Eat 50 candy without dying."),
        new Achievement_t(Achievement.ACH_HALLOWEEN_100, "Gold pumpkin", "Eat 100 candy without dying.", "Hallowen-gold",
            "Available only during Halloween event - Eat 100 candy without dying."),
        new Achievement_t(Achievement.ACH_HALLOWEEN_150, "Bloody pumpkin", "Eat 150 candy without dying.", "Hallowen-red",
            "Available only during Halloween event - Eat 150 candy without dying."),
        new Achievement_t(Achievement.ACH_HALLOWEEN_200, "Toxic pumpkin", "Eat 200 candy without dying.",
            "Hallowen-green",
            "Available only during Halloween event - Eat 200 candy without dying."),
        new Achievement_t(Achievement.ACH_HALLOWEEN_250, "Legendary pumpkin", "Eat 250 candy without dying.",
            "Hallowen-blue",
            "Available only during Halloween event - Eat 250 candy without dying."),
        new Achievement_t(Achievement.ACH_HALLOWEEN_300, "Literal Catfish", "Eat 300 candy without dying.",
            "Hallowen-meow",
            "Available only during Halloween event - Eat 300 candy without dying."),

        new Achievement_t(Achievement.ACH_XMAS_MECHA_EEL, "Mecha Eel", "Merry Christmas!", "eel_robot",
            "Available only during Christmas event. - Open your gifts in River map"),
        new Achievement_t(Achievement.ACH_XMAS_PUGBOS, "Pugbos", "Merry Christmas!", "pugbos",
            "Available only during Christmas event. - Open your gifts in River map"),
        new Achievement_t(Achievement.ACH_XMAS_SERPENT_EEL, "Moray Dragon", "Merry Christmas!", "moray-dragon",
            "Available only during Christmas event. - Open your gifts in River map"),

    };


    private void OnEnable()
    {
        // Without an initialized SteamManager no callbacks are registered and m_GameID keeps its
        // default.
        if(!SteamManager.Initialized)
            return;
        // Cache the GameID for use in the Callbacks
        m_GameID = new CGameID(SteamUtils.GetAppID());

        // Registration happens on every enable, before Update requests stats, so the received
        // handler is in place when the first request completes.
        m_UserStatsReceived = Callback<UserStatsReceived_t>.Create(OnUserStatsReceived);
        m_UserStatsStored = Callback<UserStatsStored_t>.Create(OnUserStatsStored);
        m_UserAchievementStored = Callback<UserAchievementStored_t>.Create(OnAchievementStored);

        // These need to be reset to get the stats upon an Assembly reload in the editor.
        m_bRequestedStats = false;
        m_bStatsValid = false;
    }

    private void Update()
    {
        // Update does nothing at all until Steam is initialized: no requests, polling or stores.
        if(!SteamManager.Initialized)
            return;
        // A failed request leaves the flag false, so the next frame tries again.
        if(!m_bRequestedStats)
        {
            if(!SteamManager.Initialized)
            {
                m_bRequestedStats = true;
                return;
            }
            bool bSuccess = SteamUserStats.RequestCurrentStats();

            m_bRequestedStats = bSuccess;
        }

        // Nothing below runs until valid stats arrive, so pending stores also wait for them.
        if(!m_bStatsValid)
            return;
        // Level unlocks are polled only in Crab_madness mode while the player's current entity is
        // a RedCrab; the other achievements are unlocked only through Achieve.
        if(JsonMonoSingleton<Gameplay, Gameplay.B, Gameplay.S, Gameplay.I, Gameplay.F>.Instance.GameMode == Gameplay.Mode.Crab_madness &&
           PlayerController.Instance != null)
        {
            LivingEntity l = PlayerController.Instance.CurrentLivingEntity;
            if(l != null)
            {
                for(int i = 0; i < m_Achievements.Length; i++)
                {
                    Achievement_t t = m_Achievements[i];
                    // Entries already achieved are skipped, so a level that has been reached does
                    // not unlock again every frame.
                    if(IsAchieved(t.m_eAchievementID)) continue;
                    switch(t.m_eAchievementID)
                    {
                        case Achievement.ACH_CRAB_LV5 :
                            // Example: a RedCrab at level 7 unlocks LV5 here, while LV10 waits
                            // until level 10.
                            if(l is RedCrab && l.Level >= 5) UnlockAchievement(t);
                            break;
                        case Achievement.ACH_CRAB_LV10 :
                            if(l is RedCrab && l.Level >= 10) UnlockAchievement(t);
                            break;
                    }
                }
            }
        }

        // Unlocks set this flag and one StoreStats call uploads all of them, in the same Update
        // for polled unlocks or the next one for Achieve calls.
        if(m_bStoreStats)
        {
            // already set any achievements in UnlockAchievement
            bool bSuccess = SteamUserStats.StoreStats();
            m_bStoreStats = !bSuccess;
        }
    }

    /// <summary>
    /// Each getter finds the entry with Array.Find and returns the text "null" when the ID is
    /// absent from the table; reading Instance may create the manager.
    /// </summary>
    public static string GetName(Achievement mEAchievementId)
    {
        Achievement_t achievement_T = Array.Find(Instance.m_Achievements, t => t.m_eAchievementID == mEAchievementId);
        return achievement_T == null ? "null" : achievement_T.m_strName;
    }

    public static string GetDescription(Achievement mEAchievementId)
    {
        Achievement_t achievement_T = Array.Find(Instance.m_Achievements, t => t.m_eAchievementID == mEAchievementId);
        return achievement_T == null ? "null" : achievement_T.m_strDescription;
    }

    public static string GetHowTo(Achievement mEAchievementId)
    {
        Achievement_t achievement_T = Array.Find(Instance.m_Achievements, t => t.m_eAchievementID == mEAchievementId);
        return achievement_T == null ? "null" : achievement_T.m_howToGain;
    }

    public static string GetIcon(Achievement mEAchievementId)
    {
        Achievement_t achievement_T = Array.Find(Instance.m_Achievements, t => t.m_eAchievementID == mEAchievementId);
        return achievement_T == null ? "null" : achievement_T.sprite;
    }

    /// <summary>
    /// Returns the cached flag, loaded from Steam when stats arrive and set locally on unlock;
    /// Steam is not queried here.
    /// </summary>
    public static bool IsAchieved(Achievement mEAchievementId)
    {
        Achievement_t achievement_T = Array.Find(Instance.m_Achievements, t => t.m_eAchievementID == mEAchievementId);
        return achievement_T.m_bAchieved;
    }

    /// <summary>
    /// Unlocks locally and on Steam, then shows the achievement dialogue; the upload itself happens
    /// in Update through m_bStoreStats.
    /// </summary>
    private void UnlockAchievement(Achievement_t achievement)
    {

        // Any cheat use, or a session where cheats are allowed, blocks the whole unlock, so no
        // flag, Steam call or dialogue happens.
        if(PlayerCurrency.UsedCheat || PlayerCurrency.CheatsAllowed) return; //NO ACHIEVEMENTS FOR CHEATERS! ;)

        // Marking locally first keeps Update's IsAchieved check from unlocking the same entry
        // again before Steam confirms.
        achievement.m_bAchieved = true;

        // mark it down
        SteamUserStats.SetAchievement(achievement.m_eAchievementID.ToString());

        // Store stats end of frame
        m_bStoreStats = true;
        // The dialogue shows the display name, description and icon key from the table.
        ArchievementDialogue.Show(achievement.m_strName,achievement.m_strDescription,achievement.sprite);
    }

    //-----------------------------------------------------------------------------
    // Purpose: We have stats data from Steam. It is authoritative, so update
    //			our data with those results now.
    //-----------------------------------------------------------------------------
    private void OnUserStatsReceived(UserStatsReceived_t pCallback)
    {
        if(!SteamManager.Initialized)
            return;
        // we may get callbacks for other games' stats arriving, ignore them
        if((ulong)m_GameID == pCallback.m_nGameID)
        {
            // On success the stats become valid and every entry's flag is overwritten with Steam's
            // value.
            if(EResult.k_EResultOK == pCallback.m_eResult)
            {
                Debug.Log("Received stats and achievements from Steam\n");

                m_bStatsValid = true;

                // load achievements
                foreach(Achievement_t ach in m_Achievements)
                {
                    // The out argument writes Steam's value straight into the entry's m_bAchieved
                    // field.
                    bool ret = SteamUserStats.GetAchievement(ach.m_eAchievementID.ToString(), out ach.m_bAchieved);
                    if(!ret)
                    {
                        Debug.LogWarning("SteamUserStats.GetAchievement failed for Achievement " + ach.m_eAchievementID + "\nIs it registered in the Steam Partner site?");
                    }
                }
            }
            else
            {
                // m_bRequestedStats stays true and m_bStatsValid is unchanged, so Update makes no
                // new request after this failure.
                Debug.Log("RequestStats - failed, " + pCallback.m_eResult);
            }
        }
    }

    //-----------------------------------------------------------------------------
    // Purpose: Our stats data was stored!
    //-----------------------------------------------------------------------------
    private void OnUserStatsStored(UserStatsStored_t pCallback)
    {
        // we may get callbacks for other games' stats arriving, ignore them
        if((ulong)m_GameID == pCallback.m_nGameID)
        {
            if(EResult.k_EResultOK == pCallback.m_eResult)
            {
                Debug.Log("StoreStats - success");
            }
            else if(EResult.k_EResultInvalidParam == pCallback.m_eResult)
            {
                // One or more stats we set broke a constraint. They've been reverted,
                // and we should re-iterate the values now to keep in sync.
                Debug.Log("StoreStats - some failed to validate");
                // Fake up a callback here so that we re-load the values.
                UserStatsReceived_t callback = new UserStatsReceived_t();
                // The synthesized result carries OK and this game's ID, so it passes both checks
                // in OnUserStatsReceived and reloads every flag from Steam.
                callback.m_eResult = EResult.k_EResultOK;
                callback.m_nGameID = (ulong)m_GameID;
                OnUserStatsReceived(callback);
            }
            else
            {
                Debug.Log("StoreStats - failed, " + pCallback.m_eResult);
            }
        }
    }

    //-----------------------------------------------------------------------------
    // Purpose: An achievement was stored
    //-----------------------------------------------------------------------------
    private void OnAchievementStored(UserAchievementStored_t pCallback)
    {
        // we may get callbacks for other games' stats arriving, ignore them
        if((ulong)m_GameID == pCallback.m_nGameID)
        {
            // A maximum progress of 0 marks a full unlock; any other value is a progress report.
            if(0 == pCallback.m_nMaxProgress)
            {
                Debug.Log("Achievement '" + pCallback.m_rgchAchievementName + "' unlocked!");
            }
            else
            {
                Debug.Log("Achievement '" + pCallback.m_rgchAchievementName + "' progress callback, (" + pCallback.m_nCurProgress + "," + pCallback.m_nMaxProgress + ")");
            }
        }
    }

    /// <summary>
    /// DANGER!
    /// THis means instant unlock!
    /// </summary>
    /// <param name="ar"></param>
    public static void Achieve(Achievement ar)
    {
        // Unknown IDs are ignored; known ones go through UnlockAchievement without an IsAchieved
        // check, so the cheat rule still applies and the dialogue shows on every call.
        Achievement_t achievement = Array.Find(Instance.m_Achievements, t => t.m_eAchievementID == ar);
        if(achievement == null)
        {
            return;
        }
        Instance.UnlockAchievement(achievement);
    }
}
