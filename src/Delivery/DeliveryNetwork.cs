/*
 * Relays delivery orders between players with Photon events. DeliveryManager does the ordering and
 * cancelling, and this class only carries item keys and fees between players. The master answers
 * each order with a message and a success flag for the sender, and pushes its whole order list and
 * limit to the other players. Clients never change their own list locally. They see a change only
 * when the master calls Share, and each list event replaces their list completely. The component
 * has to be enabled, because only a registered callback target gets OnEvent.
 */
#nullable enable
using System.Linq;
using AF_TaxTerminal.Terminal;
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;

namespace AF_TaxTerminal.Delivery;

// マルチプレイ: クライアントの注文・取消は master に送り、master が注文一覧と上限を全員に配る。
internal class DeliveryNetwork : MonoBehaviour, IOnEventCallback
{
    /// <summary>
    /// OnEvent tells the messages apart only by these values, so each must stay distinct from other
    /// custom event codes used in the room.
    /// </summary>
    private const byte OrderCode = 181, CancelCode = 182, ResultCode = 183, ListCode = 184;
    /// <summary>
    /// Stays null until the first list event arrives. Nothing here resets it, so a client keeps the
    /// last limit it received.
    /// </summary>
    private static int? sharedMax;

    /// <summary>A client follows the MaxOrders that the master sent last, once it has.</summary>
    internal static int MaxOrders => SemiFunc.IsMasterClientOrSingleplayer() || sharedMax == null
        ? AF_TaxTerminal.MaxOrders!.Value : sharedMax.Value;

    /// <summary>
    /// Registering with PhotonNetwork is what routes events to OnEvent, so a disabled component
    /// misses every message.
    /// </summary>
    private void OnEnable() => PhotonNetwork.AddCallbackTarget(this);
    private void OnDisable() => PhotonNetwork.RemoveCallbackTarget(this);

    /// <summary>
    /// Only the item's string key travels, not the Item itself. The master resolves the key again
    /// in OnEvent.
    /// </summary>
    internal static void RequestOrder(Item item) => Send(OrderCode, DeliveryManager.GetKey(item), ReceiverGroup.MasterClient);

    /// <summary>The master cancels its order of the same item and fee.</summary>
    internal static void RequestCancel(DeliveryManager.Order order) =>
        Send(CancelCode, new object[] { DeliveryManager.GetKey(order.item), order.fee }, ReceiverGroup.MasterClient);

    /// <summary>The master sends the order list (item keys and fees) and its MaxOrders to the others.</summary>
    internal static void Share()
    {
        if (!PhotonNetwork.InRoom || !PhotonNetwork.IsMasterClient) return;
        var orders = DeliveryManager.Orders;
        // Keys and fees are sent as two parallel arrays of equal length, and the receiver pairs
        // them by index.
        Send(ListCode, new object[] { orders.Select(o => DeliveryManager.GetKey(o.item)).ToArray(),
            orders.Select(o => o.fee).ToArray(), AF_TaxTerminal.MaxOrders!.Value }, ReceiverGroup.Others);
    }

    private static void Send(byte code, object content, ReceiverGroup receivers, int[]? actors = null) =>
        PhotonNetwork.RaiseEvent(code, content, new RaiseEventOptions { Receivers = receivers, TargetActors = actors },
            SendOptions.SendReliable);

    public void OnEvent(EventData photonEvent)
    {
        object? data = photonEvent.CustomData;
        switch (photonEvent.Code)
        {
            case OrderCode:
                // A key the master cannot resolve is dropped without any reply, so that client
                // sees no message at all.
                Item? item = DeliveryManager.FindItem((string)data!);
                if (item == null) return;
                bool ok = DeliveryManager.TryOrder(item, out string msg);
                // The message and flag are sent even when TryOrder refuses, so the client can show
                // the refusal.
                Send(ResultCode, new object[] { msg, ok }, ReceiverGroup.Others, new[] { photonEvent.Sender }); // to the sender only
                break;
            case CancelCode:
                object[] cancel = (object[])data!;
                // Key and fee must both match. If several orders match, Find takes the first one,
                // and a cancel that matches nothing is ignored.
                var order = DeliveryManager.Orders.Find(o => DeliveryManager.GetKey(o.item) == (string)cancel[0] && o.fee == (int)cancel[1]);
                if (order != null) DeliveryManager.Cancel(order);
                break;
            case ResultCode:
                object[] result = (object[])data!;
                // A granted order flashes green and a refusal flashes red, each for 3 seconds.
                SemiFunc.UIFocusText((string)result[0], Color.white, (bool)result[1] ? Color.green : Color.red, 3f);
                break;
            case ListCode:
                object[] list = (object[])data!;
                int[] fees = (int[])list[1];
                // Clearing before refilling means a client never keeps an order the master no
                // longer has.
                DeliveryManager.Orders.Clear();
                // Keys {a, b} with fees {12, 35} give two orders: a at fee 12, then b at 35.
                DeliveryManager.Orders.AddRange(((string[])list[0]).Select((k, i) => new DeliveryManager.Order { item = DeliveryManager.FindItem(k)!, fee = fees[i] }));
                sharedMax = (int)list[2];
                // The menu is redrawn only after both the list and the limit have been updated.
                TerminalMenu.Refresh();
                break;
        }
    }
}
