/*
 * Runs the respawn prompt and spawns the player's chosen fish. Update counts RespawnTimer down
 * every frame and shows the prompt only when the player has neither an entity nor an egg. On Space
 * it either sends a spawn request to the server or calls SpawnAsSelectedFish locally.
 * SpawnAsSelectedFish builds a survival start with an egg, mates and extra eggs behind a darkened
 * screen; in other modes it spawns a single fish with its starting scale. CanAfford takes the
 * price from the server's settings when networked and the fish is listed, otherwise from local
 * rules.
 */
using Assets.Code.GameLogic;
using Assets.Code.GameLogic.UI;
using Assets.Code.GameLogic.UI.Dialogues.Chat;
using Assets.Code.GameLogic.UI.Extensions;
using Assets.Code.GameLogic.UI.Settings;
using Assets.Code.GameLogic.Things;
using Assets.Code.GameLogic.Things.Group;
using Assets.Code.GameLogic.Things.Referencing;
using Assets.Code.Generic;
using Assets.Code.Maps;
using Assets.Code.UI.Extensions;
using Assets.Code.UI.Settings;
using UnityEngine;
using UnityEngine.Networking;
using Gameplay = Assets.Code.GameLogic.UI.Settings.Gameplay;

namespace Assets.Code.UI
{
    public class MyFishState : MonoBehaviour {

        public static MyFishState Instance { get; private set; }
        /// <summary>
        /// Awake resets this to 0, so the prompt is available as soon as this component wakes.
        /// </summary>
        public static float RespawnTimer = 5;
        public tk2dTextMesh RespawnLabel;

        void Awake()
        {
            Instance = this;
            RespawnTimer = 0;
        }


        void Update()
        {
            // Enter opens the chat interface whenever one exists, whatever the respawn state.
            bool pressed = Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter);

            // The timer keeps falling below zero; it is only clamped when displayed.
            RespawnTimer -= Time.deltaTime;

            if (pressed && ChatInterfaces.Instance != null)
            {
                ChatInterfaces.Instance.gameObject.SetActive(true);
            }

            // The prompt is cleared while the player controls an entity or egg, or while the
            // countdown is still above 0.1 seconds.
            if ((PlayerController.Instance != null && (PlayerController.Instance.CurrentLivingEntity != null || PlayerController.Instance.CurrentEgg!= null)) || RespawnTimer > 0.1f)
            {
                RespawnLabel.text = string.Empty;
            }
            else
            {
                // With no selected fish, or while the screen is darkened, the label keeps whatever
                // text it last had.
                if (FishSelectButton.CurrentlySelectedLivingEntity == null || BonusROOT.Instance.IsDarken)
                    return;

                if (CanAfford())
                {
                    // The clamp keeps the shown seconds from going negative.
                    RespawnTimer = Mathf.Clamp(RespawnTimer, 0, 9999);

                    RespawnLabel.text = "Respawn available in " + (int)RespawnTimer + " seconds...\nPress [Esc] to open menu.";

                    if (RespawnTimer < 0.1f)
                    {
                        RespawnLabel.text = "Press [Space] if you're ready\n or press [Esc] to open menu.";

                        if (Input.GetKeyDown(KeyCode.Space) || Input.GetKeyDown("joystick button 0"))
                        {
                            if (CustomNetworkManager.IsClient || CustomNetworkManager.IsServer)
                            {
                                FishSpawnRequestMessage SpawnFishRequest = new FishSpawnRequestMessage();

                                // The server receives the prefab's resource path with .prefab
                                // removed, plus the skin id, as the AddPlayer extra message.
                                SpawnFishRequest.livingEntityPath = FishSelectButton.CurrentlySelectedLivingEntity.GetComponent<ResourceReference>().path.Replace(".prefab", string.Empty); 
                                SpawnFishRequest.skin = FishSelectButton.SkinId;
                                ClientScene.AddPlayer(CustomNetworkManager.LocalClientToServerConnection, 0, SpawnFishRequest);
                                // The price is deducted locally right after the request, and only
                                // for fish listed in the server's FishSpawnsEnabled.
                                if (CustomNetworkManager.Instance.LoadedServerSettings.FishSpawnsEnabled.ContainsKey(FishSelectButton.CurrentlySelectedLivingEntity.name))
                                {
                                    PlayerCurrency.Amount -= CustomNetworkManager.Instance.LoadedServerSettings.FishSpawnsEnabled[FishSelectButton.CurrentlySelectedLivingEntity.name].Price;    
                                }
                            }
                            else
                            {
                                SpawnAsSelectedFish();
                            }
                        }
                    }
                }
                else
                {
                    RespawnLabel.text = "You don't have enough points\nto spawn with the selected fish.\n...\nPress [Esc] to open menu and select\na cheaper one.";
                }
            }
        }

        public static void SpawnAsSelectedFish()
        {
            PlayerController controller = null;

            // Pending tasks are cleared before any spawn.
            MyTask.ClearAllTasks();

            if (Gameplay.Instance.GameMode != Gameplay.Mode.Survival)
            {
                // Outside survival the fish's own Cost is paid here; survival spawns in this path
                // take no currency.
                PlayerCurrency.Amount -= FishSelectButton.CurrentlySelectedLivingEntity.Cost;
            }

            if (Gameplay.Instance.GameMode == Gameplay.Mode.Survival)
            {
                // Survival restarts with full condition and a reset quest, then spawns half a
                // second into the darkening.
                MyEnergy.HealthCondition = 1;
                MyQuest.Reset();

                BonusROOT.Instance.Darken(.3f);
                RunOnUnity.RunDelayed(.5f, delegate()
                {
                    // Spawning with false can yield an egg. In that case the egg's hatchling,
                    // rather than the controller's object, is flagged as the player.
                    controller = Map.Instance.GetComponent<NpcGenerator>().Spawn(FishSelectButton.CurrentlySelectedLivingEntity, false, FishSelectButton.SkinId).gameObject.AddComponent<PlayerController>();
                    Debug.Log("Spawned as: " + controller.gameObject);
                    EggSphere eggSphere = controller.CurrentEgg;

                    if (eggSphere != null)
                    {
                        eggSphere.ToHatch.IsMyPlayer = true;
                    }
                    else
                    {
                        controller.gameObject.GetComponent<LivingEntity>().IsMyPlayer = true;
                    }
            
                    Camera.main.transform.position = controller.transform.position;

                    // Unity's integer Random.Range excludes its upper bound: with MaxEggs 10,
                    // mates is 5 to 8 and matesAlive is 1 or 2. After subtracting 1 and
                    // matesAlive, e.g. 7 - 1 - 2 leaves 4 extra eggs. A result of zero or less
                    // just skips the egg loop.
                    int mates = UnityEngine.Random.Range((int) (FishSelectButton.CurrentlySelectedLivingEntity.MaxEggs / 2f), FishSelectButton.CurrentlySelectedLivingEntity.MaxEggs - 1);
                    int matesAlive = UnityEngine.Random.Range(1, 3);

                    mates--;

                    mates -= matesAlive;

                    LivingEntity mateAlive = null;

                    // Adult mates spawn at the player's position. Only the last one spawned is
                    // kept as mateAlive.
                    for (int i = 0; i < matesAlive; i++)
                    {
                        ActiveThing mate1 = Map.Instance.GetComponent<NpcGenerator>().Spawn(FishSelectButton.CurrentlySelectedLivingEntity, true, FishSelectButton.SkinId);
                        mate1.transform.position = controller.transform.position;
                        mateAlive = mate1 as LivingEntity;
                    }

                    if (eggSphere)
                    {
                        if (mateAlive != null)
                        {
                            // That mate forms a group with the hatchling and is marked as its
                            // mother.
                            LivingEntityGroup.CreateGroup(mateAlive, eggSphere.ToHatch);
                            mateAlive.IsMotherOfPlayer = true;
                        }

                        // The group is pinned around the hatchling as a permanent, locked leader
                        // that is not left behind.
                        eggSphere.ToHatch.Group.PermanentLeader = true;
                        eggSphere.ToHatch.Group.DontLeaveBehind = true;
                        eggSphere.ToHatch.Group.Locked = true;
                        eggSphere.ToHatch.Group.DensityIntensity = 0.1f;
                        eggSphere.ToHatch.Group.Leader = eggSphere.ToHatch;

                        for (int i = 0; i < mates; i++)
                        {
                            // Each extra spawn is cast to EggSphere, its hatch delay is lengthened
                            // by GameConfig's HatchDelay, and its hatchling joins the player's
                            // group.
                            ActiveThing mate1 = Map.Instance.GetComponent<NpcGenerator>().Spawn(FishSelectButton.CurrentlySelectedLivingEntity, false, FishSelectButton.SkinId);
                            mate1.transform.position = controller.transform.position;
                            (mate1 as EggSphere).HatchDelay += AutoSerializedAsset<GameConfig>.Asset.HatchDelay;
                            eggSphere.ToHatch.Group.AddLivingEntity((mate1 as EggSphere).ToHatch);
                        }
                    }

                    if (eggSphere != null)
                    {
                        eggSphere.IsPlayer = true;
                        NotifyDialogue.ShowNotify("Press [Space] to hatch.", 10f);
                    }

                    // Lightening starts 3 s after the spawn, which is 3.5 s after the darkening
                    // began.
                    RunOnUnity.RunDelayed(3f, delegate()
                    {
                        BonusROOT.Instance.Lighten(2f);
                    });
                });
            }
            else
            {
                // Other modes spawn with true and set the scale directly: StartScale from the
                // settings if StartFromTiny is set, else the entity's MinSize.
                controller = Map.Instance.GetComponent<NpcGenerator>().Spawn(FishSelectButton.CurrentlySelectedLivingEntity, true, FishSelectButton.SkinId).gameObject.AddComponent<PlayerController>();
                LivingEntity LE = controller.GetComponent<LivingEntity>();


                if (Gameplay.Instance[Gameplay.B.StartFromTiny])
                {
                    LE.Scale = Gameplay.Instance[Gameplay.F.StartScale];

                }
                else
                {
                    LE.Scale = LE.MinSize;
                }

                Camera.main.transform.position = controller.transform.position;
            }
        }

        private static bool CanAfford()
        {
            // When networked and the fish is listed, the server price decides. Unlisted fish fall
            // through to the rules below.
            if (CustomNetworkManager.IsClient || CustomNetworkManager.IsServer)
            {
                if (CustomNetworkManager.Instance.LoadedServerSettings.FishSpawnsEnabled.ContainsKey(FishSelectButton.CurrentlySelectedLivingEntity.name))
                {
                    return CustomNetworkManager.Instance.LoadedServerSettings.FishSpawnsEnabled[FishSelectButton.CurrentlySelectedLivingEntity.name].Price <= PlayerCurrency.Amount;
                }
            }

            // Survival ignores cost here; other modes compare the fish's Cost with the current
            // currency.
            if (Gameplay.Instance.GameMode == Gameplay.Mode.Survival)
            {
                return true;
            }
            else
            {
                return FishSelectButton.CurrentlySelectedLivingEntity.Cost <= PlayerCurrency.Amount;
            }
        }
    }
}
