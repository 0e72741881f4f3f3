using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using HarmonyLib;
using UnityEngine;

/// <summary>
/// Puts UeiInput into the player camera's update: prepared before it runs, and asked in place of
/// Input for every key the update reads.
/// </summary>
[HarmonyPatch(typeof(PlayerCamera), "Update")]
internal static class UeiPlayerCameraPatch
{
    private static void Prefix(PlayerCamera __instance)
    {
        UeiInput.PreparePlayerInput(__instance);
    }

    private static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions)
    {
        foreach (CodeInstruction instruction in instructions)
        {
            // Only the KeyCode overloads of GetKey, GetKeyDown and GetKeyUp have a UeiInput twin.
            if (instruction.opcode == OpCodes.Call && instruction.operand is MethodInfo method &&
                method.DeclaringType == typeof(Input))
            {
                MethodInfo replacement = typeof(UeiInput).GetMethod(
                    method.Name,
                    BindingFlags.Static | BindingFlags.NonPublic,
                    null,
                    new[] { typeof(KeyCode) },
                    null);
                ParameterInfo[] parameters = method.GetParameters();
                if (replacement != null && parameters.Length == 1 && parameters[0].ParameterType == typeof(KeyCode))
                {
                    instruction.operand = replacement;
                }
            }
            yield return instruction;
        }
    }
}
