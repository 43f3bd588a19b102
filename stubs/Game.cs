// Stand-in for the game's classes that the mod and the start use; the game is not rebuilt.
// Its four patched methods do the plain part that the mod's hooks change, in the instruction
// shapes that the hooks in src/Plugin.cs look for: compiled optimized and never inlined.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using MoreSlugcats;
using UnityEngine;

public class RainWorld
{
    // The game's own mod setup, which the mod's hook runs first; the stand-in has none.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnModsInit()
    {
    }
}

public class RainWorldGame
{
    private int lastID;

    public int GetNewID()
    {
        return ++lastID;
    }
}

// The region that a room belongs to; the stand-in keeps nothing of it.
public class World
{
}

public class AbstractRoom
{
    public readonly List<AbstractPhysicalObject> entities = new List<AbstractPhysicalObject>();

    public void AddEntity(AbstractPhysicalObject entity)
    {
        entities.Add(entity);
    }

    public void RemoveEntity(AbstractPhysicalObject entity)
    {
        entities.Remove(entity);
    }
}

public class Room
{
    public readonly World world = new World();
    public readonly RainWorldGame game;
    public readonly AbstractRoom abstractRoom = new AbstractRoom();
    // One list a layer: items in layer 0, creatures in layer 1.
    public readonly List<UpdatableAndDeletable>[] physicalObjects = { new List<UpdatableAndDeletable>(), new List<UpdatableAndDeletable>() };
    // There is no audio device, so each sound played is kept.
    public readonly List<SoundID> soundsPlayed = new List<SoundID>();

    public Room(RainWorldGame game)
    {
        this.game = game;
    }

    public void AddObject(UpdatableAndDeletable obj)
    {
        obj.room = this;
        physicalObjects[obj is Creature ? 1 : 0].Add(obj);
    }

    // A world coordinate counts tiles of 20 pixels.
    public Vector2 GetWorldCoordinate(Vector2 pos)
    {
        return new Vector2((int)(pos.x / 20f), (int)(pos.y / 20f));
    }

    public void PlaySound(SoundID soundId, BodyChunk chunk)
    {
        soundsPlayed.Add(soundId);
    }

    public void PlaySound(SoundID soundId, BodyChunk chunk, bool loop, float vol, float pitch)
    {
        soundsPlayed.Add(soundId);
    }
}

public enum SoundID
{
    Slugcat_Eat_Meat_B,
    Drop_Bug_Grab_Creature,
    Artificer_Jump_Blast
}

public class BodyChunk
{
    public Vector2 pos;

    public BodyChunk(Vector2 pos)
    {
        this.pos = pos;
    }
}

public class AbstractPhysicalObject
{
    public class AbstractObjectType
    {
        public static readonly AbstractObjectType Creature = new AbstractObjectType("Creature");
        public static readonly AbstractObjectType Rock = new AbstractObjectType("Rock");
        public static readonly AbstractObjectType Spear = new AbstractObjectType("Spear");
        public static readonly AbstractObjectType ScavengerBomb = new AbstractObjectType("ScavengerBomb");

        public readonly string value;

        public AbstractObjectType(string value)
        {
            this.value = value;
        }

        public override string ToString() => value;
    }

    public readonly AbstractObjectType type;
    public readonly Vector2 pos;

    public AbstractPhysicalObject(World world, AbstractObjectType type, UpdatableAndDeletable realizedObject, Vector2 pos, int ID)
    {
        this.type = type;
        this.pos = pos;
    }
}

public class AbstractSpear : AbstractPhysicalObject
{
    public readonly bool explosive;

    public AbstractSpear(World world, UpdatableAndDeletable realizedObject, Vector2 pos, int ID, bool explosive) : base(world, AbstractObjectType.Spear, realizedObject, pos, ID)
    {
        this.explosive = explosive;
    }
}

public class UpdatableAndDeletable
{
    public Room room;
}

public class Creature : UpdatableAndDeletable
{
    public enum DamageType
    {
        Explosion
    }

    public readonly BodyChunk[] bodyChunks;
    public AbstractPhysicalObject killTag;
    public float health = 1f;
    public int stun;
    public bool dead;

    // Makes the creature at pos and puts it in the room.
    public Creature(Room room, Vector2 pos)
    {
        bodyChunks = new BodyChunk[] { new BodyChunk(pos) };
        abstractCreature = new AbstractPhysicalObject(room.world, AbstractPhysicalObject.AbstractObjectType.Creature, this, room.GetWorldCoordinate(pos), room.game.GetNewID());
        room.AddObject(this);
    }

    public AbstractPhysicalObject abstractCreature { get; }

    public BodyChunk mainBodyChunk => bodyChunks[0];

    public BodyChunk firstChunk => bodyChunks[0];

    public void Die()
    {
        dead = true;
    }

    public void Stun(int st)
    {
        stun = Math.Max(stun, st);
    }

    public void SetKillTag(AbstractPhysicalObject killer)
    {
        killTag = killer;
    }

    public void Violence(BodyChunk source, Vector2? directionAndMomentum, BodyChunk hitChunk, object hitAppendage, DamageType type, float damage, float stunBonus)
    {
        health -= damage;
        stun += (int)stunBonus;
    }
}

public class Player : Creature
{
    private const int PYRO_JUMP_LIMIT = 10;

    public string SlugCatClass;
    public readonly AbstractPhysicalObject[] grasps = new AbstractPhysicalObject[2];
    public AbstractPhysicalObject objectInStomach;
    public int foodInStomach;
    // The controller: what the player asks for on this update, set by the host.
    public bool wantsJump;
    public bool wantsParry;
    public bool pyroJumpped;
    public int pyroJumpCounter;
    public float pyroJumpCooldown;
    public float pyroParryCooldown;

    public Player(Room room, Vector2 pos) : base(room, pos)
    {
    }

    public void SubtractFood(int sub)
    {
        foodInStomach -= sub;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SwallowObject(int grasp)
    {
        objectInStomach = grasps[grasp];
        grasps[grasp] = null;
        if (SlugCatClass == MoreSlugcatsEnums.SlugcatStatsName.Artificer && objectInStomach.type == AbstractPhysicalObject.AbstractObjectType.Rock)
        {
            objectInStomach = new AbstractPhysicalObject(room.world, AbstractPhysicalObject.AbstractObjectType.ScavengerBomb, null, room.GetWorldCoordinate(mainBodyChunk.pos), room.game.GetNewID());
        }
    }

    // An Artificer crafts an explosive spear from a plain one in its hand, for one food.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SpitUpCraftedObject()
    {
        if (SlugCatClass != MoreSlugcatsEnums.SlugcatStatsName.Artificer)
        {
            return;
        }
        for (int i = 0; i < grasps.Length; i++)
        {
            AbstractSpear spear = grasps[i] as AbstractSpear;
            if (spear != null && !spear.explosive)
            {
                room.abstractRoom.RemoveEntity(spear);
                SubtractFood(1);
                AbstractPhysicalObject crafted = new AbstractSpear(room.world, null, abstractCreature.pos, room.game.GetNewID(), true);
                room.abstractRoom.AddEntity(crafted);
                grasps[i] = crafted;
                return;
            }
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ClassMechanicsArtificer()
    {
        // The game's update holds nineteen values ahead of the parry's loop counters, and the
        // mod loads the stunned creature as local 21: these keep those places.
        object slot0, slot1, slot2, slot3, slot4, slot5, slot6, slot7, slot8, slot9, slot10, slot11, slot12, slot13, slot14, slot15, slot16, slot17, slot18;
        if (pyroJumpCooldown > 0f)
        {
            pyroJumpCooldown -= 1f;
        }
        if (pyroParryCooldown > 0f)
        {
            pyroParryCooldown -= 1f;
        }
        if (wantsJump && !pyroJumpped && pyroJumpCooldown <= 0f && pyroJumpCounter < PYRO_JUMP_LIMIT)
        {
            pyroJumpped = true;
            pyroJumpCounter++;
            pyroJumpCooldown = 150f;
            room.PlaySound(SoundID.Artificer_Jump_Blast, mainBodyChunk);
        }
        if (wantsParry && pyroParryCooldown <= 0f)
        {
            pyroParryCooldown = 40f;
            for (int m = 0; m < room.physicalObjects.Length; m++)
            {
                for (int n = 0; n < room.physicalObjects[m].Count; n++)
                {
                    Creature creature = room.physicalObjects[m][n] as Creature;
                    if (creature != null && creature != this && Vector2.Distance(creature.mainBodyChunk.pos, mainBodyChunk.pos) < 100f)
                    {
                        creature.Stun(60);
                        creature.SetKillTag(abstractCreature);
                    }
                }
            }
        }
    }
}

namespace MoreSlugcats
{
    public static class MoreSlugcatsEnums
    {
        public static class AbstractObjectType
        {
            public static readonly AbstractPhysicalObject.AbstractObjectType SingularityBomb = new AbstractPhysicalObject.AbstractObjectType("SingularityBomb");
        }

        public static class SlugcatStatsName
        {
            public static readonly string Artificer = "Artificer";
        }
    }

    public class SingularityBomb : UpdatableAndDeletable
    {
        public readonly BodyChunk firstChunk;
        public readonly Creature thrownBy;

        // Makes the bomb at pos, thrown by a creature or by nobody, and puts it in the room.
        public SingularityBomb(Room room, Vector2 pos, Creature thrownBy)
        {
            firstChunk = new BodyChunk(pos);
            this.thrownBy = thrownBy;
            room.AddObject(this);
        }

        // Every creature within the blast dies, killed by the thrower.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Explode()
        {
            // The game's method holds seven values ahead of the loop counters, which the mod
            // loads as locals 7 and 8: these keep those places.
            object slot0, slot1, slot2, slot3, slot4, slot5, slot6;
            for (int m = 0; m < room.physicalObjects.Length; m++)
            {
                for (int n = 0; n < room.physicalObjects[m].Count; n++)
                {
                    Creature creature = room.physicalObjects[m][n] as Creature;
                    if (creature != null && Vector2.Distance(creature.mainBodyChunk.pos, firstChunk.pos) < 300f)
                    {
                        if (thrownBy != null)
                        {
                            creature.killTag = thrownBy.abstractCreature;
                        }
                        // The game reads the creature again for this call, which the mod replaces.
                        (room.physicalObjects[m][n] as Creature).Die();
                    }
                }
            }
        }
    }
}
