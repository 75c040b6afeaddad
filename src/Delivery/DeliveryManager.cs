/*
 * Keeps the run's list of paid orders and the money that moves with them. TryOrder checks the
 * order cap, the purchase limit and funds through CanOrder, then charges the fee up front and
 * records it on the order. Cancel refunds that recorded fee. Deliver places each order in a free
 * shop spot or refunds it, then empties the list. Every change ends in Changed, which refreshes
 * the terminal menu and shares the list over the network.
 */
#nullable enable
using System.Collections.Generic;
using System.Linq;
using AF_TaxTerminal.Terminal;
using UnityEngine;

namespace AF_TaxTerminal.Delivery;

// 注文の受付・取消と、次のショップでの配達。注文の確定は master かシングルプレイで行う。
internal static class DeliveryManager
{
    internal class Order
    {
        internal Item item = null!;
        internal int fee;
    }

    /// <summary>
    /// Entry order is kept, and Deliver walks it in that order, so earlier orders get first pick of
    /// matching spots.
    /// </summary>
    internal static readonly List<Order> Orders = new();

    internal static IEnumerable<Item> GetItems() => StatsManager.instance.itemDictionary.Values.OrderBy(GetName);
    internal static string GetName(Item item) => item.itemName;

    /// <summary>The network sends this key, not the item.</summary>
    internal static string GetKey(Item item) => item.name;
    internal static Item? FindItem(string key) =>
        StatsManager.instance.itemDictionary.TryGetValue(key, out Item item) ? item : null;

    /// <summary>Average price in $K times ShippingCostRate %, rounded half up, at least MinShippingCost.</summary>
    internal static int GetFee(Item item)
    {
        float average = (item.valueMin + item.valueMax) / 2f;
        // Example: valueMin 1 and valueMax 4 give an average of 2.5. At a rate of 100 that is 2.5,
        // which rounds away from zero to 3.
        int fee = (int)System.Math.Round(average * AF_TaxTerminal.FeeRate!.Value / 100f, System.MidpointRounding.AwayFromZero);
        return System.Math.Max(fee, AF_TaxTerminal.MinFee!.Value);
    }

    internal static bool IsOrderedHere(Item item) => Orders.Any(o => o.item == item);

    internal static bool CanOrder(Item item, out string reason)
    {
        int money = SemiFunc.StatGetRunCurrency();
        // The checks run in sequence, so only the first failing rule's reason is reported.
        if (Orders.Count >= DeliveryNetwork.MaxOrders) reason = Texts.Get("OrderLimit", DeliveryNetwork.MaxOrders);
        // Orders count toward the purchase limit, as they will be bought at the shop.
        else if (item.maxPurchase && StatsManager.instance.itemsPurchased[GetKey(item)] + Orders.Count(o => o.item == item) >= item.maxPurchaseAmount)
            reason = Texts.Get("PurchaseLimit");
        else if (money < GetFee(item)) reason = Texts.Get("NoMoney", money);
        else { reason = ""; return true; }
        return false;
    }

    internal static bool TryOrder(Item item, out string msg)
    {
        if (!CanOrder(item, out msg)) return false;
        int fee = GetFee(item);
        // Money is taken before the order is added, and Changed runs last so the menu and network
        // see both changes.
        SemiFunc.StatSetRunCurrency(SemiFunc.StatGetRunCurrency() - fee);
        Orders.Add(new Order { item = item, fee = fee });
        msg = Texts.Get("Ordered", GetName(item), fee);
        Changed();
        return true;
    }

    /// <summary>An order no longer listed refunds nothing.</summary>
    internal static void Cancel(Order order)
    {
        if (!Orders.Remove(order)) return;
        SemiFunc.StatSetRunCurrency(SemiFunc.StatGetRunCurrency() + order.fee);
        Changed();
    }

    /// <summary>Before the shop fills its spots: each order takes a free spot of its size or is refunded.</summary>
    internal static void Deliver(ShopManager shop)
    {
        foreach (Order order in Orders)
        {
            // Only an empty spot whose volume equals the item's volume qualifies. A larger free
            // spot is not used.
            ItemVolume? spot = shop.itemVolumes.Find(v => v.item == null && v.itemVolume == order.item.itemVolume);
            if (spot != null) { shop.SpawnItem(order.item, spot); continue; }
            SemiFunc.StatSetRunCurrency(SemiFunc.StatGetRunCurrency() + order.fee);
            SemiFunc.UIFocusText(Texts.Get("Refunded", GetName(order.item), order.fee), Color.white, Color.red, 3f);
        }
        // Orders is cleared after the loop rather than inside it, because removing entries while
        // enumerating the list would throw.
        Orders.Clear();
        Changed();
    }

    private static void Changed()
    {
        TerminalMenu.Refresh();
        DeliveryNetwork.Share();
    }
}
