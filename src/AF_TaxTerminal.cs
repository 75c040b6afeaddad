/*
 * Entry point of the plugin. On load it stores a static reference to itself, detaches and hides
 * its game object, binds three delivery settings, applies every Harmony patch in the assembly, and
 * attaches the delivery network component. Other code reads the settings through the static
 * entries and logs through the static Logger, so both depend on Awake having run first.
 */
#nullable enable
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;

namespace AF_TaxTerminal;

[BepInPlugin(PluginInfo.PLUGIN_GUID, PluginInfo.PLUGIN_NAME, PluginInfo.PLUGIN_VERSION)]
public class AF_TaxTerminal : BaseUnityPlugin
{
    internal static ConfigEntry<int>? FeeRate;
    internal static ConfigEntry<int>? MinFee;
    internal static ConfigEntry<int>? MaxOrders;

    internal static AF_TaxTerminal Instance { get; private set; } = null!;
    internal new static ManualLogSource Logger => Instance._logger;
    private ManualLogSource _logger => base.Logger;
    internal Harmony? Harmony { get; set; }

    private void Awake()
    {
        Instance = this;
        // Moving the object to the scene root and marking it HideAndDontSave hides it from the
        // hierarchy and keeps it out of scene saving, so it no longer shares a parent's lifetime.
        this.gameObject.transform.parent = null;
        this.gameObject.hideFlags = HideFlags.HideAndDontSave;

        BindConfig();
        Patch();
        gameObject.AddComponent<Delivery.DeliveryNetwork>();

        Logger.LogInfo($"{Info.Metadata.GUID} v{Info.Metadata.Version} has loaded!");
    }

    private void BindConfig()
    {
        FeeRate = Config.Bind("Delivery", "ShippingCostRate", 35, new ConfigDescription(
            "商品の平均価格に対する送料の割合（%）",
            new AcceptableValueRange<int>(0, 100)));
        MinFee = Config.Bind("Delivery", "MinShippingCost", 2, new ConfigDescription(
            "送料の最低額（$K）",
            new AcceptableValueRange<int>(0, 50)));
        MaxOrders = Config.Bind("Delivery", "MaxOrders", 3, new ConfigDescription(
            "次のショップまでに注文できる最大数",
            new AcceptableValueRange<int>(1, 10)));
    }

    internal void Patch()
    {
        // The Harmony instance is created once and reused, so repeated Patch calls share the id
        // that Unpatch later removes.
        Harmony ??= new Harmony(Info.Metadata.GUID);
        Harmony.PatchAll();
    }

    internal void Unpatch()
    {
        Harmony?.UnpatchAll(Harmony.Id);
    }

    private void Update() { }
}
