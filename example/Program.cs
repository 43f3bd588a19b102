// The start: it does the host's part. The loader loads the mod, the game runs its mod start,
// the menu opens the mod's page, and a short play runs the four patched methods.
using System;
using System.Linq;
using System.Reflection;
using BepInEx.Bootstrap;
using Menu.Remix.MixedUI;
using MoreSlugcats;
using UnityEngine;

internal class Program
{
    private static void Main()
    {
        // LoadPlugin creates the plug-in and calls its OnEnable, so any hooks added there are in
        // place before OnModsInit runs on the next line.
        Chainloader.LoadPlugin(Assembly.Load("OpArtificer"));
        new RainWorld().OnModsInit();

        // The registry is a dictionary, so this throws KeyNotFoundException unless the steps above
        // registered an interface under this id.
        OptionInterface menu = MachineConnector.GetRegisteredOI("galvatec.op-artificer");
        // Tabs stays null until an override of Initialize assigns it, so this call must come
        // before the loop.
        menu.Initialize();
        foreach (OpTab tab in menu.Tabs)
        {
            Console.WriteLine("Tab \"" + tab.name + "\"");
            foreach (UIelement element in tab.items)
            {
                string text = element is OpLabel label ? label.text : element.description;
                Console.WriteLine("  " + element.GetType().Name + " \"" + text + "\" at " + element.pos + ", size " + element.size);
            }
        }

        Console.WriteLine("Play with the four settings on:");
        // Each Play builds a new game, room and creatures, so both runs start alike and only the
        // settings differ.
        Play();
        // Unticks every check box, as a player would in the menu.
        foreach (OpCheckBox box in menu.Tabs.SelectMany(tab => tab.items).OfType<OpCheckBox>())
        {
            box.configurable.Value = false;
        }
        Console.WriteLine("Play with the four settings off:");
        Play();
    }

    private static void Play()
    {
        Room room = new Room(new RainWorldGame());
        Player artificer = new Player(room, new Vector2(100, 100)) { SlugCatClass = MoreSlugcatsEnums.SlugcatStatsName.Artificer, foodInStomach = 4 };
        Creature creature = new Creature(room, new Vector2(140, 100));
        // SwallowObject(0) below takes this rock from hand 0.
        artificer.grasps[0] = new AbstractPhysicalObject(room.world, AbstractPhysicalObject.AbstractObjectType.Rock, null, room.GetWorldCoordinate(new Vector2(100, 100)), room.game.GetNewID());
        AbstractSpear spear = new AbstractSpear(room.world, null, room.GetWorldCoordinate(new Vector2(100, 100)), room.game.GetNewID(), false);
        // The spear is also put in the room so that crafting can remove it.
        room.abstractRoom.AddEntity(spear);
        artificer.grasps[1] = spear;

        artificer.SwallowObject(0);
        Console.WriteLine("  Swallowed a rock: the stomach holds " + artificer.objectInStomach.type);

        // Unhooked, this swaps the plain spear in hand 1 for an explosive one, and food goes from
        // 4 to 3.
        artificer.SpitUpCraftedObject();
        AbstractPhysicalObject crafted = artificer.grasps[1];
        Console.WriteLine("  Crafted from a spear: " + crafted.type + ", explosive " + (crafted is AbstractSpear craftedSpear && craftedSpear.explosive) + ", food left " + artificer.foodInStomach);

        artificer.wantsJump = true;
        // Unhooked, only the first call jumps: it sets the cooldown to 150, and pyroJumpped stays
        // true, so the next two calls only count down to 148, giving one sound and counter 1.
        for (int i = 0; i < 3; i++)
        {
            artificer.ClassMechanicsArtificer();
        }
        artificer.wantsJump = false;
        Console.WriteLine("  Asked for a jump three times: " + room.soundsPlayed.Count(sound => sound == SoundID.Artificer_Jump_Blast) + " went off; jumped " + artificer.pyroJumpped + ", counter " + artificer.pyroJumpCounter + ", cooldown " + artificer.pyroJumpCooldown);

        room.soundsPlayed.Clear();
        artificer.wantsParry = true;
        // Unhooked, the creature 40 pixels away is within 100, so it gets stun 60 and the
        // Artificer's kill tag; health stays 1.
        artificer.ClassMechanicsArtificer();
        Console.WriteLine("  Parried next to the creature: health " + creature.health + ", stun " + creature.stun + ", sounds [" + string.Join(", ", room.soundsPlayed) + "]");

        // Both creatures are within 300 pixels of the bomb, so unhooked Explode kills both.
        new SingularityBomb(room, new Vector2(120, 100), artificer).Explode();
        Console.WriteLine("  A singularity bomb exploded beside both: Artificer dead " + artificer.dead + ", creature dead " + creature.dead);
    }
}
