// Stand-in for the hook events that MonoMod's hook generator makes from the game's methods
// (namespaces On and IL) and for the runtime detours under them. The patching itself hands on
// to Lib.Harmony: IL manipulators run as a transpiler, On hooks are called from a prefix.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using HarmonyLib;
using MonoMod.Cil;
using MonoMod.RuntimeDetour.HookGen;

namespace MonoMod.RuntimeDetour.HookGen
{
    public static class HookEndpointManager
    {
        private static readonly Harmony harmony = new Harmony("MonoMod.RuntimeDetour.HookGen");
        // The On hooks and IL manipulators of each method, in the order they were added.
        private static readonly Dictionary<MethodBase, List<Delegate>> hooks = new Dictionary<MethodBase, List<Delegate>>();
        // Set while an orig runs the method, so that the prefix lets its body run.
        [ThreadStatic]
        private static bool runningOrig;

        /// <summary>
        /// MonoMod's HookEndpointManager.Add takes the method itself, while this stub looks it up
        /// by type and name with AccessTools.Method.
        /// </summary>
        public static void Add(Type type, string name, Delegate hook)
        {
            MethodBase method = AccessTools.Method(type, name);
            if (!hooks.TryGetValue(method, out List<Delegate> list))
            {
                hooks[method] = list = new List<Delegate>();
            }
            list.Add(hook);
            try
            {
                Apply(method);
            }
            catch
            {
                // A manipulator that fails leaves the method as it was.
                list.Remove(hook);
                Apply(method);
                throw;
            }
        }

        public static void Remove(Type type, string name, Delegate hook)
        {
            MethodBase method = AccessTools.Method(type, name);
            hooks[method].Remove(hook);
            Apply(method);
        }

        private static void Apply(MethodBase method)
        {
            harmony.Unpatch(method, HarmonyPatchType.All, harmony.Id);
            harmony.Patch(method, new HarmonyMethod(typeof(HookEndpointManager), nameof(Prefix)), transpiler: new HarmonyMethod(typeof(HookEndpointManager), nameof(Transpiler)));
        }

        private static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions, MethodBase original)
        {
            ILContext il = new ILContext(original, instructions.ToList());
            foreach (ILContext.Manipulator manipulator in hooks[original].OfType<ILContext.Manipulator>())
            {
                manipulator(il);
            }
            return il.Instrs;
        }

        private static bool Prefix(object __instance, object[] __args, MethodBase __originalMethod)
        {
            if (runningOrig)
            {
                runningOrig = false;
                return true;
            }
            List<Delegate> onHooks = hooks[__originalMethod].Where(hook => !(hook is ILContext.Manipulator)).ToList();
            if (onHooks.Count == 0)
            {
                return true;
            }
            CallHook(__originalMethod, onHooks, onHooks.Count - 1, __instance, __args);
            return false;
        }

        // The last hook added runs first; its orig runs the one added before it, and the first
        // one's orig runs the method's body with every manipulator applied.
        private static void CallHook(MethodBase method, List<Delegate> onHooks, int index, object self, object[] args)
        {
            if (index < 0)
            {
                runningOrig = true;
                method.Invoke(self, BindingFlags.DoNotWrapExceptions, null, args, null);
                return;
            }
            Delegate hook = onHooks[index];
            MethodInfo invoke = hook.GetType().GetMethod("Invoke");
            Type origType = invoke.GetParameters()[0].ParameterType;
            ParameterExpression[] parameters = origType.GetMethod("Invoke").GetParameters().Select(p => Expression.Parameter(p.ParameterType)).ToArray();
            Action<object[]> next = a => CallHook(method, onHooks, index - 1, a[0], a.Skip(1).ToArray());
            Expression call = Expression.Invoke(Expression.Constant(next), Expression.NewArrayInit(typeof(object), parameters.Select(p => Expression.Convert(p, typeof(object)))));
            Delegate orig = Expression.Lambda(origType, call, parameters).Compile();
            invoke.Invoke(hook, BindingFlags.DoNotWrapExceptions, null, new object[] { orig, self }.Concat(args).ToArray(), null);
        }
    }
}

namespace On
{
    public static class RainWorld
    {
        public delegate void orig_OnModsInit(global::RainWorld self);
        public delegate void hook_OnModsInit(orig_OnModsInit orig, global::RainWorld self);

        public static event hook_OnModsInit OnModsInit
        {
            add => HookEndpointManager.Add(typeof(global::RainWorld), "OnModsInit", value);
            remove => HookEndpointManager.Remove(typeof(global::RainWorld), "OnModsInit", value);
        }
    }

    public static class Player
    {
        public delegate void orig_ClassMechanicsArtificer(global::Player self);
        public delegate void hook_ClassMechanicsArtificer(orig_ClassMechanicsArtificer orig, global::Player self);

        public static event hook_ClassMechanicsArtificer ClassMechanicsArtificer
        {
            add => HookEndpointManager.Add(typeof(global::Player), "ClassMechanicsArtificer", value);
            remove => HookEndpointManager.Remove(typeof(global::Player), "ClassMechanicsArtificer", value);
        }
    }
}

namespace IL
{
    public static class Player
    {
        public static event ILContext.Manipulator SwallowObject
        {
            add => HookEndpointManager.Add(typeof(global::Player), "SwallowObject", value);
            remove => HookEndpointManager.Remove(typeof(global::Player), "SwallowObject", value);
        }

        public static event ILContext.Manipulator SpitUpCraftedObject
        {
            add => HookEndpointManager.Add(typeof(global::Player), "SpitUpCraftedObject", value);
            remove => HookEndpointManager.Remove(typeof(global::Player), "SpitUpCraftedObject", value);
        }

        public static event ILContext.Manipulator ClassMechanicsArtificer
        {
            add => HookEndpointManager.Add(typeof(global::Player), "ClassMechanicsArtificer", value);
            remove => HookEndpointManager.Remove(typeof(global::Player), "ClassMechanicsArtificer", value);
        }
    }
}

namespace IL.MoreSlugcats
{
    public static class SingularityBomb
    {
        public static event ILContext.Manipulator Explode
        {
            add => HookEndpointManager.Add(typeof(global::MoreSlugcats.SingularityBomb), "Explode", value);
            remove => HookEndpointManager.Remove(typeof(global::MoreSlugcats.SingularityBomb), "Explode", value);
        }
    }
}
