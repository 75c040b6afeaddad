/*
 * These xUnit tests start a fresh game through the example host, drive it with text actions, and
 * check the text it returns. They also check shared static state: DeliveryManager.Orders,
 * Game.money, the plugin's config entries and the terminal GameObject. Orders and Harmony patches
 * are static and would otherwise carry over between tests, so every test calls Load before
 * anything else.
 */
#nullable enable
using AF_TaxTerminal;
using AF_TaxTerminal.Delivery;
using AF_TaxTerminal.Terminal;
using HarmonyLib;
using UnityEngine;
using Xunit;
using Plugin = AF_TaxTerminal.AF_TaxTerminal;

namespace Tests;

// Each test starts a new game through the example host and plays the player's actions.
public class JobTests
{
    /// <summary>
    /// Resets shared state before a new game starts. Unpatch removes the previous test's patches,
    /// and the null check covers the first run, when no plugin instance exists yet. Clearing Orders
    /// keeps earlier orders out of the new game.
    /// </summary>
    internal static void Load()
    {
        Plugin.Instance?.Unpatch();
        DeliveryManager.Orders.Clear();
        Player.Start();
    }

    /// <summary>
    /// Returns whatever Player.Do prints for the actions, so the tests can search it for screen
    /// lines.
    /// </summary>
    internal static string Play(params string[] actions) => Player.Do(actions);
    /// <summary>
    /// Prepends "Item " to the short name, so "Gun" becomes "Item Gun". The same full key is used
    /// in itemsPurchased below.
    /// </summary>
    internal static Item Item(string name) => DeliveryManager.FindItem("Item " + name)!;
    /// <summary>
    /// Looked up by name on every access, so after a scene change it finds the new terminal, not a
    /// stale one.
    /// </summary>
    private static GameObject Terminal => GameObject.Find("AF_TaxTerminal")!;
    /// <summary>
    /// The tests read slot 1 for the screen's texture and glow, and slot 2 for the blinking light.
    /// </summary>
    private static Material Material(int i) => Terminal.GetComponent<MeshRenderer>().sharedMaterials[i];

    [Fact]
    public void Load_BindsConfigPatchesAndAddsNetwork()
    {
        var log = new StringWriter();
        Console.SetOut(log);
        Load();
        // These are the default FeeRate, MinFee and MaxOrders values bound at load.
        Assert.Equal((35, 2, 3), (Plugin.FeeRate!.Value, Plugin.MinFee!.Value, Plugin.MaxOrders!.Value));
        Play("config MaxOrders 20");
        // Setting 20 reads back as 10, so MaxOrders is capped at 10.
        Assert.Equal(10, Plugin.MaxOrders.Value);
        var patched = Harmony.GetAllPatchedMethods().Select(m => m.DeclaringType);
        Assert.Contains(typeof(TruckScreenText), patched);
        Assert.Contains(typeof(ShopManager), patched);
        Assert.NotNull(Plugin.Instance.GetComponent<DeliveryNetwork>());
        Assert.Contains("AF_TaxTerminal v1.0.0 has loaded!", log.ToString());
    }

    [Fact]
    public void Terminal_StandsBesideTheScreenAndBlinks()
    {
        Load();
        Play("level");
        GameObject terminal = Terminal;
        Assert.Equal("(-3.00, -1.10, 1.90)", terminal.transform.position.ToString());
        Assert.Equal(new Vector3(3, 3, 3), terminal.transform.localScale);
        // The repeated Body resumes its submesh; the Screen quad is fanned with reversed winding, X mirrored.
        Mesh mesh = terminal.GetComponent<MeshFilter>().sharedMesh!;
        // There are three submeshes, and the first one has 24 indices, which is 8 triangles.
        Assert.Equal((3, 24), (mesh.subMeshCount, mesh.GetTriangles(0).Length));
        Assert.Equal(new[] { 12, 14, 13, 12, 15, 14 }, mesh.GetTriangles(1));
        Assert.Equal(new Vector3(0.2f, -0.3f, -0.15f), mesh.vertices[12]);
        GameObject.Find("Truck Screen")!.transform.localRotation = Quaternion.Euler(0, 90, 0);
        Time.time = 0.2f;
        Play("frames 1");
        // After a frame, the terminal has moved with the rotated screen, so its position is
        // recomputed from the screen every frame.
        Assert.Equal("(-0.10, -1.10, 9.00)", terminal.transform.position.ToString());
        // At Time.time 0.2 the light glows red at double strength. At 0.7 it is black, so the
        // blink follows the clock.
        Assert.Equal(Color.red * 2f, Material(2).GetColor("_EmissionColor"));
        Time.time = 0.7f;
        Play("frames 1");
        Assert.Equal(Color.black, Material(2).GetColor("_EmissionColor"));
        Assert.Equal("screen_off.png", Material(1).mainTexture!.name);

        Play("shop");
        // The old object compares equal to null under Unity's rules, yet the shop scene holds a
        // new terminal with the same name.
        Assert.True(terminal == null);
        Assert.NotNull(GameObject.Find("AF_TaxTerminal"));
        Game.Load("arena");
        Play("frames 1");
        // No terminal is created in the arena scene.
        Assert.Null(GameObject.Find("AF_TaxTerminal"));
    }

    [Fact]
    public void Open_ShowsPromptThenBothPanesAndEscapeCloses()
    {
        Load();
        Assert.Contains("Open terminal", Play("level", "look", "frames 1"));
        // Looking at the terminal brightens the screen glow to 1.2 times white.
        Assert.Equal(Color.white * 1.2f, Material(1).GetColor("_EmissionColor"));
        string screen = Play("interact", "frames 1");
        Assert.DoesNotContain("Open terminal", screen);
        // Fees are listed in alphabetical order, from Cart at $12K down to Health Pack at $2K.
        Assert.Contains("[Left] DELIVERY  $0K\n    Cart  $12K\n    Drone  $7K\n    Grenade  $2K\n    Gun  $4K\n    Health Pack  $2K", screen);
        Assert.Contains("[Right] ORDERS 0/3\n    No orders", screen);
        Assert.DoesNotContain("DELIVERY", Play("esc"));
    }

    [Fact]
    public void Order_ChargesTheFeeAndListsIt()
    {
        Load();
        Assert.Contains("<Confirm Order> Gun / Order for $4K? / Money $20K > $16K",
            Play("money 20", "level", "look", "interact", "click Gun"));
        string screen = Play("yes");
        Assert.Contains("* Ordered Gun ($4K) (green)", screen);
        Assert.Contains("DELIVERY  $16K", screen);
        Assert.Contains("<color=#808080>Gun  $4K  (ordered)</color>", screen);
        Assert.Contains("ORDERS 1/3\n    Gun  $4K  <color=#ff6040>[Cancel]</color>", screen);
        // A Drone costs $7K, more than the $1K available, so no confirm dialog opens.
        Assert.DoesNotContain("Confirm", Play("money 1", "click Drone"));
    }

    [Fact]
    public void Cancel_RefundsAndEmptiesTheList()
    {
        Load();
        Play("money 20", "level", "look", "interact", "click Gun", "yes");
        DeliveryManager.Order order = DeliveryManager.Orders[0];
        Assert.Contains("<Cancel Order> Gun / Refund $4K", Play("click Cancel"));
        Assert.Contains("money $20K", Play("yes"));
        Assert.Contains("ORDERS 0/3\n    No orders", Play("frames 1"));
        // An order no longer listed refunds nothing.
        DeliveryManager.Cancel(order);
        // Money stays at $20K.
        Assert.Equal(20, Game.money);
    }

    [Fact]
    public void Delivery_PutsOrdersOnFittingSpotsAndRefundsTheRest()
    {
        Load();
        Play("money 50", "level", "look", "interact", "click Health", "yes", "click Drone", "yes", "click Drone", "yes");
        string screen = Play("shop");
        Assert.Contains("small spot: Health Pack\nsmall spot: Grenade\nmedium spot: Drone\nlarge spot: Cart", screen);
        // Health Pack $2K plus two Drones at $7K each takes $50K down to $34K. There is only one
        // medium spot, so the second Drone is refunded: $34K plus $7K gives $41K.
        Assert.Contains("money $41K\n* No space for Drone (Refunded $7K) (red)", screen);
        Assert.Empty(DeliveryManager.Orders);
    }

    [Fact]
    public void Multiplayer_ClientOrdersAndCancelsThroughTheMaster()
    {
        Load();
        // The limit is set to 1 while this side is still the master.
        string screen = Play("config MaxOrders 1", "client", "money 20", "level", "look", "interact", "click Gun", "yes");
        Assert.Contains("money $16K\n* Ordered Gun ($4K) (green)", screen);
        Assert.Contains("ORDERS 1/1\n    Gun", screen);
        // The client keeps the master's last limit.
        Assert.DoesNotContain("Confirm", Play("config MaxOrders 5", "click Drone"));
        Assert.Contains("money $20K", Play("click Cancel", "yes"));
        // After the cancel round trip, the count shows the new limit of 5.
        Assert.Contains("ORDERS 0/5\n    No orders", Play("frames 1"));
    }

    [Fact]
    public void Language_FollowsTheSelectedLocale()
    {
        Load();
        Assert.Contains("キーで端末を開く", Play("lang ja-JP", "level", "look"));
        Assert.Contains("注文中 0/3\n    注文はありません", Play("interact"));
        // French has no strings here, so the English text is shown.
        Assert.Contains("ORDERS 0/3", Play("esc", "lang fr", "interact"));
    }

    [Fact]
    public void TryOrder_RefusesOverTheLimitsAndWithoutMoney()
    {
        Load();
        Game.money = 1;
        Assert.False(DeliveryManager.TryOrder(Item("Gun"), out string msg));
        Assert.Equal("Not enough money ($1K)", msg);
        Game.money = 100;
        Assert.True(DeliveryManager.TryOrder(Item("Cart"), out _));
        // The pending Cart order counts toward the Cart purchase limit.
        Assert.False(DeliveryManager.TryOrder(Item("Cart"), out msg));
        Assert.Equal("Purchase limit reached", msg);
        // Clearing Orders directly gives no refund, so money stays at $88K.
        DeliveryManager.Orders.Clear();
        StatsManager.instance.itemsPurchased["Item Cart"] = 1;
        // With no pending orders, the recorded purchase alone still blocks the Cart.
        Assert.False(DeliveryManager.TryOrder(Item("Cart"), out _));
        for (int i = 0; i < 3; i++) DeliveryManager.TryOrder(Item("Gun"), out _);
        Assert.False(DeliveryManager.TryOrder(Item("Gun"), out msg));
        Assert.Equal("You can order up to 3 items", msg);
        // Cart $12K plus three Guns at $4K each takes $100K down to $76K. The fourth Gun is
        // refused by the three-order limit.
        Assert.Equal(100 - 12 - 3 * 4, Game.money);
    }

    [Fact]
    public void Multiplayer_RefusedRequestAnswersRedAndChangesNothing()
    {
        Load();
        Play("client", "money 1");
        DeliveryNetwork.RequestOrder(Item("Gun"));
        // The master's refusal reaches the client after one frame.
        Assert.Contains("money $1K\n* Not enough money ($1K) (red)", Play("frames 1"));
        Assert.Empty(DeliveryManager.Orders);
    }
}
