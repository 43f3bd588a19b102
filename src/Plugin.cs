/*
 * A BepInEx plugin that registers the options page and patches Artificer behavior through MonoMod
 * hooks, once the game finishes initializing its mods. IL hooks rewrite instructions inside the
 * swallow, craft, blast and singularity explosion methods. Each inserted delegate reads the
 * matching Options value at run time, so toggling a setting takes effect without reinstalling
 * hooks. One On hook resets blast cooldowns after the original method runs.
 */
using BepInEx;
using System;
using UnityEngine;
using BepInEx.Logging;
using MonoMod.Cil;
using MoreSlugcats;
using Mono.Cecil.Cil;

namespace opArtificer
{
    [BepInPlugin(AUTHOR + "." + MOD_ID, MOD_NAME, VERSION)]
    internal class Plugin : BaseUnityPlugin
    {
        public const string VERSION = "1.2.0";
        public const string MOD_NAME = "Overpowered Artificer";
        public const string MOD_ID = "op-artificer";
        public const string AUTHOR = "galvatec";

        /// <summary>
        /// Hides the inherited instance logger so the static hook methods can log through the
        /// class.
        /// </summary>
        public static new ManualLogSource Logger { get; private set; }
        /// <summary>
        /// Guards against repeated OnModsInit calls registering the menu and adding every hook a
        /// second time.
        /// </summary>
        private static bool isInit;

        public void OnEnable()
        {
            Logger = base.Logger;
            Logger.LogDebug("[" + AUTHOR + "] OP artificer has started.");
            On.RainWorld.OnModsInit += RainWorld_OnModsInit;
        }

        /// <summary>
        /// Runs the original first, then on its first call only, registers the options page and
        /// installs the hooks.
        /// </summary>
        private static void RainWorld_OnModsInit(On.RainWorld.orig_OnModsInit orig, RainWorld self)
        {
            orig(self);

            if (isInit) return;
            isInit = true;

            // The id is built the same way as the BepInPlugin GUID above.
            MachineConnector.SetRegisteredOI(AUTHOR + "." + MOD_ID, Options.instance);
            Logger.LogDebug("[" + AUTHOR + "] OP artificer finished setting up remix menu");

            // A failed IL match throws. That hook and every one after it in this block are then
            // not installed, and the error is only logged.
            try
            {
                IL.Player.SwallowObject += MakeSingularityBomb;
                On.Player.ClassMechanicsArtificer += InfiniteArtificerBlast;
                IL.Player.ClassMechanicsArtificer += InfiniteArtificerBlastDamage;
                IL.MoreSlugcats.SingularityBomb.Explode += SingularityExplode;
                IL.Player.SpitUpCraftedObject += ConvertExplosiveSpear;
                
                Logger.LogMessage("OP artificer is running!");
            }
            catch (Exception e)
            {
                Logger.LogError(e);
            }
        }

        /// <summary>
        /// After the food is subtracted, it skips one more instruction and replaces the next 12
        /// with a delegate. The delegate takes the Player left on the evaluation stack and pushes
        /// the object to spawn.
        /// </summary>
        static void ConvertExplosiveSpear(ILContext il)
        {
            ILCursor c = new ILCursor(il);

            c.GotoNext(MoveType.After,
                x => x.MatchCallvirt<AbstractRoom>("RemoveEntity"),
                x => x.MatchLdarg(0),
                x => x.MatchLdcI4(1),
                x => x.MatchCall<Player>("SubtractFood")
            );
            c.Index += 1;

            // The count must match the instruction sequence exactly, or the method's stack no
            // longer balances.
            c.RemoveRange(12);

            c.EmitDelegate<Func<Player, AbstractPhysicalObject>>((player) =>
            {
                return Options.makeSingularity.Value ?
                new AbstractPhysicalObject(
                    player.room.world,
                    MoreSlugcatsEnums.AbstractObjectType.SingularityBomb,
                    null,
                    player.room.GetWorldCoordinate(player.mainBodyChunk.pos),
                    player.room.game.GetNewID()
                ) :
                new AbstractSpear(
                    player.room.world,
                    null,
                    player.abstractCreature.pos,
                    player.room.game.GetNewID(),
                    true
                );
            });
        }

        /// <summary>
        /// Cuts the 8 instructions that follow the killTag store and the bomb load. The delegate
        /// decides whether each caught creature dies.
        /// </summary>
        static void SingularityExplode(ILContext il)
        {
            ILCursor c = new ILCursor(il);

            c.GotoNext(
                MoveType.After,
                x => x.MatchStfld<Creature>("killTag"),
                x => x.MatchLdarg(0)
            );

            c.RemoveRange(8);

            // Locals 7 and 8 are used as the layer and object indexes into room.physicalObjects.
            c.Emit(OpCodes.Ldloc, 7);
            c.Emit(OpCodes.Ldloc, 8);

            c.EmitDelegate<Action<SingularityBomb, int, int>>((bomb, m, n) =>
            {
                Creature creature = bomb.room.physicalObjects[m][n] as Creature;
                // Only a Player of the Artificer class is spared, and only while immunity is
                // enabled. Every other creature still dies.
                if (!(Options.immuneSingularity.Value && creature is Player player && player.SlugCatClass == MoreSlugcatsEnums.SlugcatStatsName.Artificer))
                {
                    creature.Die();
                }
            });
        }

        /// <summary>
        /// Runs after the original each frame and clears the jump flag, counter and both cooldowns.
        /// As a result, the next jump or parry is never blocked.
        /// </summary>
        static void InfiniteArtificerBlast(On.Player.orig_ClassMechanicsArtificer orig, Player self)
        {
            orig(self);
            if (Options.infiniteBlasts.Value)
            {
                self.pyroJumpped = false;
                self.pyroJumpCounter = 0;
                self.pyroParryCooldown = 0;
                self.pyroJumpCooldown = 0f;
            }
        }

        /// <summary>
        /// Inserts code right after SetKillTag is called on the stunned creature. It passes local
        /// 21 as the creature and the player as the source.
        /// </summary>
        static void InfiniteArtificerBlastDamage(ILContext il)
        {
            ILCursor c = new ILCursor(il);

            c.GotoNext(MoveType.Before,
            x => x.MatchCall<Creature>("get_abstractCreature"),
            x => x.MatchCallvirt<Creature>("SetKillTag")
            );

            // From the Before position, this steps past both matched calls so the insertion
            // follows SetKillTag.
            c.Index += 2;

            c.Emit(OpCodes.Ldloc, 21);
            c.Emit(OpCodes.Ldarg_0);

            c.EmitDelegate<Action<Creature, Creature>>((creature, artificerBase) =>
            {
                if (Options.stunDamage.Value)
                {
                    artificerBase.room.PlaySound(SoundID.Slugcat_Eat_Meat_B, artificerBase.mainBodyChunk);
                    artificerBase.room.PlaySound(SoundID.Drop_Bug_Grab_Creature, artificerBase.mainBodyChunk, false, 1f, 0.76f);
                    // Deals 2 explosion damage, with 15 as the stun argument, from the player's
                    // first body chunk.
                    creature.Violence(artificerBase.bodyChunks[0], new Vector2(0f, 0f), creature.firstChunk, null, Creature.DamageType.Explosion, 2f, 15f);
                }
            });
        }

        /// <summary>
        /// In SwallowObject, it moves past the player, room and world loads and one more
        /// instruction. It then discards that instruction's value and pushes the chosen object type
        /// instead.
        /// </summary>
        static void MakeSingularityBomb(ILContext il)
        {
            ILCursor c = new ILCursor(il);

            c.GotoNext(MoveType.Before,
                x => x.MatchLdarg(0),
                x => x.MatchLdfld<UpdatableAndDeletable>("room"),
                x => x.MatchLdfld<Room>("world")
            );
            c.Index += 4;

            // Discards the value pushed by the fourth instruction, so that the delegate's result
            // takes its place on the stack.
            c.Emit(OpCodes.Pop);

            c.EmitDelegate<Func<AbstractPhysicalObject.AbstractObjectType>>(() =>
            {
                return (Options.makeSingularity.Value ? 
                    MoreSlugcatsEnums.AbstractObjectType.SingularityBomb : 
                    AbstractPhysicalObject.AbstractObjectType.ScavengerBomb
                );
            });
        }
    }
}
