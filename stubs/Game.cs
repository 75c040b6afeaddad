// Stand-in for the host game: the members that the plug-in calls, and Game, which runs frames and scenes,
// keeps money, role, keys and locale, and prints what the player sees.
#nullable enable
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using MenuLib.MonoBehaviors;
using Photon.Pun;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;

public enum InputKey { Interact, Back }
public enum itemVolume { small, medium, large }

public static class SemiFunc
{
    public static bool RunIsLevel() => Game.scene == "level";
    public static bool RunIsShop() => Game.scene == "shop";
    public static bool RunIsLobby() => Game.scene == "lobby";
    public static int StatGetRunCurrency() => Game.money;
    public static void StatSetRunCurrency(int value) => Game.money = value;
    public static bool IsMasterClientOrSingleplayer() => !PhotonNetwork.InRoom || PhotonNetwork.IsMasterClient;
    public static bool InputDown(InputKey key) => Game.keys.Contains(key);
    /// <summary>
    /// In this stub, only the [interact] tag is replaced, and always with E; the game puts in the
    /// key currently bound for each tag.
    /// </summary>
    public static string InputDisplayReplaceTags(string text, string open, string close) => text.Replace("[interact]", open + "E" + close);
    public static void UIItemInfoText(object? item, string text) => Game.prompt = text;
    public static void UIFocusText(string text, Color color, Color flashColor, float time) => Game.focus = (text, flashColor, Time.time + time);
}

public class TruckScreenText : MonoBehaviour { private void Start() { } }

public class Item : Object
{
    public string itemName = "";
    public float valueMin, valueMax; // $K
    public itemVolume itemVolume;
    public bool maxPurchase;
    public int maxPurchaseAmount;
}

public class StatsManager : MonoBehaviour
{
    public static StatsManager instance = null!;
    public readonly Dictionary<string, Item> itemDictionary = new();
    public readonly Dictionary<string, int> itemsPurchased = new();
    private void Awake() => instance = this;
}

public class ItemVolume : MonoBehaviour { public itemVolume itemVolume; public Item? item; } // a shop spot

public class ShopManager : MonoBehaviour
{
    public static ShopManager instance = null!;
    public readonly List<ItemVolume> itemVolumes = new();
    private void Awake() => instance = this;

    // Puts the first item of its size on each free spot.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ShopPopulateItemVolumes()
    {
        foreach (ItemVolume v in itemVolumes)
            if (v.item == null) SpawnItem(StatsManager.instance.itemDictionary.Values.First(i => i.itemVolume == v.itemVolume), v);
    }

    public void SpawnItem(Item item, ItemVolume volume) => volume.item = item;
}

public class MenuPage : MonoBehaviour
{
    public enum PageState { Opening, Active, Closing }
    public PageState currentPageState;
    public Vector2 originalPosition;
}

public class MenuButtonPopUp : MonoBehaviour { public UnityEvent option1Event = new(), option2Event = new(); }

public class MenuManager : MonoBehaviour
{
    public static MenuManager instance = null!;
    private void Awake() => instance = this;

    public void PagePopUpTwoOptions(MenuButtonPopUp popUp, string header, object? extra1, Color headerColor, string text,
        object? extra2, string option1, object? extra3, string option2, object? extra4, bool richText) =>
        Game.popup = (popUp, header, text, option1, option2);
}

public static class Game
{
    public static string scene = "";
    public static int money;
    internal static readonly HashSet<InputKey> keys = new();
    internal static string? prompt;
    internal static (string text, Color color, float until)? focus;
    internal static (MenuButtonPopUp popUp, string header, string text, string yes, string no)? popup;
    private static GameObject? level;

    // A new game: nothing loaded, no money, singleplayer; camera, menus and items exist.
    public static void Reset()
    {
        foreach (GameObject g in Engine.all.ToArray()) Engine.Kill(g);
        Engine.doomed.Clear();
        Engine.routines.Clear();
        PhotonNetwork.Leave();
        LocalizationSettings.SelectedLocale = null;
        (scene, money, prompt, focus, popup) = ("", 0, null, null, null);
        keys.Clear();
        new GameObject("Main Camera").AddComponent<Camera>();
        LookAt(null);
        new GameObject("Managers", typeof(MenuManager), typeof(StatsManager));
        AddItem("Grenade", itemVolume.small, 4, 6, 0);
        AddItem("Health Pack", itemVolume.small, 1, 3, 0);
        AddItem("Gun", itemVolume.medium, 10, 14, 0);
        AddItem("Drone", itemVolume.medium, 16, 24, 0);
        AddItem("Cart", itemVolume.large, 30, 40, 1);
    }

    private static void AddItem(string name, itemVolume size, float min, float max, int limit)
    {
        var item = new Item { name = "Item " + name, itemName = name, itemVolume = size, maxPurchase = limit > 0, maxPurchaseAmount = limit,
            valueMin = min, valueMax = max };
        StatsManager.instance.itemDictionary[item.name] = item;
        StatsManager.instance.itemsPurchased[item.name] = 0;
    }

    // Each scene has a truck screen; the shop also has spots, which the master stocks.
    public static void Load(string name)
    {
        if (level != null) Engine.Kill(level);
        scene = name;
        level = new GameObject(name);
        var screen = new GameObject("Truck Screen", typeof(TruckScreenText));
        screen.transform.SetParent(level.transform, false);
        screen.transform.localPosition = new Vector3(2, 1.5f, 4);
        if (name != "shop") return;
        ShopManager shop = level.AddComponent<ShopManager>();
        foreach (itemVolume size in new[] { itemVolume.small, itemVolume.small, itemVolume.medium, itemVolume.large })
        {
            ItemVolume spot = level.AddComponent<ItemVolume>();
            spot.itemVolume = size;
            shop.itemVolumes.Add(spot);
        }
        PhotonNetwork.As(true, shop.ShopPopulateItemVolumes);
    }

    public static void Frame(int count = 1)
    {
        for (int i = 0; i < count; i++) { prompt = null; Engine.Frame(); keys.Clear(); }
    }

    public static void Press(InputKey key) => keys.Add(key); // down for the next frame

    // From 1.5 units in front of the target's collider center; null looks away.
    public static void LookAt(GameObject? target)
    {
        Transform cam = Camera.main.transform;
        cam.rotation = Quaternion.identity;
        cam.position = target == null ? new Vector3(0, 1.6f, -50) : target.GetComponent<Collider>().bounds.center - Vector3.forward * 1.5f;
    }

    public static void SetRole(string role) => (PhotonNetwork.InRoom, PhotonNetwork.IsMasterClient) = (true, role == "master");

    public static void SetLanguage(string code) =>
        LocalizationSettings.SelectedLocale = new Locale { Identifier = new LocaleIdentifier { Code = code } };

    public static void Click(string text) =>
        Pages().SelectMany(Rows).OfType<REPOButton>().FirstOrDefault(b => b.labelTMP.text.Contains(text))?.onClick();

    public static void Answer(bool yes)
    {
        if (popup is not { } p) return;
        popup = null;
        (yes ? p.popUp.option1Event : p.popUp.option2Event).Invoke();
    }

    public static string Screen()
    {
        var s = new StringBuilder().AppendLine($"money ${money}K");
        if (prompt != null) s.AppendLine("> " + prompt);
        if (focus is { } f && f.until > Time.time)
            s.AppendLine($"* {f.text} ({(f.color.Equals(Color.green) ? "green" : f.color.Equals(Color.red) ? "red" : "white")})");
        foreach (REPOPopupPage page in Pages())
        {
            s.AppendLine($"[{page.side}] {page.headerTMP.text}");
            foreach (REPOElement row in Rows(page)) s.AppendLine("    " + row.labelTMP.text);
        }
        if (popup is { } p) s.AppendLine($"<{p.header}> {p.text.Replace("\n", " / ")}  [{p.yes}] [{p.no}]");
        if (ShopManager.instance != null)
            foreach (ItemVolume v in ShopManager.instance.itemVolumes) s.AppendLine($"{v.itemVolume} spot: {v.item?.itemName}");
        return s.ToString();
    }

    private static IEnumerable<REPOPopupPage> Pages() =>
        Engine.live.OfType<REPOPopupPage>().Where(p => p.menuPage.currentPageState != MenuPage.PageState.Closing);

    private static IEnumerable<REPOElement> Rows(REPOPopupPage page) =>
        page.scrollView.GetComponentsInChildren<REPOScrollViewElement>(true).Where(e => e.visibility).Select(e => e.GetComponent<REPOElement>());
}
