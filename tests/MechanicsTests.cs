using Assets.Code;
using Assets.Code.GameLogic;
using Assets.Code.GameLogic.Things;
using Assets.Code.GameLogic.Things.SpecialFishes;
using Assets.Code.Generic;
using Assets.Code.Maps;
using Assets.Code.UI.Settings;
using UnityEngine;
using Xunit;

public class MechanicsTests : GameTest
{
    /// <summary>
    /// A mid-water point on River map; the ground there lies near y -40.
    /// </summary>
    static readonly Vector3 At = new Vector3(100, -20, 100);

    static T Spawn<T>(string prefab, Vector3 pos) where T : LivingEntity
    {
        // The cast throws if the prefab's entity is not a T.
        return (T)NpcGenerator.SpawnFinal(Resources.Load<LivingEntity>("NPCS/" + prefab), pos);
    }

    static T SpawnPlayer<T>(string prefab, Vector3 pos) where T : LivingEntity
    {
        var e = Spawn<T>(prefab, pos);
        // Adding PlayerController afterwards makes the keys drive this entity.
        e.gameObject.AddComponent<PlayerController>();
        return e;
    }

    static void Ground()
    {
        var ground = new GameObject("Ground");
        // Layer 8 is the one the mask 256 (1 << 8) selects in the crawler test's raycast.
        ground.layer = 8;
        // The 1 m box is centred 0.95 below At, so its top lies 0.45 m under the spawn point.
        ground.transform.position = At + new Vector3(0, -0.95f, 0);
        ground.AddComponent<BoxCollider>().size = new Vector3(60, 1, 60);
    }

    static KeyCode Key(Controls.Setting action)
    {
        // Controls stores each binding as an int, which is cast back to a KeyCode.
        return (KeyCode)Monosingleton<Controls>.Instance.Get(action);
    }

    static void PressAction2()
    {
        Input.Press(Key(Controls.Setting.Action2));
    }

    [Fact]
    public void ElectricEelShockHurtsAndStunsNearbyFishAndSpendsCharge()
    {
        Load("River map");
        var eel = SpawnPlayer<ElectricEel>("ElectricEel", At);
        // The prey is 0.4 m away, within the shock's reach.
        var prey = Spawn<LivingEntity>("Fish", At + new Vector3(0.4f, 0, 0));
        GameLoop.Run(0.5f);
        PressAction2();
        GameLoop.Run(1f);

        Assert.True(eel.ActiveCooldown > 0.5f);
        // The shock spent over half the charge PassiveValue holds.
        Assert.True(eel.PassiveValue < 0.5f);
        Assert.True(prey.Health < prey.MaxHealth);
        Assert.True(prey.Stunned);
    }

    [Fact]
    public void DrainedEelCannotShock()
    {
        Load("River map");
        var eel = SpawnPlayer<ElectricEel>("ElectricEel", At);
        var prey = Spawn<LivingEntity>("Fish", At + new Vector3(0.4f, 0, 0));
        GameLoop.Run(0.5f);
        // 0.1 charge is too little to shock.
        eel.PassiveValue = 0.1f;
        PressAction2();
        GameLoop.Run(0.3f);

        // A zero cooldown shows the shock never fired.
        Assert.Equal(0f, eel.ActiveCooldown);
        Assert.Equal(prey.MaxHealth, prey.Health);
        Assert.False(eel.ElectirictyParticleSystem.activeSelf);
    }

    [Fact]
    public void FuguInflatesOnAction2AndItsSpikesPoisonWhatTouchesIt()
    {
        Load("River map");
        var fugu = SpawnPlayer<Fugu>("Fugu", At);
        var prey = Spawn<LivingEntity>("Fish", At + new Vector3(0.32f, 0, 0));
        GameLoop.Step();
        var size = fugu.Scale;
        PressAction2();
        GameLoop.Run(0.1f);

        // The scale doubles within 0.1 s, checked to 2 decimal places.
        Assert.Equal(2 * size, fugu.Scale, 2);
        Assert.True(prey.Health < prey.MaxHealth);
    }

    [Fact]
    public void FuguInflatesByItselfWhenHit()
    {
        Load("River map");
        var fugu = Spawn<Fugu>("Fugu", At);
        var biter = Spawn<LivingEntity>("Fish", At + new Vector3(0, 0, 3));
        GameLoop.Step();
        var size = fugu.Scale;
        // Even 0.01 damage sets off the inflation.
        biter.DealDamage(fugu, 0.01f);
        GameLoop.Step();

        Assert.True(fugu.ActiveCooldown > 9f);
        Assert.True(fugu.Scale > 1.9f * size);
    }

    [Fact]
    public void SquidTentaclesGrabAndHoldThePreyInFront()
    {
        Load("River map");
        var squid = SpawnPlayer<Squid>("Squid", At);
        var prey = Spawn<LivingEntity>("Fish", At + new Vector3(0, 0, 0.3f));
        GameLoop.Step();
        var bite = Key(Controls.Setting.Action1);
        // Action1 is held for 0.5 s, then the grab is given 1.5 s to take hold.
        Input.Hold(bite);
        GameLoop.Run(0.5f);
        Input.Release(bite);
        GameLoop.Run(1.5f);

        Assert.Same(prey, squid.BittenInto);
        Assert.Same(prey.rigidbody, squid._joint.connectedBody);
        Assert.Contains(squid, prey.Bitten);
        Assert.True(prey.Health < prey.MaxHealth);
    }

    [Fact]
    public void CuttlefishInkHidesItForFiveSeconds()
    {
        Load("River map");
        var cuttle = SpawnPlayer<LivingEntity>("CuttleFish", At);
        GameLoop.Step();
        PressAction2();
        GameLoop.Run(0.2f);

        Assert.True(cuttle.Invisible);
        Assert.NotNull(cuttle.transform.Find("Inkoust"));
        // The cooldown outlasts the 5 s hiding by more than 14 s.
        Assert.True(cuttle.ActiveCooldown > 19f);
        GameLoop.Run(5f);
        Assert.False(cuttle.Invisible);
    }

    [Fact]
    public void AnglerfishCharmedBySwimmingFadesIntoCamouflageWhenItRests()
    {
        Load("River map");
        var angler = SpawnPlayer<AnglerFish>("AnglerFish", At);
        var forward = Key(Controls.Setting.Forward);
        Input.Hold(forward);
        // 4 s of swimming keeps it visible; the camouflage builds only once it stops.
        GameLoop.Run(4f);
        Assert.False(angler.Invisible);
        Input.Release(forward);
        GameLoop.Run(3f);

        Assert.True(angler.PassiveValue > 0.3f);
        Assert.True(angler.Fade > 0.5f);
        Assert.True(angler.Invisible);
        Assert.StartsWith("Invisible", angler.GetDetailRenderers[0].Renderer.material.name);
    }

    [Fact]
    public void TrilobiteBuriesItselfInSandButNotOnOtherGround()
    {
        Load("River map");
        var onSand = Spawn<LivingEntity>("Trilobite", new Vector3(50, -39.9f, 50));
        // z 50 and z 150 lie on different kinds of ground; both are 0.1 m above y -40.
        var onMud = Spawn<LivingEntity>("Trilobite", new Vector3(50, -39.9f, 150));
        GameLoop.Run(1f);

        Assert.True(onSand.Invisible);
        Assert.False(onMud.Invisible);
        // The Trilobite on mud still used its ability, so it has a cooldown but stays visible.
        Assert.True(onMud.ActiveCooldown > 0f);
    }

    [Fact]
    public void OctopusRestingAgainstTheMapsRockTurnsInvisible()
    {
        Load("River map");
        var octopus = SpawnPlayer<LivingEntity>("Octopus", new Vector3(54.4f, -39.7f, 110));
        GameLoop.Run(2f);

        Assert.True(octopus.Invisible);
    }

    [Fact]
    public void HammerheadRadarMarksWoundedCreaturesAndSpreads()
    {
        Load("River map");
        var shark = SpawnPlayer<LivingEntity>("HammerheadShark", At);
        var healthy = Spawn<LivingEntity>("Fish", At + new Vector3(4, 0, 0));
        var wounded = Spawn<LivingEntity>("Fish", At + new Vector3(-4, 0, 0));
        GameLoop.Run(0.5f);
        // 40% health counts as wounded; the other fish stays at full health.
        wounded.Health = wounded.MaxHealth * 0.4f;
        PressAction2();
        GameLoop.Step();
        var radar = shark.GetComponentInChildren<Projector>();
        var size = radar.orthographicSize;
        GameLoop.Run(1f);

        Assert.Equal(10, healthy.GetDetailRenderers[0].gameObject.layer);
        Assert.Equal(17, wounded.GetDetailRenderers[0].gameObject.layer);
        // The radar projector widens by 5 within 1 s, checked to 1 decimal place.
        Assert.Equal(size + 5, radar.orthographicSize, 1);
    }

    [Fact]
    public void DolphinSonarStunsSmallFishAheadAfterItsCharge()
    {
        Load("River map");
        var dolphin = SpawnPlayer<LivingEntity>("Dolphin", At);
        dolphin.Scale = 1f;
        GameLoop.Step();
        PressAction2();
        // Action2 charges for about 2.6 s before the sonar goes off; the prey is spawned only
        // then, 2 m ahead.
        GameLoop.Run(2.6f);
        Assert.True(dolphin.ActiveCooldown > 9f);
        var prey = Spawn<LivingEntity>("Fish", dolphin.transform.TransformPoint(new Vector3(0, 0, 2)));
        GameLoop.Run(0.4f);

        Assert.True(prey.Stunned);
        Assert.NotNull(prey.transform.Find("StunGFX"));
    }

    [Fact]
    public void DolphinRaceKeysRecolourEveryDolphin()
    {
        Load("River map");
        var dolphin = SpawnPlayer<Dolphin>("Dolphin", At);
        GameLoop.Step();
        // The Alpha2 key selects the Heaviside race for every dolphin.
        Input.Press(KeyCode.Alpha2);
        GameLoop.Run(1.5f);

        Assert.Equal(Dolphin.Race.Heaviside, Dolphin.WorldwideRace);
        Assert.Equal(Color.green, MaterialManager.Instance.DolphinMaterial.GetColor("_Color"));
        Assert.Equal(100f, dolphin.SkinnedMeshRenderer.GetBlendShapeWeight(1));
    }

    [Fact]
    public void CarpFiltersHiddenFoodOnTheBottom()
    {
        Load("River map");
        // y -39.5 puts the Carp on the bottom, with the hidden food 0.6 m ahead of it.
        var bottom = new Vector3(100, -39.5f, 100);
        var carp = Spawn<Carp>("Carp", bottom);
        var food = (Assets.Code.Things.Food)Object.Instantiate(Resources.Load<Assets.Code.Things.Food>("Food/SwampHiddenFood"), bottom + new Vector3(0, 0, 0.6f), Quaternion.identity);
        var filtered = false;
        for (int i = 0; i < 500 && !filtered; i++)
        {
            GameLoop.Step();
            filtered = carp.IsFiltering;
        }

        Assert.True(filtered);
        // A food that has been eaten up is destroyed, and Unity's == then compares it as null.
        Assert.True(food == null || food.Health < food.MaxHealth);
    }

    [Fact]
    public void TurtleHidesInItsShellOnAction2AndScaresOffItsAttacker()
    {
        Load("River map");
        var turtle = SpawnPlayer<Turtle>("Turtle", At);
        var open = Spawn<Turtle>("Turtle", At + new Vector3(5, 0, 0));
        var biter = Spawn<LivingEntity>("Fish", At + new Vector3(0, 0, 2));
        GameLoop.Step();
        PressAction2();
        GameLoop.Run(0.2f);
        Assert.True(turtle.isHidden);
        // Each turtle takes 0.1 from the same biter: the hidden one loses 0.3 of what the open one
        // loses (say 3 against 10), checked to 5 decimal places.
        float openBefore = open.Health, hiddenBefore = turtle.Health;
        biter.DealDamage(open, 0.1f);
        biter.DealDamage(turtle, 0.1f);

        // A bite on the hidden shell sends the biter fleeing from that turtle.
        Assert.Equal(LivingEntity.State.Escaping, biter.state);
        Assert.Same(turtle, biter.TargetToEscape);
        Assert.Equal(0.3f * (openBefore - open.Health), hiddenBefore - turtle.Health, 5);
    }

    [Fact]
    public void SealOutOfAirLosesHealthUntilItBreathesAtTheSurface()
    {
        Load("River map");
        var seal = SpawnPlayer<LivingEntity>("Seal", At);
        var lungs = seal.GetComponent<AirBreathing>();
        GameLoop.Run(0.5f);
        // Nearly empty lungs; half a second later the seal loses health.
        lungs.Oxygen = 0.001f;
        GameLoop.Run(0.5f);
        Assert.True(seal.Health < seal.MaxHealth);
        for (int i = 0; i < 30; i++)
        {
            // The position is set again at each step, keeping the seal 0.6 m above the surface for
            // all 30 steps.
            seal.transform.position = new Vector3(100, ActiveThing.WaterLevel + 0.6f, 100);
            GameLoop.Step();
        }

        Assert.True(lungs.Oxygen > 0.9f);
    }

    [Fact]
    public void StingrayTailPoisonsTheFishThatTouchesIt()
    {
        Load("River map");
        var ray = Spawn<LivingEntity>("Stingray", At);
        var fish = Spawn<LivingEntity>("Fish", At + new Vector3(3, 0, 0));
        GameLoop.Step();
        // 0.8 m behind the ray, where its tail is.
        fish.transform.position = ray.transform.TransformPoint(new Vector3(0, 0, -0.8f));
        GameLoop.Run(0.1f);

        Assert.True(fish.Health < fish.MaxHealth);
    }

    [Fact]
    public void KillzoneKillsNpcsThatEnterButSparesThePlayer()
    {
        Load("River map");
        var zone = GameObject.Find("Killzone");
        var player = SpawnPlayer<LivingEntity>("Fish", At);
        var npc = Spawn<LivingEntity>("Fish", At + new Vector3(0, 0, 3));
        GameLoop.Step();
        // Both are put into the zone at once; only the NPC dies, and the player keeps full health.
        player.transform.position = npc.transform.position = zone.transform.position;
        GameLoop.Run(0.1f);

        Assert.True(npc.Dead);
        Assert.False(player.Dead);
        Assert.Equal(player.MaxHealth, player.Health);
    }

    [Fact]
    public void KillzoneWithATeleportMovesTheNpcInsteadOfKillingIt()
    {
        Load("River map");
        var exit = GameObject.Find("TeleportExit");
        var zone = GameObject.Find("TeleportZone");
        var npc = Spawn<LivingEntity>("Fish", At);
        GameLoop.Step();
        npc.transform.position = zone.transform.position;
        // One step inside the zone is enough for the teleport.
        GameLoop.Step();

        Assert.False(npc.Dead);
        Assert.True(Vector3.Distance(exit.transform.position, npc.transform.position) < 1f);
    }

    [Fact]
    public void CurrentPushesWhatFloatsInsideAlongItsAxis()
    {
        Load("River map");
        var current = GameObject.Find("Current").transform;
        var food = (ActiveThing)Object.Instantiate(Resources.Load<Assets.Code.Things.Food>("Food/Bumph"), current.position, Quaternion.identity);
        GameLoop.Run(1f);

        // In 1 s the food drifts more than 1 m along the current's forward axis.
        Assert.True(Vector3.Dot(food.transform.position - current.position, current.forward) > 1f);
    }

    [Fact]
    public void TideRaisesTheWaterLevelOverItsPeriod()
    {
        Load("River map");
        var water = Assets.Code.GameLogic.Things.Water.WaterLevel.Instance;
        // The level rises 4 m over a 4 s period; 2 s in, it is about halfway, so up roughly 2 m.
        water.LevelOverTime = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 4));
        water.Period = 4;
        // The fish starts at y 1 and stays under water as the level rises.
        var fish = Spawn<LivingEntity>("Fish", new Vector3(100, 1, 100));
        var start = ActiveThing.WaterLevel;
        GameLoop.Run(2f);

        Assert.InRange(ActiveThing.WaterLevel - start, 1.5f, 2.5f);
        Assert.False(fish.IsAboveWaterLevel);
    }

    [Fact]
    public void SalmonMigrationSteersTheSalmonInReachAndLosesTheOnesTooFar()
    {
        Load("River map");
        var migration = GameObject.Find("Migration").GetComponent<NPCMigration>();
        // Speed × time, wrapped with % 1, gives the route point the migration is at now.
        System.Func<Vector3> point = () => migration.Bezier.GetPoint(Time.time * migration.Speed % 1f);
        var near = Spawn<LivingEntity>("Salmon", point() + new Vector3(-15, 0, 0));
        var far = Spawn<LivingEntity>("Salmon", point() + new Vector3(0, 0, 45));
        // The near salmon is 15 m to the -x side of the route point, so facing left turns it away
        // from the route.
        near.TargetRotation = Quaternion.LookRotation(Vector3.left);
        GameLoop.Run(0.75f);

        // Turned from facing away to under 75 degrees off the route's point (its own roaming pulls it aside).
        Assert.False(near.IsLostFromMigration);
        // The target is recomputed, since the route point has moved in the meantime.
        Assert.True(Vector3.Angle(near.TargetRotation * Vector3.forward, point() - near.Position) < 75f);
        Assert.True(far.IsLostFromMigration);
    }

    [Fact]
    public void TheSalmonDirectionTurnsASalmonInsideItAlongTheZone()
    {
        Load("River map");
        var zone = GameObject.Find("SalmonDirection").transform;
        var salmon = SpawnPlayer<LivingEntity>("Salmon", zone.position);
        salmon.TargetRotation = Quaternion.LookRotation(-zone.forward);
        GameLoop.Run(3f);

        Assert.True(Vector3.Angle(salmon.TargetRotation * Vector3.forward, zone.forward) < 30f);
    }

    [Fact]
    public void TheKelpStiffensWhileTheCameraIsFarAndTheCrawlerWalksTheGroundNearTheCamera()
    {
        Load("River map");
        var kelp = GameObject.Find("Kelp").GetComponent<KelpPhysics>().Rigidbodies;
        var crawler = GameObject.Find("Crawler").transform;
        GameLoop.Run(0.5f);
        Assert.All(kelp, r => Assert.True(r.isKinematic));

        // 5 m above the first segment: that one stays kinematic, the next two turn physical.
        InGameCamera.Instance.transform.position = kelp[0].position + Vector3.up * 5;
        GameLoop.Run(1f);
        Assert.True(kelp[0].isKinematic);
        Assert.False(kelp[1].isKinematic || kelp[2].isKinematic);

        var from = crawler.position;
        GameLoop.Run(1f);
        Assert.NotEqual(from, crawler.position);
        Assert.True(Vector3.Distance(crawler.position, InGameCamera.CameraPosition) < 25f);
        // There is ground (layer 8, mask 256) within 1.5 m below a point 1 m above the crawler.
        Assert.True(Physics.Raycast(crawler.position + Vector3.up, Vector3.down, 1.5f, 256));

        // Between the distance that stiffens it and 50 m, the kelp stays stiff instead of flipping each frame.
        InGameCamera.Instance.transform.position = kelp[0].position + Vector3.left * 45;
        GameLoop.Run(0.5f);
        bool stiff = kelp[1].isKinematic;
        GameLoop.Step();
        // The kelp is read on two consecutive frames; both must be stiff.
        Assert.True(stiff && kelp[1].isKinematic);
    }

    [Fact]
    public void SprintingPlayerFishBurstsBubblesThatDieDown()
    {
        Load("River map");
        var fish = SpawnPlayer<LivingEntity>("Fish", At);
        GameLoop.Run(1.5f);
        Input.Hold(Key(Controls.Setting.Forward));
        GameLoop.Step();
        Input.Press(Key(Controls.Setting.Sprint));
        GameLoop.Run(0.1f);
        var bubbles = fish.SprintRender.PS;

        Assert.True(fish.HighDetail);
        Assert.True(bubbles.emission.enabled);
        Assert.True(bubbles.GetComponent<ParticleSystemRenderer>().enabled);
        // 4 s after the press, both the emission and the renderer are off again.
        GameLoop.Run(4f);
        Assert.False(bubbles.emission.enabled);
        Assert.False(bubbles.GetComponent<ParticleSystemRenderer>().enabled);
    }

    [Fact]
    public void FarCreaturesSwapToTheirLowDetailModel()
    {
        Load("River map");
        var player = SpawnPlayer<LivingEntity>("Fish", At);
        // 40 m from the player is already beyond the distance for high detail.
        var far = Spawn<LivingEntity>("Fish", At + new Vector3(40, 0, 0));
        GameLoop.Run(3f);

        Assert.True(player.HighDetail);
        Assert.False(far.HighDetail);
        Assert.False(far.GetDetailRenderers[0].gameObject.activeSelf);
        Assert.True(far.GetDetailRenderers[1].gameObject.activeSelf);
    }

    [Fact]
    public void CuttlefishWithItsMouthOpenHypnotisesTheFishAhead()
    {
        // Without floating food, spawners or loose food, the prey's turn after 3 s can only point
        // toward the cuttlefish.
        Load("River map", "FloatingFood");
        Object.Destroy(Object.FindObjectsOfType<FoodGenerator>()[0]);
        Object.Destroy(Object.FindObjectsOfType<PassiveSpawn>()[0]);
        foreach (var food in Object.FindObjectsOfType<Assets.Code.Things.Food>())
        {
            Object.Destroy(food.gameObject);
        }
        var at = new Vector3(150, -20, 150);
        var cuttle = SpawnPlayer<LivingEntity>("CuttleFish", at);
        var prey = Spawn<LivingEntity>("Fish", at + new Vector3(0, 0, 3.5f));
        GameLoop.Step();
        var bite = Key(Controls.Setting.Action1);
        Input.Hold(bite);
        GameLoop.Run(3f);

        Assert.True(cuttle.PassiveValue > 0.9f);
        // The prey now faces within 45° of the cuttlefish.
        Assert.True(Vector3.Angle(prey.TargetRotation * Vector3.forward, cuttle.Position - prey.Position) < 45f);
    }

    [Fact]
    public void MegalograptusStingsWhatItHoldsInItsJawsStunningAndPoisoningIt()
    {
        Load("River map");
        Ground();
        var scorpion = SpawnPlayer<Megalograptus>("Megalograptus", At);
        scorpion.Scale = 1f;
        var prey = Spawn<LivingEntity>("Fish", At + new Vector3(0, 0, 0.6f));
        var bite = Key(Controls.Setting.Action1);
        Input.Hold(bite);
        // Action1 is held for 0.5 s, so the jaws close on the prey 0.6 m ahead.
        GameLoop.Run(0.5f);
        Input.Release(bite);
        GameLoop.Run(0.1f);
        Assert.Same(prey, scorpion.BittenInto);
        PressAction2();
        GameLoop.Run(4.5f);
        // The sting lands only later: at 4.5 s the prey is not yet stunned, but by 6 s it is
        // stunned and losing health.
        Assert.False(prey.Stunned);
        var health = prey.Health;
        GameLoop.Run(1.5f);

        Assert.True(scorpion.ActiveCooldown > 3f);
        Assert.True(prey.Stunned);
        Assert.True(prey.Health < health);
    }

    [Fact]
    public void JellyfishDriftsAlongItsWanderingHeading()
    {
        Load("River map");
        var jelly = Spawn<LivingEntity>("Jellyfish", At);
        GameLoop.Step();
        // Pushed sideways at 2 m/s; within 3 s the drift lines up with the heading again.
        jelly.rigidbody.velocity = jelly.transform.right * 2;
        var heading = jelly.TargetRotation;
        GameLoop.Run(3f);

        Assert.True(Vector3.Angle(jelly.rigidbody.velocity, jelly.transform.forward) < 30f);
        Assert.True(Quaternion.Angle(heading, jelly.TargetRotation) > 5f);
    }

    [Fact]
    public void InsectAboveTheWaterDropsOntoTheSurface()
    {
        Load("River map");
        var bug = (Assets.Code.GameLogic.Things.Insects.Insect)Object.Instantiate(Resources.Load<Assets.Code.GameLogic.Things.Insects.Insect>("Food/Insect"), new Vector3(100, ActiveThing.WaterLevel + 2, 100), Quaternion.identity);
        bug.act = Assets.Code.GameLogic.Things.Insects.Insect.Act.Idle;
        // Up to 1000 steps for the insect to come within 0.1 m of the surface.
        for (int i = 0; i < 1000 && bug.Position.y > ActiveThing.WaterLevel + 0.1f; i++)
        {
            GameLoop.Step();
        }

        // It settles between 0.2 m below and 0.1 m above the water level.
        Assert.InRange(bug.Position.y - ActiveThing.WaterLevel, -0.2f, 0.1f);
    }

    [Fact]
    public void LobsterPunchesTheFishItHunts()
    {
        Load("River map");
        Ground();
        var lobster = Spawn<LivingEntity>("Lobster", At);
        var prey = Spawn<LivingEntity>("Fish", At + new Vector3(0, -0.3f, 0.4f));
        GameLoop.Step();
        // The 10 s stun keeps the prey in place while the lobster reaches it.
        prey.Stun(10);
        var start = prey.Position;
        for (int i = 0; i < 300 && prey.Health == prey.MaxHealth; i++)
        {
            GameLoop.Step();
        }
        Assert.True(prey.Health < prey.MaxHealth);
        GameLoop.Run(0.5f);

        // The punch knocks the prey more than 0.4 m from where it lay.
        Assert.True(Vector3.Distance(start, prey.Position) > 0.4f);
    }

    [Fact]
    public void APlayerFishsEyesNarrowAndTiltWhenItIsHurt()
    {
        Load("River map");
        var fish = SpawnPlayer<LivingEntity>("Fish", At);
        var biter = Spawn<LivingEntity>("Fish", At + new Vector3(0, 0, 3));
        GameLoop.Run(0.5f);
        var eye = fish.GetComponentInChildren<Assets.Code.Things.Extensions.Eye>();
        var slide = eye._currentBlock.GetFloat("_vieckoSlide");
        var tilt = eye.transform.localEulerAngles.z;
        biter.DealDamage(fish, 0.01f);
        GameLoop.Run(0.2f);

        // Within 0.2 s of the hit, the slide value drops by more than 0.1 and the eye tilts
        // between 5° and 45° the negative way.
        Assert.True(eye._currentBlock.GetFloat("_vieckoSlide") < slide - 0.1f);
        Assert.InRange(Mathf.DeltaAngle(tilt, eye.transform.localEulerAngles.z), -45f, -5f);
    }

    [Fact]
    public void LeechCrawlsToAFishOnTheGroundAndHoldsOnWhileItFeeds()
    {
        Load("River map");
        Ground();
        var leech = Spawn<Leech>("Leech", At);
        leech.Scale = 1f;
        var prey = Spawn<LivingEntity>("Fish", At + new Vector3(0, -0.3f, 1f));
        GameLoop.Step();
        // The 20 s stun keeps the prey still while the leech crawls the 1 m to it.
        prey.Stun(20);
        for (int i = 0; i < 200 && leech.BittenInto == null; i++)
        {
            GameLoop.Step();
        }
        Assert.Same(prey, leech.BittenInto);
        var start = leech.Position;
        GameLoop.Run(1f);

        Assert.Same(prey, leech.BittenInto);
        Assert.True(prey.Health < prey.MaxHealth);
        // The leech moves more than 1 m yet stays within 1.5 m of the prey, so it keeps its hold.
        Assert.True(Vector3.Distance(start, leech.Position) > 1f);
        Assert.True(Vector3.Distance(prey.Position, leech.Position) < 1.5f);
    }

    [Fact]
    public void ATailLagsBehindATurnAndStraightensOnceTheBodyHolds()
    {
        Load("River map");
        var leech = Spawn<Leech>("Leech", At);
        var tail = leech.GetComponentInChildren<Tail>().transform;
        GameLoop.Run(0.5f);
        for (int i = 0; i < 90; i++)
        {
            // The body turns 3° a step until i = 60 (180°), then holds for the last 30 steps.
            leech.TargetRotation = leech.transform.rotation = Quaternion.Euler(0, Mathf.Min(i, 60) * 3, 0);
            GameLoop.Step();
            if (i == 59)
            {
                // At i = 59 the body is at 177°, and the tail lags 10° to 45° behind it.
                Assert.InRange(Mathf.DeltaAngle(tail.eulerAngles.y, leech.transform.eulerAngles.y), 10f, 45f);
            }
        }

        // After the 30 steps held, the tail is within 5° of the body.
        Assert.True(Quaternion.Angle(tail.rotation, leech.transform.rotation) < 5f);
    }
}
