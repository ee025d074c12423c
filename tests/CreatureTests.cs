using System.Linq;
using Assets.Code;
using Assets.Code.GameLogic.Things.Abilities;
using Assets.Code.GameLogic.Things.Abilities.Extensions.Passives;
using Assets.Code.GameLogic.Things.Abilities.Extensions.Actives;
using Assets.Code.GameLogic.Things.Actions;
using Assets.Code.GameLogic.Things.Buffs;
using Assets.Code.GameLogic.Things.Foods;
using Assets.Code.GameLogic.UI.Settings;
using Assets.Code.Maps;
using Assets.Code.Things;
using Assets.Code.Things.Foods;
using Assets.Code.UI;
using UnityEngine;
using Xunit;

public class CreatureTests : GameTest
{
    /// <summary>
    /// Most tests spawn here, (20, -20, 20). The crash test starts lower, at y -39.
    /// </summary>
    static readonly Vector3 Here = new Vector3(20, -20, 20);

    /// <summary>
    /// Random is seeded with 7 so spawns and AI choices repeat from run to run. Mode and difficulty
    /// are set before the map loads, and one step then runs its Starts.
    /// </summary>
    static void River(Gameplay.Mode mode = Gameplay.Mode.Deathmatch, Gameplay.Difficult difficulty = Gameplay.Difficult.Easy)
    {
        Random.InitState(7);
        Gameplay.Instance.GameMode = mode;
        Gameplay.Instance.Difficulty = difficulty;
        Load("River map");
        GameLoop.Step();
    }

    /// <summary>
    /// The identity rotation makes the creature face world +z, so tests can place things ahead of
    /// it with Vector3.forward. The level is set only after the step that runs its Start.
    /// </summary>
    static LivingEntity Spawn(string prefab, Vector3 pos, int level = 1)
    {
        var e = (LivingEntity)NpcGenerator.Instance.Spawn(Resources.Load<LivingEntity>("NPCS/" + prefab), pos);
        e.transform.rotation = Quaternion.identity;
        GameLoop.Step();
        e.Level = level;
        return e;
    }

    // The in-game menu is closed with Escape; then the player's fish is steered by the keys.
    static void CloseMenu()
    {
        Input.Press(KeyCode.Escape);
        GameLoop.Step();
        GameLoop.Step();
    }

    static LivingEntity SpawnPlayer(string prefab)
    {
        CloseMenu();
        var me = Spawn(prefab, Here);
        me.gameObject.AddComponent<PlayerController>();
        GameLoop.Step();
        return me;
    }

    [Fact]
    public void PlayerEatingMeatGainsXpLevelsUpGrowsAndEarnsCoins()
    {
        River();
        var me = SpawnPlayer("Fish");
        float scale = me.Scale, maxHealth = me.MaxHealth;
        // The meat is put 0.2 ahead of the mouth so that holding Mouse1 eats it without any
        // swimming.
        var meat = Object.Instantiate(Resources.Load<Meat>("Food/Meat/Meat1"), me._eater.transform.position + Vector3.forward * 0.2f, Quaternion.identity);

        Input.Hold(KeyCode.Mouse1);
        GameLoop.Run(1f);

        Assert.False(meat.canBeEaten);
        Assert.Equal(3, me.Level);
        Assert.True(me.Scale > scale && me.MaxHealth > maxHealth);
        // The expected amount is 25 * 0.005 * 70 + 0.1 = 8.85 coins, checked to three places.
        Assert.Equal(25 * 0.005f * 70 + 0.1f, PlayerCurrency.Amount, 3);
    }

    /// <summary>
    /// With a max level of 3 the fish stops at 3. With a max of 100 it goes from 1 to 6, five
    /// levels up.
    /// </summary>
    [Theory]
    [InlineData(3, 3)]
    [InlineData(100, 6)]
    public void AMealRaisesAtMostFiveLevelsAndNeverPastTheMaxLevel(int maxLevel, int level)
    {
        River();
        Gameplay.Instance[Gameplay.I.MaxLevel] = maxLevel;
        var fish = Spawn("Fish", Here);
        var meat = Object.Instantiate(Resources.Load<Meat>("Food/Meat/BigMeat"), Here, Quaternion.identity);
        GameLoop.Step();

        fish.AttemptToEat(meat);

        Assert.Equal(level, fish.Level);
    }

    [Fact]
    public void AKilledCreatureBreaksIntoMeatWorthItsXp()
    {
        River();
        var pike = Spawn("Pike", Here, 10);
        var prey = Spawn("Fish", Here + Vector3.right * 5);
        float value = prey.GetExpValue();
        System.Collections.Generic.List<Food> meat = null;
        prey.onDestroyToFood += pieces => meat = pieces;

        pike.DealDamage(prey, 100);
        GameLoop.Run(0.2f);

        // The destroyed prey compares equal to null through Unity's Object equality, not because
        // the reference was cleared.
        Assert.True(prey == null);
        Assert.Equal(2, meat.Count);
        Assert.All(meat, m => Assert.StartsWith("Meat4", m.name));
        // The pieces together must be worth at least the xp the prey carried before it died.
        Assert.True(meat.Sum(m => m.BonusValue) >= value);
    }

    [Fact]
    public void ABiteDealsDamageByScaleAndHoldsThePrey()
    {
        River();
        var pike = Spawn("Pike", Here, 10);
        pike.IsContolledExternaly = true;
        // The prey is set half the pike's scale plus 0.35 ahead, along +z because the pike has the
        // identity rotation.
        var prey = Spawn("Fish", Here + Vector3.forward * (0.5f * pike.Scale + 0.35f));

        pike.Cast(ThingAction.Type.Bite, true);
        GameLoop.Run(0.3f);
        pike.Cast(ThingAction.Type.Bite, false);
        GameLoop.Run(0.4f);

        // One bite costs CalculateDamage(scale) times the pike's DamageStat, to four places.
        Assert.Equal(prey.MaxHealth - LivingEntity.CalculateDamage(pike.Scale) * pike.DamageStat, prey.Health, 4);
        Assert.Same(prey, pike.BittenInto);
        Assert.Contains(prey, pike.Bitten);
        Assert.Equal(LivingEntity.State.Escaping, prey.state);
    }

    /// <summary>
    /// Leather is hurt 1.4 times by teeth and 0.7 by a beak. Plate is the reverse. Scale takes
    /// plain damage.
    /// </summary>
    [Theory]
    [InlineData(ActiveThing.SkinType.Leather, ActiveThing.MouthType.Teeth, 1.4f)]
    [InlineData(ActiveThing.SkinType.Leather, ActiveThing.MouthType.Beak, 0.7f)]
    [InlineData(ActiveThing.SkinType.Plate, ActiveThing.MouthType.Beak, 1.4f)]
    [InlineData(ActiveThing.SkinType.Plate, ActiveThing.MouthType.Teeth, 0.7f)]
    [InlineData(ActiveThing.SkinType.Scale, ActiveThing.MouthType.Teeth, 1f)]
    public void DamageDependsOnTheSkinAgainstTheMouth(ActiveThing.SkinType skin, ActiveThing.MouthType mouth, float factor)
    {
        River();
        var pike = Spawn("Pike", Here, 10);
        var prey = Spawn("Fish", Here + Vector3.forward);
        pike.Mouth = mouth;
        prey.Skin = skin;

        pike.AttemptToBite(prey, Vector3.zero);

        Assert.Equal(prey.MaxHealth - LivingEntity.CalculateDamage(pike.Scale) * factor * pike.DamageStat, prey.Health, 4);
    }

    [Fact]
    public void APunchKnocksTheTargetAway()
    {
        River();
        var pike = Spawn("Pike", Here, 10);
        pike.IsContolledExternaly = true;
        pike.DamageAction = ThingAction.Type.Punch;
        var prey = Spawn("Fish", Here + Vector3.forward * (0.5f * pike.Scale + 0.35f));

        pike.Cast(ThingAction.Type.Punch, true);
        GameLoop.Run(0.3f);
        pike.Cast(ThingAction.Type.Punch, false);
        GameLoop.Run(0.3f);

        Assert.True(prey.Health < prey.MaxHealth);
        // The prey started 0.5 * scale + 0.35 ahead, so it must have been pushed at least 0.65
        // further.
        Assert.True(prey.transform.position.z > Here.z + 0.5f * pike.Scale + 1f);
        Assert.Null(pike.BittenInto);
    }

    [Fact]
    public void AHeavyHitWoundsTheVictimSlowingItUntilTheBuffEnds()
    {
        River();
        var pike = Spawn("Pike", Here, 10);
        var prey = Spawn("Fish", Here + Vector3.right * 5);

        // Dividing by DamageStat makes the hit land as exactly 40% of the prey's max health.
        pike.DealDamage(prey, prey.MaxHealth * 0.4f / pike.DamageStat);
        GameLoop.Step();

        Assert.True(prey.BuffStack.Contains(typeof(Wounded)));
        Assert.True(prey.IsWounded);
        // While wounded the prey moves at a quarter of its speed. The buff is gone within 10.5 s.
        Assert.Equal(prey.MovemSpeed * 0.25f, prey.CurrentSpeed, 4);
        GameLoop.Run(10.5f);
        Assert.False(prey.BuffStack.Contains(typeof(Wounded)));
        Assert.False(prey.IsWounded);
    }

    [Fact]
    public void BleedingStacksAndDrainsWhileAStunDoesNotStack()
    {
        River();
        var fish = Spawn("Fish", Here);
        var bleeding = new GameObject("Bleeding").AddComponent<Bleeding>();
        fish.BuffStack.Add(bleeding, 5);
        fish.BuffStack.Add(bleeding, 5);
        fish.Stun(1);
        fish.Stun(1);
        float health = fish.Health;
        GameLoop.Run(0.5f);

        var buffs = fish.BuffStack.GetBuffs();
        // Adding the same bleeding twice gives a stack of 2. A second Stun(1) does not add to the
        // first.
        Assert.Equal(2, buffs[typeof(Bleeding)].Stack);
        Assert.Equal(1, buffs[typeof(CollisionStun)].Stack);
        Assert.True(fish.Stunned);
        // Each stack drains 10% of max health a second, so 0.1 * 2 * 0.5 s takes 10% of max
        // health.
        Assert.Equal(health - fish.MaxHealth * 0.1f * 2 * 0.5f, fish.Health, 2);
        GameLoop.Run(0.6f);
        // After 1.1 s in total the one-second stun has run out.
        Assert.False(fish.Stunned);
    }

    [Fact]
    public void APredatorChasesAndBitesPreyItCanEat()
    {
        River(Gameplay.Mode.Deathmatch, Gameplay.Difficult.Normal);
        var pike = Spawn("Payara", Here, 10);
        var prey = Spawn("Fish", Here + Vector3.forward * 2);
        Assert.True(pike.CanEatThisTing(prey));

        // This runs for at most 20 seconds and stops at the first loss of health.
        for (int s = 0; s < 20 && prey.Health == prey.MaxHealth; s++) GameLoop.Run(1f);

        Assert.Same(prey, pike.TargetToEat);
        Assert.True(prey.Health < prey.MaxHealth);
        Assert.Same(pike, prey.TargetToEscape);
    }

    /// <summary>
    /// Only a bigger living creature of another kind scares the fish. A smaller one, a bigger Fish
    /// or a dead one does not.
    /// </summary>
    [Theory]
    [InlineData("Payara", 10, 1, false, true)]
    [InlineData("Payara", 1, 10, false, false)]
    [InlineData("Fish", 10, 1, false, false)]
    [InlineData("Payara", 10, 1, true, false)]
    public void AFishFearsABiggerLivingStranger(string other, int otherLevel, int level, bool otherDead, bool scared)
    {
        River();
        var fish = Spawn("Fish", Here, level);
        var stranger = Spawn(other, Here + Vector3.right * 4, otherLevel);
        stranger.Dead = otherDead;

        Assert.Equal(scared, fish.ShouldGetScared(stranger));
    }

    [Theory]
    [InlineData("Swordfish", 1, "Food/Sardine", true)]
    [InlineData("Swordfish", 1, "NPCS/Fish", false)]
    [InlineData("Swordfish", 15, "NPCS/Fish", true)]
    [InlineData("Pike", 10, "NPCS/Pike", true)]
    [InlineData("Payara", 10, "NPCS/Payara", false)]
    [InlineData("Payara", 10, "Food/SeaUrchin", false)]
    public void EachSpeciesHasItsOwnDiet(string hunter, int level, string prey, bool eats)
    {
        River();
        var e = Spawn(hunter, Here, level);
        var at = Here + Vector3.right * 3;
        // The Substring(5) strips "NPCS/" because Spawn adds that prefix again.
        var thing = prey.StartsWith("NPCS/") ? Spawn(prey.Substring(5), at) : Object.Instantiate(Resources.Load<ActiveThing>(prey), at, Quaternion.identity);
        GameLoop.Step();

        Assert.Equal(eats, e.CanEatThisTing(thing));
    }

    [Fact]
    public void Action2ActivatesTheActiveOnlyOnceItsCooldownIsOver()
    {
        River();
        var me = SpawnPlayer("ElectricEel");
        Assert.Equal(1f, me.PassiveValue);

        Input.Press(KeyCode.Mouse2);
        GameLoop.Step();
        // The first press starts a two-second cooldown. The press one second later comes too
        // early, so the cooldown still shows 1.
        Assert.Equal(2f, me.ActiveCooldown, 1);
        GameLoop.Run(1f);
        float charge = me.PassiveValue;
        Input.Press(KeyCode.Mouse2);
        GameLoop.Step();

        Assert.Equal(1f, me.ActiveCooldown, 1);
        Assert.True(me.PassiveValue >= charge);
    }

    [Fact]
    public void AnUltimateShowsOnTheHudForThePlayersFishOnly()
    {
        River();
        Spawn("Dolphin", Here + Vector3.right * 5);
        GameLoop.Step();
        // An NPC dolphin alone leaves the ultimate hidden on the HUD.
        Assert.False(MyUltimate.Instance.gameObject.activeSelf);

        // As MyFishState spawns the chosen fish: the controller is added before the fish's Start.
        CloseMenu();
        var me = NpcGenerator.Instance.Spawn(Resources.Load<LivingEntity>("NPCS/Dolphin"), Here);
        me.gameObject.AddComponent<PlayerController>();
        GameLoop.Step();
        Assert.True(MyUltimate.Instance.gameObject.activeSelf);
    }

    // A creature of the prefab with the given passive in place, applied by its Start.
    static LivingEntity SpawnWith(System.Type passive, string prefab, Vector3 pos, int level = 1)
    {
        var e = (LivingEntity)NpcGenerator.Instance.Spawn(Resources.Load<LivingEntity>("NPCS/" + prefab), pos);
        e.transform.rotation = Quaternion.identity;
        e.Passive = (Passive)e.gameObject.AddComponent(passive);
        GameLoop.Step();
        e.Level = level;
        return e;
    }

    [Theory]
    [InlineData(typeof(Snap), 0.2f)]
    [InlineData(typeof(Bleed), 0.4f)]
    [InlineData(typeof(Hold), 1f)]
    [InlineData(typeof(Assets.Code.GameLogic.Things.Abilities.Extensions.Passives.Devour), 0.2f)]
    [InlineData(typeof(Accumulator), 1f)]
    [InlineData(typeof(Rage), 0f)]
    [InlineData(typeof(Panic), 0f)]
    public void EachPassiveChargesAtItsOwnRate(System.Type passive, float after2s)
    {
        // Expected values after two seconds, to one decimal: Snap and Devour gain 0.1 a second and
        // Bleed 0.2. Hold and Accumulator stand at 1, and Rage and Panic stay at 0.
        River();
        var e = SpawnWith(passive, "Fish", Here);

        GameLoop.Run(2f);

        Assert.Equal(after2s, e.PassiveValue, 1);
    }

    [Fact]
    public void ASardineSchoolKeepsTogetherAndFleesTogether()
    {
        River();
        var school = new GameObject("School").AddComponent<Assets.Code.GameLogic.Things.SchoolEffect>();
        school.transform.position = Here;
        school.ToSpawn = Resources.Load<Food>("Food/Sardine");
        school.MaxCount = 6;
        school.Delay = 0.1f;
        school.radius = 1;
        GameLoop.Run(5f);
        var fish = Object.FindObjectsOfType<Sardine>().Where(x => Vector3.Distance(x.transform.position, Here) < 10).ToList();
        Assert.Equal(6, fish.Count);
        AssertTogether(fish);

        var shark = Spawn("Payara", Here + Vector3.right * 2, 10);
        // External control keeps the shark still, so the sardines must flee on their own to widen
        // the average distance by more than 0.15.
        shark.IsContolledExternaly = true;
        float distance = fish.Average(f => Vector3.Distance(f.transform.position, shark.transform.position));
        GameLoop.Run(2f);

        Assert.True(fish.Average(f => Vector3.Distance(f.transform.position, shark.transform.position)) > distance + 0.15f);
        AssertTogether(fish);
    }

    static void AssertTogether(System.Collections.Generic.List<Sardine> fish)
    {
        var center = fish.Aggregate(Vector3.zero, (c, f) => c + f.transform.position) / fish.Count;
        // Every sardine must stay within 3.5 of the school's centre.
        Assert.All(fish, f => Assert.True(Vector3.Distance(f.transform.position, center) < 3.5f));
    }

    // The player's fish of the prefab, with the active given in place before its Start applies it.
    static LivingEntity SpawnPlayerWith<T>(string prefab, int level, System.Action<T> setup = null) where T : Active
    {
        CloseMenu();
        var me = (LivingEntity)NpcGenerator.Instance.Spawn(Resources.Load<LivingEntity>("NPCS/" + prefab), Here);
        me.transform.rotation = Quaternion.identity;
        // The active and the PlayerController are both in place before the step that runs the
        // fish's Start.
        var active = me.gameObject.AddComponent<T>();
        setup?.Invoke(active);
        me.Active = active;
        me.gameObject.AddComponent<PlayerController>();
        GameLoop.Step();
        me.Level = level;
        return me;
    }

    [Fact]
    public void FishOfAKindGangUpAndTheCallOfBrotherhoodTogglesTheGang()
    {
        River();
        var me = SpawnPlayerWith<CallOfBrotherhood>("Diava", 5);
        var mate = Spawn("Diava", Here + Vector3.right * 2);
        GameLoop.Run(1f);
        Assert.NotNull(me.Group);
        Assert.Same(me.Group, mate.Group);
        Assert.Same(me, me.Group.Leader);

        // The press hands the lead to the mate. After 1.1 s a second press takes it back for good.
        Input.Press(KeyCode.Mouse2);
        GameLoop.Step();
        Assert.Same(mate, me.Group.Leader);

        GameLoop.Run(1.1f);
        Input.Press(KeyCode.Mouse2);
        GameLoop.Step();
        Assert.Same(me, me.Group.Leader);
        Assert.True(me.Group.PermanentLeader);
    }

    [Fact]
    public void PopSpendsALevelToHatchAMinionIntoTheGroup()
    {
        River();
        var me = SpawnPlayer("Jellyfish");
        me.Level = 3;

        Input.Press(KeyCode.Mouse2);
        GameLoop.Step();

        Assert.Equal(2, me.Level);
        // Hatching costs one level: the fish drops from 3 to 2, with Experience left at the
        // level's requirement minus Pop.exp(25).
        Assert.Equal(me.GetRequiredExp() - Pop.exp(25), me.Experience, 4);
        Assert.Equal(2, me.Group.LivingEntityes.Count);
        Assert.Same(me, me.Group.Leader);
        Assert.True(me.Group.PermanentLeader);
        var minion = me.Group.LivingEntityes[1];
        Assert.Same(minion, Object.FindObjectsOfType<EggSphere>().Single().ToHatch);
        Assert.Null(minion.GetComponent<PlayerController>());
    }

    // A level 25 Payara right behind the player's fish bites it once.
    static LivingEntity BittenByAPayara()
    {
        River();
        var me = SpawnPlayer("Fish");
        var shark = Spawn("Payara", Here, 25);
        shark.IsContolledExternaly = true;
        // The shark is placed just behind the fish and faces +z, so its bite lands on the fish's
        // tail side.
        shark.transform.position = me.transform.position - Vector3.forward * (0.5f * shark.Scale + 0.35f);

        shark.Cast(ThingAction.Type.Bite, true);
        GameLoop.Run(0.3f);
        shark.Cast(ThingAction.Type.Bite, false);
        GameLoop.Run(0.4f);
        return me;
    }

    [Fact]
    public void AHardBiteWoundsThePlayerAndTheHudShowsTheBuff()
    {
        var me = BittenByAPayara();

        Assert.True(me.BuffStack.Contains(typeof(Wounded)));
        Assert.True(me.IsWounded);
        var shown = Object.FindObjectsOfType<Assets.Code.GameLogic.UI.UIBuff>().Single(b => !b.IsFadingOut);
        Assert.Equal(Resources.Load<Wounded>("Buffs/Wounded").Color, shown.Color);
        Assert.Equal(1, shown.Stack);
    }

    [Fact]
    public void ABiteLeavesWoundDecalsOnTheVictimUpToTheirLimit()
    {
        var me = BittenByAPayara();
        // The private projector list is read by reflection, since the test checks its count
        // directly.
        var wounds = (System.Collections.IList)typeof(Assets.Code.GameLogic.Things.Extensions.DecalRenderer)
            .GetField("m_DecalProjectors", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
            .GetValue(me.WoundDecals);
        Assert.Single(wounds);
        for (int i = 0; i < 12; i++)
        {
            me.WoundDecals.AddProjector(Vector3.forward, me.Position, Vector3.one, Vector3.up);
        }

        // One wound comes from the bite, and twelve more are added, yet at most 10 are kept.
        Assert.Equal(10, wounds.Count);
    }

    [Fact]
    public void PlanctonFeedsTheFishSwimmingThroughItAndThins()
    {
        River();
        var fish = Spawn("Fish", Here);
        // The plancton is placed 20 away and given a step so its Start runs before it is moved
        // onto the fish. Xp is counted only from that point.
        var plancton = Object.Instantiate(Resources.Load<Plancton>("Food/Plancton"), Here + Vector3.right * 20, Quaternion.identity);
        GameLoop.Step();
        float gained = 0;
        fish.OnExperience += xp => gained += xp;
        plancton.transform.position = Here;
        GameLoop.Run(0.2f);

        Assert.True(gained > 0);
        // The plancton's scale drops by three times the xp it gave: 0.1 xp leaves a scale of 0.7.
        Assert.Equal(1 - plancton.Scale, 3 * gained, 4);
    }

    [Theory]
    [InlineData(ActiveThing.MouthType.Teeth, 0.925f)]
    [InlineData(ActiveThing.MouthType.Beak, 1f)]
    public void ASeaUrchinPoisonsThePlayerBitingItWithTeeth(ActiveThing.MouthType mouth, float health)
    {
        River();
        // One of the sea urchins that the map lays on its floor among the bumphs.
        GameLoop.Run(1f);
        var me = SpawnPlayer("Fish");
        me.Mouth = mouth;
        Object.FindObjectsOfType<SeaUrchin>().First().transform.position = me._eater.transform.position + Vector3.forward * 0.2f;
        GameLoop.Step();

        Input.Hold(KeyCode.Mouse0);
        GameLoop.Run(0.3f);
        Input.Release(KeyCode.Mouse0);
        GameLoop.Run(0.3f);

        // Biting the urchin with teeth costs 7.5% of max health. A beak takes nothing.
        Assert.Equal(health * me.MaxHealth, me.Health, 3);
    }

    [Fact]
    public void AKilledSeaUrchinBurstsIntoMorsels()
    {
        River();
        var pike = Spawn("Payara", Here, 10);
        var urchin = Object.Instantiate(Resources.Load<SeaUrchin>("Food/SeaUrchin"), Here + Vector3.right * 3, Quaternion.identity);
        GameLoop.Step();

        pike.DealDamage(urchin, 100);
        GameLoop.Step();

        Assert.True(urchin.Dead);
        Assert.True(Object.FindObjectsOfType<SimpleFood>().Count(f => Vector3.Distance(f.transform.position, urchin.transform.position) < 1) >= 2);
    }

    [Fact]
    public void OpeningTheMouthSucksNearbyFoodIn()
    {
        River();
        var me = SpawnPlayer("Fish");
        // The meat is 1.2 ahead, beyond the 0.2 of the eating test, so only suction can bring it
        // to the mouth.
        var meat = Object.Instantiate(Resources.Load<Meat>("Food/Meat/Meat4"), me._eater.transform.position + Vector3.forward * 1.2f, Quaternion.identity);
        GameLoop.Step();

        Input.Hold(KeyCode.Mouse1);
        GameLoop.Run(3f);

        Assert.False(meat.canBeEaten);
        Assert.True(me.Experience > 0);
    }

    [Theory]
    [InlineData("Payara", true)]
    [InlineData("Fish", false)]
    public void AnAnemoneStingsPredatorsOnly(string prefab, bool stung)
    {
        River();
        var anemone = new GameObject("Anemone");
        anemone.transform.position = Here;
        anemone.AddComponent<SphereCollider>().isTrigger = true;
        var sting = anemone.AddComponent<OnCollideDealDamage>();
        sting.OnTrigger = true;
        sting.DamageMultiplier = 0.2f;
        sting.ForceMultiplier = 2;
        // The creature spawns 12 away and is then moved onto the anemone, so the trigger is
        // entered during the run.
        var e = Spawn(prefab, Here + Vector3.forward * 12, 5);
        e.IsContolledExternaly = true;

        e.transform.position = Here;
        GameLoop.Run(0.1f);

        // A sting takes a fifth of the predator's health for each of its colliders that enters.
        Assert.Equal(stung, e.Health < e.MaxHealth * 0.81f);
    }

    /// <summary>
    /// Snap makes the bite 1.5 times as strong and Bloodthirst 3 times against prey at 40% health.
    /// Rage leaves it unchanged, and Bleed's extra tenth is measured after 3.2 s.
    /// </summary>
    [Theory]
    [InlineData(typeof(Snap), 1f, 0.1f, 1.5f)]
    [InlineData(typeof(Bleed), 1f, 3.2f, 1.1f)]
    [InlineData(typeof(Bloodthirst), 0.4f, 0.1f, 3f)]
    [InlineData(typeof(Rage), 1f, 0.1f, 1f)]
    public void AChargedPassiveChangesTheDamageOfABite(System.Type passive, float preyHealth, float after, float factor)
    {
        River();
        var e = SpawnWith(passive, "Payara", Here, 10);
        e.IsContolledExternaly = true;
        float baseDamage = LivingEntity.CalculateDamage(e.Scale) * 0.1f;
        var prey = Spawn("Fish", Here + Vector3.right * 3);
        // Five seconds let the passive charge before the bite.
        GameLoop.Run(5f);
        prey.Health = prey.MaxHealth * preyHealth;
        float health = prey.Health;

        e.AttemptToBite(prey, Vector3.zero);
        GameLoop.Run(after);

        Assert.Equal(baseDamage * factor, health - prey.Health, 3);
    }

    [Theory]
    [InlineData(20f, true)]
    [InlineData(5f, false)]
    public void AHardCrashStunsAFishForAWhile(float speed, bool stunned)
    {
        River();
        var fish = Spawn("Fish", new Vector3(20, -39, 20));
        fish.IsContolledExternaly = true;

        // A fall at 20 a second stuns the fish and one at 5 does not. Either way no stun is left
        // 2.2 s later.
        fish.rigidbody.velocity = Vector3.down * speed;
        GameLoop.Run(0.2f);
        Assert.Equal(stunned, fish.Stunned);
        Assert.Equal(stunned, fish.BuffStack.Contains(typeof(CollisionStun)));
        GameLoop.Run(2f);
        Assert.False(fish.Stunned);
    }

    [Fact]
    public void InSurvivalAFullStomachIsDigested()
    {
        River(Gameplay.Mode.Survival);
        var fish = Spawn("Fish", Here);
        var meat = Object.Instantiate(Resources.Load<Meat>("Food/Meat/Meat4"), Here + Vector3.right * 3, Quaternion.identity);
        GameLoop.Step();

        fish.AttemptToEat(meat);
        // The meat fills the stomach past 0.751. Digest starts within 1.2 s and by 3.2 s has
        // brought the stomach back to 0.5.
        Assert.True(fish.Stomach > 0.751f);
        GameLoop.Run(1.2f);
        Assert.True(fish.BuffStack.Contains(typeof(Digest)));
        GameLoop.Run(2f);

        Assert.False(fish.BuffStack.Contains(typeof(Digest)));
        Assert.Equal(0.5f, fish.Stomach, 2);
    }

    [Fact]
    public void ABittenSardineIsMarkedForThePlayerAndStopsSchooling()
    {
        River();
        var me = SpawnPlayer("Fish");
        // Mouse0 is held before the sardine appears, so the bite lands when the key is released.
        Input.Hold(KeyCode.Mouse0);
        GameLoop.Run(0.4f);
        var sardine = Object.Instantiate(Resources.Load<Sardine>("Food/Sardine"), me._eater.transform.position + Vector3.forward * 0.2f, Quaternion.identity);
        GameLoop.Step();

        Input.Release(KeyCode.Mouse0);
        GameLoop.Run(0.1f);

        Assert.True(sardine.IsDead);
        Assert.False(sardine.GetComponent<Boid>().enabled);
        // The bitten sardine gets a yellow "*" label and stops schooling.
        Assert.Contains(Object.FindObjectsOfType<BonusLabel>(), l => l.Text == "*" && l.Color == Color.yellow);
    }

    [Fact]
    public void AKilledChunkOfMeatSplitsIntoPiecesOfTheSameFish()
    {
        River();
        var pike = Spawn("Payara", Here, 10);
        var chunk = Object.Instantiate(Resources.Load<Meat>("Food/Meat/BigMeat"), Here + Vector3.right * 3, Quaternion.identity);
        chunk.CanBeSuckedIn = false;
        chunk.SplitsInto.Add(Resources.Load<Food>("Food/Meat/Meat1"));
        chunk.SplitsInto.Add(Resources.Load<Food>("Food/Meat/Meat2"));
        chunk.OriginalFishType = typeof(Fish);
        System.Collections.Generic.List<Food> pieces = null;
        chunk.onDestroyToFood += l => pieces = l;
        GameLoop.Step();

        pike.DealDamage(chunk, 1000);
        GameLoop.Step();

        Assert.True(chunk == null);
        // The piece values come in the order SplitsInto lists them, and each piece keeps the
        // chunk's OriginalFishType.
        Assert.Equal(new[] { 25f, 8f }, pieces.Select(f => f.BonusValue));
        Assert.All(pieces, f => Assert.Equal(typeof(Fish), ((Meat)f).OriginalFishType));
    }
}
