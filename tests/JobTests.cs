// One test a job of shared/JOBS.md, through the mod as the start joins it: the loader loads it
// and the game runs its mod start once for the whole run, since the hooks are process-wide.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Bootstrap;
using Menu.Remix.MixedUI;
using MoreSlugcats;
using opArtificer;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class JobTests
{
    private static readonly string startLog;

    /// <summary>
    /// Filled once by the static constructor, so every test reads the console output of the single
    /// mod start instead of starting the mod again.
    /// </summary>
    static JobTests()
    {
        // The original writer is kept so it can be put back once the start's output has been
        // captured.
        TextWriter console = Console.Out;
        StringWriter log = new StringWriter();
        Console.SetOut(log);
        try
        {
            // The plugin is loaded before the game's mod start runs. Because the constructor is
            // static, this happens once per test run, before the first test touches the class.
            Chainloader.LoadPlugin(Assembly.Load("OpArtificer"));
            new RainWorld().OnModsInit();
        }
        finally
        {
            // Restoring in finally means a failing load does not swallow the console for later
            // tests. That failure would still reach every test as a type-initialization error.
            Console.SetOut(console);
        }
        startLog = log.ToString();
    }

    [Fact]
    public void ModStarts()
    {
        Assert.Contains("[Debug:Overpowered Artificer] [galvatec] OP artificer has started.", startLog);
        Assert.Contains("[Message:Overpowered Artificer] OP artificer is running!", startLog);
        // Any line tagged as an error fails the start, even if both expected lines were logged.
        Assert.DoesNotContain("[Error", startLog);
        // Same, not Equal: the menu the machine connector registered must be the very object held
        // in Options.instance.
        Assert.Same(Options.instance, MachineConnector.GetRegisteredOI("galvatec.op-artificer"));
    }

    [Fact]
    public void OptionsMenu()
    {
        OptionInterface menu = MachineConnector.GetRegisteredOI("galvatec.op-artificer");
        menu.Initialize();

        OpTab tab = Assert.Single(menu.Tabs);
        Assert.Equal("General", tab.name);
        // Labels come in the order the tab holds them: title, version, author, then one caption
        // for each checkbox.
        Assert.Equal(new[] { "Overpowered Artificer", "Version 1.2.0", "by galvatec", "Nuke Convert", "Nuke Immunity", "Infinite Blasts", "Stun Damage" }, tab.items.OfType<OpLabel>().Select(label => label.text));
        OpCheckBox[] boxes = tab.items.OfType<OpCheckBox>().ToArray();
        Assert.Equal(new[] { Options.makeSingularity, Options.immuneSingularity, Options.infiniteBlasts, Options.stunDamage }, boxes.Select(box => box.configurable));
        Assert.Equal(new[] { new Vector2(70, 410), new Vector2(305, 410), new Vector2(70, 330), new Vector2(305, 330) }, boxes.Select(box => box.pos));
        Assert.Equal("Make stun deal 2 damage.", boxes[3].description);
        OpRect rect = Assert.Single(tab.items.OfType<OpRect>());
        Assert.Equal(new Vector2(50, 210), rect.pos);
        // The rectangle spans x 50 to 550 and y 210 to 490, so it encloses all four boxes at x 70
        // to 305 and y 330 to 410.
        Assert.Equal(new Vector2(500, 280), rect.size);
    }

    [Fact]
    public void FourSettingsOnByDefault()
    {
        Configurable<bool>[] settings = { Options.makeSingularity, Options.immuneSingularity, Options.infiniteBlasts, Options.stunDamage };
        Assert.Equal(new[] { "makeSingularity", "immuneSingularity", "infiniteBlasts", "stunDamage" }, settings.Select(setting => setting.key));
        // Every setting must default to true, because Off always restores a setting to true
        // afterwards.
        Assert.All(settings, setting => Assert.True(setting.Value));
    }

    [Fact]
    public void NukeConvertRubbish()
    {
        Assert.Same(MoreSlugcatsEnums.AbstractObjectType.SingularityBomb, SwallowRock());
        Assert.Same(AbstractPhysicalObject.AbstractObjectType.ScavengerBomb, Off(Options.makeSingularity, SwallowRock));
    }

    [Fact]
    public void NukeConvertSpear()
    {
        (AbstractPhysicalObject crafted, int food) = CraftFromSpear();
        Assert.Same(MoreSlugcatsEnums.AbstractObjectType.SingularityBomb, crafted.type);
        // The Artificer starts with 4 food, so 3 means crafting costs one pip whether or not the
        // spear becomes a singularity bomb.
        Assert.Equal(3, food);

        (crafted, food) = Off(Options.makeSingularity, CraftFromSpear);
        Assert.True(Assert.IsType<AbstractSpear>(crafted).explosive);
        Assert.Equal(3, food);
    }

    [Fact]
    public void NukeImmunity()
    {
        // Only an Artificer is spared: the other player dies with the creature.
        Assert.Equal(new[] { false, true, true }, Explode());
        // Results are ordered artificer, other player, creature, as returned by Explode.
        Assert.Equal(new[] { true, true, true }, Off(Options.immuneSingularity, Explode));
    }

    [Fact]
    public void InfiniteBlasts()
    {
        Player artificer = JumpThriceThenParry(out int jumps);
        Assert.Equal(3, jumps);
        // With infinite blasts, all three held-jump frames fire a blast, and jump and parry state
        // is left at zero.
        Assert.Equal((false, 0, 0f, 0f), (artificer.pyroJumpped, artificer.pyroJumpCounter, artificer.pyroJumpCooldown, artificer.pyroParryCooldown));

        int limitedJumps = 0;
        artificer = Off(Options.infiniteBlasts, () => JumpThriceThenParry(out limitedJumps));
        Assert.Equal(1, limitedJumps);
        // With the limit in place only the first frame blasts, and the parry afterwards leaves a
        // cooldown.
        Assert.Equal((true, 1), (artificer.pyroJumpped, artificer.pyroJumpCounter));
        Assert.True(artificer.pyroParryCooldown > 0f);
    }

    [Fact]
    public void StunDamage()
    {
        // A second mod start installs nothing more, so the damage is still 2, not 4.
        new RainWorld().OnModsInit();
        Room room = Parry(out Creature creature);
        // With stun damage on, health drops from 1 to -1, a loss of 2, and stun is 75. With it
        // off, the creature keeps 1 health and gets 60 stun.
        Assert.Equal((-1f, 75), (creature.health, creature.stun));
        Assert.Equal(new[] { SoundID.Slugcat_Eat_Meat_B, SoundID.Drop_Bug_Grab_Creature }, room.soundsPlayed);

        // Initialized to null for the same definite-assignment reason as limitedJumps.
        Creature stunnedOnly = null;
        room = Off(Options.stunDamage, () => Parry(out stunnedOnly));
        Assert.Equal((1f, 60), (stunnedOnly.health, stunnedOnly.stun));
        Assert.Empty(room.soundsPlayed);
    }

    // Plays with one setting unticked, as a player would in the menu, and ticks it again.
    private static T Off<T>(Configurable<bool> setting, Func<T> play)
    {
        setting.Value = false;
        try
        {
            return play();
        }
        finally
        {
            // The finally block restores the default even when play throws a failed assertion, so
            // later tests still see every setting on.
            setting.Value = true;
        }
    }

    private static Player Artificer(Room room)
    {
        // Four food lets crafting take its cost. The position sits near where the other helpers
        // place creatures and bombs.
        return new Player(room, new Vector2(100, 100)) { SlugCatClass = MoreSlugcatsEnums.SlugcatStatsName.Artificer, foodInStomach = 4 };
    }

    private static AbstractPhysicalObject.AbstractObjectType SwallowRock()
    {
        Room room = new Room(new RainWorldGame());
        Player artificer = Artificer(room);
        // Hand 0 holds a rock, and SwallowObject(0) swallows from that hand.
        artificer.grasps[0] = new AbstractPhysicalObject(room.world, AbstractPhysicalObject.AbstractObjectType.Rock, null, new Vector2(5, 5), room.game.GetNewID());
        artificer.SwallowObject(0);
        return artificer.objectInStomach.type;
    }

    private static (AbstractPhysicalObject, int) CraftFromSpear()
    {
        Room room = new Room(new RainWorldGame());
        Player artificer = Artificer(room);
        AbstractSpear spear = new AbstractSpear(room.world, null, new Vector2(5, 5), room.game.GetNewID(), false);
        // The spear is registered in the room so the check below can show it was removed.
        room.abstractRoom.AddEntity(spear);
        artificer.grasps[1] = spear;
        artificer.SpitUpCraftedObject();
        // The spear left the room, and what was crafted from it is in the room and in the hand.
        Assert.Equal(new[] { artificer.grasps[1] }, room.abstractRoom.entities);
        return (artificer.grasps[1], artificer.foodInStomach);
    }

    private static bool[] Explode()
    {
        Room room = new Room(new RainWorldGame());
        Player artificer = Artificer(room);
        // The other player is at x 80, the bomb at 120 and the creature at 140, all within 40
        // units of the blast.
        Player otherPlayer = new Player(room, new Vector2(80, 100)) { SlugCatClass = "White" };
        Creature creature = new Creature(room, new Vector2(140, 100));
        new SingularityBomb(room, new Vector2(120, 100), artificer).Explode();
        return new[] { artificer.dead, otherPlayer.dead, creature.dead };
    }

    private static Player JumpThriceThenParry(out int jumps)
    {
        Room room = new Room(new RainWorldGame());
        Player artificer = Artificer(room);
        // wantsJump stays set across three calls, one per frame. Counting Artificer_Jump_Blast
        // sounds counts only the jumps that actually fired.
        artificer.wantsJump = true;
        for (int i = 0; i < 3; i++)
        {
            artificer.ClassMechanicsArtificer();
        }
        jumps = room.soundsPlayed.Count(sound => sound == SoundID.Artificer_Jump_Blast);
        artificer.wantsJump = false;
        // The parry comes after the jumps, so its cooldown shows whether the blast limit is in
        // force.
        artificer.wantsParry = true;
        artificer.ClassMechanicsArtificer();
        return artificer;
    }

    private static Room Parry(out Creature creature)
    {
        Room room = new Room(new RainWorldGame());
        Player artificer = Artificer(room);
        // The creature stands 40 units from the Artificer at (100, 100).
        creature = new Creature(room, new Vector2(140, 100));
        artificer.wantsParry = true;
        artificer.ClassMechanicsArtificer();
        return room;
    }
}
