using System.Linq;
using Assets.Code;
using Assets.Code.GameLogic.UI;
using Assets.Code.GameLogic.UI.Settings;
using Assets.Code.Maps;
using Assets.Code.UI;
using Assets.Code.UI.Extensions;
using Assets.Code.GameLogic.Things.Crabs;
using Assets.Code.Scripts.misc;
using Steamworks;
using UnityEngine;
using Xunit;
using Ach = SteamStatsAndAchievements.Achievement;

public class ModeTests : GameTest
{
    public ModeTests()
    {
        // Achievements and cheat flags are static and outlive a test. Each test starts with none
        // stored and cheats off, because a used or allowed cheat stops every achievement from
        // being stored.
        SteamUserStats.Achievements.Clear();
        PlayerCurrency.UsedCheat = false;
        PlayerCurrency.CheatsAllowed = false;
    }

    // The map is started as the menu starts it, in the mode the gameplay settings hold.
    static void Start(string map, Gameplay.Mode mode)
    {
        Gameplay.Instance.GameMode = mode;
        LoadingScreen.Load(map);
        GameLoop.Run(0.1f);
    }

    static T Spawn<T>(string prefab, Vector3 at) where T : LivingEntity
    {
        // The cast throws if the prefab's entity is not a T, so a wrong prefab name fails here and
        // not at a later assert.
        return (T)Map.Instance.GetComponent<NpcGenerator>().Spawn(Resources.Load<LivingEntity>("NPCS/" + prefab), at);
    }

    // The fish chosen in the fish selection is spawned with Space, as MyFishState does.
    static LivingEntity Play(string fish)
    {
        FishSelectButton.CurrentlySelectedLivingEntity = Resources.Load<LivingEntity>("NPCS/" + fish);
        // The currency is set to exactly the fish's cost, so no amount carried over from an
        // earlier test affects the spawn.
        PlayerCurrency.Amount = FishSelectButton.CurrentlySelectedLivingEntity.Cost;
        Input.Press(KeyCode.Space);
        GameLoop.Run(0.1f);
        return PlayerController.Instance.CurrentLivingEntity;
    }

    /// <summary>
    /// The same boss earns a different achievement on each map where it belongs. It earns nothing
    /// on a map where it doesn't belong, or when another fish lands the kill.
    /// </summary>
    [Theory]
    [InlineData("Coralreef map", "GreatWhiteBoss", true, new[] { Ach.ACH_KING_OF_THE_OCEAN })]
    [InlineData("Great map", "GreatWhiteBoss", true, new[] { Ach.ACH_MEGALODON })]
    [InlineData("Great map", "Mosasaurus", true, new[] { Ach.ACH_MOSA })]
    [InlineData("River map", "Arapaima", true, new[] { Ach.ACH_ARAPAIMA })]
    [InlineData("River map", "GreatWhiteBoss", true, new Ach[0])]
    [InlineData("Coralreef map", "GreatWhiteBoss", false, new Ach[0])]
    public void KillingAMapsBossEarnsItsAchievement(string map, string boss, bool byPlayer, Ach[] earned)
    {
        Start(map, Gameplay.Mode.Deathmatch);
        var me = Play("Goldfish");
        var other = Spawn<LivingEntity>("Fish", new Vector3(20, -20, 20));
        var b = Spawn<LivingEntity>(boss, new Vector3(60, -20, 60));
        GameLoop.Run(0.5f);

        // Twice the maximum health kills in one hit from full health. The attacker passed decides
        // whether the player gets the credit.
        b.TakeDamage(b.MaxHealth * 2, byPlayer ? me : other, LivingEntity.DamageType.Normal);
        GameLoop.Run(0.5f);

        Assert.True(b.Dead);
        // The comparison is ordered, which only holds because each row expects at most one key.
        Assert.Equal(earned.Select(a => a.ToString()), SteamUserStats.Achievements.Keys);
    }

    [Fact]
    public void TouchingAGiftStoresItsAchievementThreeSecondsLaterAndUnlocksTheSkin()
    {
        var bibos = Resources.Load<LivingEntity>("NPCS/Bibos");
        Start("River map", Gameplay.Mode.Deathmatch);
        var gift = GameObject.Find("Gift");
        var skin = Resources.Load<GameObject>("NPCS/Pugbos").GetComponent<RequiresAchievement>();
        Assert.False(skin.IsFulfilled());

        // Raised 0.6 above the gift so the fish's body overlaps it on the next physics step.
        Play("Goldfish").transform.position = gift.transform.position + Vector3.up * 0.6f;
        GameLoop.Run(1f);
        Assert.False(gift.GetComponent<Assets.Code.GameLogic.Things.ChristmasGift>().enabled);
        // One second after the touch, the gift is already spent but nothing is stored yet.
        Assert.Empty(SteamUserStats.Achievements);

        // At 3.5 seconds after the touch the delayed store has happened.
        GameLoop.Run(2.5f);
        Assert.True(SteamUserStats.Achievements["ACH_XMAS_PUGBOS"]);
        Assert.True(skin.IsFulfilled());

        // The fish selection offers the skin with its species (Bibos: Mecha, Fossil, Pugbos) and plays it.
        var select = Object.FindObjectsOfType<FishSelectFilterButton>().Single();
        select.GetComponent<tk2dUIItem>().SimulateClick();
        GameLoop.Step();
        ClickFish("Bibos");
        // The skins come in the order Mecha, Fossil, Pugbos. The first is still locked, and the
        // third click lands on Pugbos, which the gift's achievement unlocks.
        select.NextSkin.SimulateClick();
        Assert.False(select.UnlockedAnchor.activeSelf);
        select.NextSkin.SimulateClick();
        select.NextSkin.SimulateClick();
        Assert.True(select.UnlockedAnchor.activeSelf);
        PlayerCurrency.Amount = bibos.Cost;
        select.PlayButton.GetComponent<tk2dUIItem>().SimulateClick();
        GameLoop.Run(3f);
        Input.Press(KeyCode.Space);
        GameLoop.Run(0.1f);
        Assert.IsType<Pugbos>(PlayerController.Instance.CurrentLivingEntity);
    }

    [Fact]
    public void AGreenKingCrabTakesTheScepterTheEvilKingDropsAndConquers()
    {
        Start("Alpha map", Gameplay.Mode.Crab_madness);
        var me = (GreenKingCrab)Play("GreenKingCrab");
        var mate = Spawn<GreenCrab>("GreenCrab", me.transform.position - new Vector3(0, 0, 2));
        var evil = Spawn<EvilKingCrab>("EvilKingCrab", me.transform.position + new Vector3(0, 0, 3));
        GameLoop.Run(0.5f);
        Assert.False(evil.scepter.enabled);
        // The king gathers the green crab into its gang: its passive grows with the gang, its active hands the lead over.
        Assert.Contains(mate, me.Group.LivingEntityes);
        // The passive is the gang size divided by 40. A gang of 2 gives 0.05.
        Assert.Equal(me.Group.LivingEntityes.Count / 40f, me.PassiveValue);
        // The middle mouse button is the king's active.
        Input.Press(KeyCode.Mouse2);
        GameLoop.Step();
        Assert.Same(mate, me.Group.Leader);

        evil.TakeDamage(evil.MaxHealth * 2, me, LivingEntity.DamageType.Normal);
        GameLoop.Run(0.2f);
        var scepter = evil.scepter;
        // The dropped scepter gets an enabled collider and a rigidbody, so it falls and can be
        // bitten.
        Assert.True(scepter.enabled && scepter.GetComponent<Collider>().enabled);
        Assert.NotNull(scepter.GetComponent<Rigidbody>());
        // Dropping the scepter earns nothing. Only taking it does.
        Assert.Empty(SteamUserStats.Achievements);

        me.AttemptToBite(scepter, Vector3.zero);
        GameLoop.Run(0.2f);
        Assert.Same(me.leftArm, scepter.transform.parent);
        Assert.Equal(new[] { "ACH_CONQUEROR_CRAB2" }, SteamUserStats.Achievements.Keys);
    }

    [Fact]
    public void InCrabMadnessOnlyCrabsAreListedToPlay()
    {
        Start("Alpha map", Gameplay.Mode.Crab_madness);
        // The map still spawns non-crabs and the evil king as bots, but neither is offered to
        // play.
        Assert.Contains(Map.Instance.ActiveSpawns.Keys, e => e.name == "Goldfish");
        Assert.Contains(Map.Instance.ActiveSpawns.Keys, e => e.name == "EvilKingCrab");
        Object.FindObjectsOfType<tk2dUIItem>().First(i => i.name == "FishSelect").SimulateClick();
        GameLoop.Step();
        Assert.Equal(new[] { "ColosalCrab", "GreenKingCrab", "Lobster", "MantisShrimp", "Megalograptus", "PirateCrab", "RedCrab", "RedKingCrab" },
            AllListed().Select(b => b.ThisLivingEntity.name).OrderBy(n => n));
    }

    [Theory]
    [InlineData(Gameplay.Mode.Crab_madness, "RedCrab", 10, new[] { "ACH_CRAB_LV5", "ACH_CRAB_LV10" })]
    [InlineData(Gameplay.Mode.Crab_madness, "GreenKingCrab", 10, new string[0])]
    [InlineData(Gameplay.Mode.Deathmatch, "RedCrab", 10, new string[0])]
    public void ARedCrabEarnsItsLevelAchievementsOnlyInCrabMadness(Gameplay.Mode mode, string crab, int level, string[] earned)
    {
        Start("Alpha map", mode);
        var me = mode == Gameplay.Mode.Crab_madness ? Play(crab) : Spawn<LivingEntity>(crab, new Vector3(50, -39, 150));
        // Outside Crab madness the crab is spawned and made the player's by hand, so the mode
        // alone decides the outcome.
        if (mode != Gameplay.Mode.Crab_madness) me.gameObject.AddComponent<PlayerController>();
        // Exactly one level's experience is added per step. The level-up is handled before the
        // next requirement is read.
        while (me.Level < level) { me.Experience += me.GetRequiredExp(); GameLoop.Step(); }
        GameLoop.Run(0.5f);

        Assert.Equal(earned.OrderBy(a => a), SteamUserStats.Achievements.Keys.OrderBy(a => a));
    }

    [Fact]
    public void CoinsCarriedToTheChestEarnThePirateCrabItsHatAndSabre()
    {
        Start("Alpha map", Gameplay.Mode.Crab_madness);
        var me = (PirateCrab)Play("PirateCrab");
        GameLoop.Run(0.5f);
        var coins = Object.FindObjectsOfType<PirateCoin>();
        // The static coin count must match the coins on the map, or the deposit count below is
        // off.
        Assert.Equal(PirateCoin.amount, coins.Length);
        Assert.True(coins.Length >= 10 && Object.FindObjectsOfType<Assets.Code.GameLogic.Things.Rum>().Length > 0);

        var chest = GameObject.Find("PirateChest").transform.position;
        for (int i = 0; i < 10; i++)
        {
            coins[i].transform.position = chest;
            GameLoop.Step();
            // Halfway, after 5 coins, only the hat is earned. The sabre needs all 10.
            if (i == 4) Assert.True(me.Hat.activeSelf && !me.HasSword);
        }

        Assert.Equal(10, me.CoinsDeposited);
        Assert.Contains(Object.FindObjectsOfType<tk2dTextMesh>(), t => t.text == "Coins gathered: 10x");
        Assert.True(me.HasSword && me.Sabre.activeSelf);
        Assert.Equal(Assets.Code.GameLogic.Things.Actions.ThingAction.Type.Swing, me.DamageAction);
        Assert.Equal(new[] { "ACH_PIRATE_HAT", "ACH_PIRATE_SABRE" }, SteamUserStats.Achievements.Keys.OrderBy(a => a));
    }

    [Fact]
    public void ACrabFromItsSpawnLandsOnTheFloorAndWalksWithW()
    {
        Start("Great map", Gameplay.Mode.Crab_madness);
        var me = (Crab)Play("RedCrab");
        GameLoop.Run(2f);
        Assert.True(me.Grounded);
        Vector3 from = me.transform.position;

        Input.Hold(KeyCode.W);
        GameLoop.Run(2f);
        Input.Release(KeyCode.W);
        // Staying above -40.5 means the crab didn't sink through the floor.
        Assert.True(me.Grounded && me.transform.position.y > -40.5f);
        // Only horizontal distance is measured, so settling or climbing doesn't count as walking.
        Assert.True(Vector3.Distance(new Vector3(from.x, 0, from.z), new Vector3(me.transform.position.x, 0, me.transform.position.z)) > 5f);
    }

    [Theory]
    [InlineData("Lobster", 2.5f)]
    [InlineData("MantisShrimp", 1.5f)]
    [InlineData("Megalograptus", 10f)]
    public void ABottomWalkerFromItsSpawnWalksOnTheFloorWithW(string fish, float walked)
    {
        Start("River map", Gameplay.Mode.Deathmatch);
        var me = Play(fish);
        GameLoop.Run(2f);
        Vector3 from = me.transform.position;

        Input.Hold(KeyCode.W);
        GameLoop.Run(3f);
        Input.Release(KeyCode.W);
        Assert.True(me.transform.position.y > -40.5f);
        Assert.True(Vector3.Distance(new Vector3(from.x, 0, from.z), new Vector3(me.transform.position.x, 0, me.transform.position.z)) > walked);
    }

    [Fact]
    public void DrinkingRumMakesThePirateCrabDrunk()
    {
        Start("Alpha map", Gameplay.Mode.Crab_madness);
        var me = (PirateCrab)Play("PirateCrab");
        GameLoop.Run(0.5f);
        var rum = Object.FindObjectsOfType<Assets.Code.GameLogic.Things.Rum>().First();
        // The rum is put at the mouth, so holding the right mouse button grabs it into the left
        // hand.
        rum.transform.position = me._eater.transform.position;
        float sober = me.PassiveValue;
        Input.Hold(KeyCode.Mouse1);
        GameLoop.Run(0.3f);
        Input.Release(KeyCode.Mouse1);
        Assert.Same(me.LeftHandHoldPoint, rum.transform.parent);

        GameLoop.Run(3.5f);
        // Drinking raises the passive both above 0.6 and by more than 0.2 over its sober value.
        Assert.True(me.PassiveValue > 0.6f && me.PassiveValue > sober + 0.2f);
        Assert.True(PlayerController.Instance.Camera.GetComponent<UnityStandardAssets.ImageEffects.Fisheye>().enabled);
        // Damage is the prefab's base times (1 + 3 × passive). A passive of 0.7 gives 3.1 times
        // the base. It is compared to one decimal.
        Assert.Equal(Resources.Load<LivingEntity>("NPCS/PirateCrab").DamageStat * (1 + me.PassiveValue * 3), me.DamageStat, 1);
    }

    [Fact]
    public void AZombieEatsOnlyCandyAndItsBestScoreIsKept()
    {
        Start("Beta map-halloween", Gameplay.Mode.Halloween);
        var me = Play("Zombie");
        GameLoop.Run(0.5f);
        var meat = (GameObject)Object.Instantiate(Resources.Load("Food/Meat/Meat1"), me._eater.transform.position, Quaternion.identity);
        Input.Hold(KeyCode.Mouse1);
        GameLoop.Run(0.5f);
        // Unity's == treats a destroyed object as null, which Assert.NotNull would miss. This
        // proves the zombie didn't eat the meat.
        Assert.True(meat != null);
        Assert.Equal(0, PlayerCurrency.CandyAmount);

        Object.Destroy(meat);
        // Health is halved so the candy's heal shows. Reaching 0.83 of max means it healed at
        // least a third.
        me.Health = me.MaxHealth / 2;
        Object.FindObjectsOfType<Assets.Code.Things.Foods.Sugar>().First().transform.position = me._eater.transform.position;
        GameLoop.Run(0.5f);
        Assert.Equal(1, PlayerCurrency.CandyAmount);
        Assert.True(me.Health >= me.MaxHealth * 0.83f);
        // The best Halloween score is kept in PlayerPrefs, so it survives the session.
        Assert.Equal(1, PlayerPrefs.GetInt("HalloweenHighestScore"));
        Assert.Equal("1", GameObject.Find("TopScore").GetComponent<tk2dTextMesh>().text);
    }

    [Fact]
    public void ASurvivalFishHatchesHungersGrowsUpMatesAndLaysEggs()
    {
        Start("River map", Gameplay.Mode.Survival);
        // No currency is set: in Survival the first Space lays the player's egg and spawns no
        // fish.
        FishSelectButton.CurrentlySelectedLivingEntity = Resources.Load<LivingEntity>("NPCS/Goldfish");
        Input.Press(KeyCode.Space);
        GameLoop.Run(1f);
        Assert.NotNull(PlayerController.Instance.CurrentEgg);
        Assert.Null(PlayerController.Instance.CurrentLivingEntity);

        // At most 40 presses of 0.6 s, 24 seconds in all, to hatch the egg.
        for (int i = 0; i < 40 && PlayerController.Instance.CurrentEgg != null; i++)
        {
            Input.Press(KeyCode.Space);
            GameLoop.Run(0.6f);
        }
        var baby = PlayerController.Instance.CurrentLivingEntity;
        Assert.IsType<Assets.Code.GameLogic.Things.SpecialFishes.Baby>(baby);
        Assert.True(baby.IsMyPlayer);

        float stomach = baby.Stomach;
        GameLoop.Run(3f);
        Assert.True(baby.Stomach < stomach);

        // The baby becomes null when it is replaced by the adult at level 3, which ends the loop.
        while (baby != null && baby.Level < 3) { baby.Experience += baby.GetRequiredExp(); GameLoop.Step(); }
        GameLoop.Run(0.2f);
        var adult = PlayerController.Instance.CurrentLivingEntity;
        // Unity appends "(Clone)" to instantiated names.
        Assert.Equal("Goldfish", adult.name.Replace("(Clone)", ""));
        Assert.True(adult.IsMyPlayer && adult.Level == 3);

        // Q by a mate fills the eggs, eating gathers their nutrients, then Q lays them.
        var mate = Spawn<LivingEntity>("Goldfish", adult.transform.position + adult.transform.forward * 0.6f);
        Input.Hold(KeyCode.Q);
        // At most 500 steps. The adult is put back 0.2 behind the mate on every step, because both
        // keep moving.
        for (int i = 0; i < 500 && MyQuest.EggsInside == 0; i++)
        {
            adult.transform.position = mate.transform.position - mate.transform.forward * 0.2f;
            GameLoop.Step();
        }
        Input.Release(KeyCode.Q);
        GameLoop.Run(0.5f);
        // Each of the mate's colliders that touches gives an egg.
        int eggs = MyQuest.EggsInside;
        Assert.True(eggs > 0);
        Assert.Equal("Eat to gather nutrients for your " + eggs + " eggs.", MyQuest.Instance.label.text);

        Input.Hold(KeyCode.Mouse1);
        // At most 30 seconds of feeding, one meat per second, until the quest asks to lay.
        for (int i = 0; i < 30 && MyQuest.Instance._currentState != MyQuest.SurvivalQuestState.LayEggs; i++)
        {
            Object.Instantiate(Resources.Load("Food/Meat/Meat1"), adult._eater.transform.position, Quaternion.identity);
            GameLoop.Run(1f);
        }
        Input.Release(KeyCode.Mouse1);
        Assert.Equal("Press [Q] to lay eggs (" + eggs + " left).", MyQuest.Instance.label.text);
        Input.Press(KeyCode.Q);
        GameLoop.Run(0.5f);
        Assert.Equal(1, MyQuest.EggsLaid);
        Assert.Contains(Object.FindObjectsOfType<EggSphere>(), e => e.IsPlayersEgg);

        // The egg hatches by itself; Q then makes the babies stay, and again follow.
        for (int i = 0; i < 120 && MyQuest.BabiesAlive == 0; i++) GameLoop.Run(0.5f);
        Assert.Equal(1, MyQuest.EggsHatched);
        var young = Object.FindObjectsOfType<Assets.Code.GameLogic.Things.SpecialFishes.Baby>().Single(b => b.IsPlayersBaby == adult);
        Input.Press(KeyCode.Q);
        GameLoop.Run(0.1f);
        Assert.True(young.StayAtHome);
        Assert.Contains(Object.FindObjectsOfType<tk2dTextMesh>(), t => t.text == "Stay");
        Input.Press(KeyCode.Q);
        GameLoop.Run(0.1f);
        Assert.False(young.StayAtHome);
    }

    [Fact]
    public void APlayersTurtleStartsOnTheIslandWhereItBreathes()
    {
        Start("River map", Gameplay.Mode.Deathmatch);
        var turtle = Play("Turtle");
        // Ten seconds at full health shows the turtle started where it can breathe.
        GameLoop.Run(10f);

        Assert.True(turtle.IsAboveWaterLevel);
        Assert.Equal(turtle.MaxHealth, turtle.Health);
    }

    [Fact]
    public void ASeaTurtleLaysItsEggsOnTheIslandButNotInTheWater()
    {
        Start("River map", Gameplay.Mode.Survival);
        var turtle = (LivingEntity)Map.Instance.GetComponent<NpcGenerator>().Spawn(Resources.Load<LivingEntity>("NPCS/SeaTurtle"));
        turtle.gameObject.AddComponent<PlayerController>();
        // The mate level, one egg and gathered nutrients are preset, so Q goes straight to laying.
        turtle.Level = turtle.SurvivalSettings.GetMateLevel;
        MyQuest.EggsInside = 1;
        MyQuest.GatheredNutrients = true;
        GameLoop.Run(0.5f);
        Input.Press(KeyCode.Q);
        GameLoop.Step();
        Assert.Contains(Object.FindObjectsOfType<tk2dTextMesh>(), t => t.text == "You need to be on land to lay eggs.");
        Assert.Equal(0, MyQuest.EggsLaid);

        // A point on the River map's island.
        turtle.transform.position = new Vector3(110, 4, 130);
        GameLoop.Run(1f);
        Input.Press(KeyCode.Q);
        GameLoop.Step();
        Assert.Equal(1, MyQuest.EggsLaid);
    }

    [Fact]
    public void TheSafeHouseStopsBitesAndAZombieHandCatchesStunsAndPullsDown()
    {
        Start("Beta map-halloween", Gameplay.Mode.Halloween);
        var me = (Zombie)Play("Zombie");
        var pike = Spawn<LivingEntity>("Pike", new Vector3(20, -20, 20));
        me.transform.position = GameObject.Find("CikCikDomcek").transform.position;
        GameLoop.Run(0.2f);
        float hp = me.Health;
        pike.AttemptToBite(me, Vector3.zero);
        // Inside the safe house a bite leaves health unchanged.
        Assert.True(me.CikCikDomcek);
        Assert.Equal(hp, me.Health);

        me.transform.position = new Vector3(100, -20, 100);
        GameLoop.Run(0.2f);
        pike.AttemptToBite(me, Vector3.zero);
        Assert.False(me.CikCikDomcek);
        Assert.True(me.Health < hp);

        GameLoop.Run(1f);
        hp = me.Health;
        me.transform.position = GameObject.Find("CatchZone").transform.position;
        GameLoop.Step();
        Assert.True(me.Stunned);
        // The catch zone stuns at once, pulls down at 6.5 or faster, and takes 0.02 health,
        // compared to three decimals.
        Assert.True(me.rigidbody.velocity.y <= -6.5f);
        Assert.Equal(hp - 0.02f, me.Health, 3);
    }

    [Fact]
    public void SpookButtonsAddAndRemoveSpiders()
    {
        Start("Beta map-halloween", Gameplay.Mode.Halloween);
        int spook = SpookingControler.SpookAmount;
        GameObject.Find("SpookUp").GetComponent<tk2dUIItem>().SimulateClick();
        GameLoop.Run(0.5f);
        // Each click adds 10 spook. Spiders are half the spook with integer division, so 0 plus 10
        // gives 5 spiders.
        Assert.Equal(spook + 10, SpookingControler.SpookAmount);
        Assert.Equal((spook + 10) / 2, Object.FindObjectsOfType<GameObject>().Count(g => g.name == "Spider(Clone)"));
        Assert.Equal((spook + 10).ToString(), GameObject.Find("SpookLabel").GetComponent<tk2dTextMesh>().text);

        GameObject.Find("SpookDown").GetComponent<tk2dUIItem>().SimulateClick();
        GameLoop.Run(0.5f);
        // Spook down removes the same 10, bringing the spiders back to half the starting spook.
        Assert.Equal(spook / 2, Object.FindObjectsOfType<GameObject>().Count(g => g.name == "Spider(Clone)"));
    }
}
