// Stand-in for MonoMod's IL cursor (MonoMod.Cil). A manipulator edits the instructions of a
// game method as Lib.Harmony reads and writes them; Mono.Cecil's opcodes map to the runtime's.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using HarmonyLib;
using CecilOpCode = Mono.Cecil.Cil.OpCode;
using CecilOperandType = Mono.Cecil.Cil.OperandType;

namespace MonoMod.Cil
{
    /// <summary>
    /// MonoMod's MoveType also has AfterLabel, which this stub lacks.
    /// </summary>
    public enum MoveType
    {
        Before,
        After
    }

    public class ILContext
    {
        public delegate void Manipulator(ILContext il);

        public readonly MethodBase Method;
        public readonly List<CodeInstruction> Instrs;

        public ILContext(MethodBase method, List<CodeInstruction> instrs)
        {
            Method = method;
            Instrs = instrs;
        }
    }

    public class ILCursor
    {
        private static readonly Dictionary<short, OpCode> opCodes = typeof(OpCodes).GetFields().Select(f => (OpCode)f.GetValue(null)).ToDictionary(o => o.Value);

        public readonly ILContext Context;

        public ILCursor(ILContext context)
        {
            Context = context;
        }

        // The place between instructions: the next one is Instrs[Index].
        public int Index { get; set; }

        private List<CodeInstruction> Instrs => Context.Instrs;

        public ILCursor GotoNext(MoveType moveType, params Func<CodeInstruction, bool>[] predicates)
        {
            // This stub searches from Index every time, so repeating a MoveType.Before search
            // finds the same place again, whereas MonoMod's cursor starts one instruction past a
            // match it stopped before.
            for (int i = Index; i + predicates.Length <= Instrs.Count; i++)
            {
                if (predicates.Select((match, j) => match(Instrs[i + j])).All(matched => matched))
                {
                    Index = moveType == MoveType.After ? i + predicates.Length : i;
                    return this;
                }
            }
            throw new KeyNotFoundException("ILCursor found no match in " + Context.Method.DeclaringType + "::" + Context.Method.Name);
        }

        public void RemoveRange(int count)
        {
            // Branches to a removed instruction go to the one after it.
            List<Label> labels = Instrs.GetRange(Index, count).SelectMany(instr => instr.labels).ToList();
            Instrs.RemoveRange(Index, count);
            Instrs[Index].labels.AddRange(labels);
        }

        public ILCursor Emit(CecilOpCode opcode)
        {
            return Insert(new CodeInstruction(opCodes[opcode.Value]));
        }

        public ILCursor Emit(CecilOpCode opcode, int value)
        {
            // A local-variable opcode's int is the local's index.
            bool local = opcode.OperandType == CecilOperandType.InlineVar || opcode.OperandType == CecilOperandType.ShortInlineVar;
            object operand = local ? Instrs.Select(instr => instr.operand).OfType<LocalBuilder>().First(l => l.LocalIndex == value) : value;
            return Insert(new CodeInstruction(opCodes[opcode.Value], operand));
        }

        public ILCursor EmitDelegate<T>(T cb) where T : Delegate
        {
            return Insert(CodeInstruction.CallClosure(cb));
        }

        private ILCursor Insert(CodeInstruction instr)
        {
            Instrs.Insert(Index++, instr);
            return this;
        }
    }

    public static class ILPatternMatchingExt
    {
        public static bool MatchLdarg(this CodeInstruction instr, int index) => instr.IsLdarg(index);

        public static bool MatchLdcI4(this CodeInstruction instr, int value) => instr.LoadsConstant((long)value);

        public static bool MatchCall<T>(this CodeInstruction instr, string name) => Matches<T>(instr, OpCodes.Call, name);

        public static bool MatchCallvirt<T>(this CodeInstruction instr, string name) => Matches<T>(instr, OpCodes.Callvirt, name);

        public static bool MatchLdfld<T>(this CodeInstruction instr, string name) => Matches<T>(instr, OpCodes.Ldfld, name);

        public static bool MatchStfld<T>(this CodeInstruction instr, string name) => Matches<T>(instr, OpCodes.Stfld, name);

        // A member matches by its declaring type and name.
        private static bool Matches<T>(CodeInstruction instr, OpCode opcode, string name)
        {
            return instr.opcode == opcode && instr.operand is MemberInfo member && member.DeclaringType == typeof(T) && member.Name == name;
        }
    }
}
