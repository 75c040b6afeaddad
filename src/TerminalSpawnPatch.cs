/*
 * After a truck screen text starts in a level, shop or lobby, a terminal is spawned anchored to
 * that screen's transform, replacing any earlier one.
 */
#nullable enable
using AF_TaxTerminal.Terminal;
using HarmonyLib;

namespace AF_TaxTerminal;

[HarmonyPatch(typeof(TruckScreenText))]
internal static class TerminalSpawnPatch
{
    [HarmonyPostfix, HarmonyPatch("Start")]
    private static void Start_Postfix(TruckScreenText __instance)
    {
        if (!SemiFunc.RunIsLevel() && !SemiFunc.RunIsShop() && !SemiFunc.RunIsLobby()) return;
        TerminalObject.Spawn(__instance.transform);
    }
}
