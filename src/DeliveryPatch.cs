#nullable enable
using AF_TaxTerminal.Delivery;
using HarmonyLib;

namespace AF_TaxTerminal;

[HarmonyPatch(typeof(ShopManager))]
internal static class DeliveryPatch
{
    [HarmonyPrefix, HarmonyPatch("ShopPopulateItemVolumes")]
    private static void ShopPopulateItemVolumes_Prefix(ShopManager __instance)
    {
        // Ordered items take their spots before the shop stocks the rest.
        DeliveryManager.Deliver(__instance);
    }
}
