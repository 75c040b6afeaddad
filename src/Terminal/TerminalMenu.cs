/*
 * Builds and updates the terminal's two popup pages: a left page of orderable items with their
 * fees, and a right page of current orders with cancel buttons. Picking an entry opens a yes/no
 * confirmation. On yes, the host or a single player acts through DeliveryManager directly, while
 * other clients send a request through DeliveryNetwork. Refresh rewrites headers and item labels
 * in place and rebuilds the order list, using the item-to-button map filled during Open.
 */
#nullable enable
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using AF_TaxTerminal.Delivery;
using MenuLib;
using MenuLib.MonoBehaviors;
using UnityEngine;

namespace AF_TaxTerminal.Terminal;

// 端末の2ペイン表示。左に商品一覧、右に発送中の注文一覧。
internal static class TerminalMenu
{
    private static MenuButtonPopUp? popup;
    private static REPOPopupPage? listPage;
    private static REPOPopupPage? orderPage;
    private static readonly Dictionary<Item, REPOButton> itemButtons = new();

    /// <summary>
    /// The menu counts as open while the list page exists and is not yet in its Closing state.
    /// </summary>
    internal static bool IsOpen =>
        listPage != null && listPage.menuPage.currentPageState != MenuPage.PageState.Closing;

    internal static void Open()
    {
        REPOPopupPage page = MenuAPI.CreateREPOPopupPage(ListHeader(),
            REPOPopupPage.PresetSide.Left, false, true, 1.5f);
        listPage = page;
        page.onEscapePressed = () =>
        {
            // Escape closes the list page only when it is fully active, so a press during opening
            // or closing is ignored.
            if (page.menuPage.currentPageState == MenuPage.PageState.Active) page.ClosePage(true);
            return false;
        };
        // The map is cleared first, so Refresh only relabels buttons belonging to the latest list
        // page.
        itemButtons.Clear();
        foreach (Item item in DeliveryManager.GetItems())
        {
            page.AddElementToScrollView(scrollView =>
            {
                REPOButton b = MenuAPI.CreateREPOButton(ItemLabel(item), () => OnSelect(item), scrollView);
                // Each button is recorded against its item, so Refresh can change its label
                // without rebuilding the list.
                itemButtons[item] = b;
                return b.rectTransform;
            });
        }
        page.OpenPage(false);
        page.StartCoroutine(SlideIn(page));

        orderPage = MenuAPI.CreateREPOPopupPage(OrderHeader(),
            REPOPopupPage.PresetSide.Right, false, false, 1.5f);
        orderPage.onEscapePressed = () => false;
        RefreshOrders();
        orderPage.OpenPage(true);
        orderPage.StartCoroutine(SlideIn(orderPage));
    }

    private static void OnSelect(Item item)
    {
        // The refusal reason is discarded, so clicking an item that cannot be ordered does
        // nothing.
        if (!DeliveryManager.CanOrder(item, out string reason)) return;
        int fee = DeliveryManager.GetFee(item);
        // The dialog shows current money and the balance after the fee, e.g. 20 with fee 7 gives
        // "$20K > $13K".
        int money = SemiFunc.StatGetRunCurrency();
        string content = Texts.Get("ConfirmBody",
            DeliveryManager.GetName(item), fee, money, money - fee);
        OpenConfirm(Texts.Get("ConfirmTitle"), content, () => OnConfirm(item));
    }

    private static void OnConfirm(Item item)
    {
        // A non-host client only sends the request here, and no result text is shown at this
        // point.
        if (!SemiFunc.IsMasterClientOrSingleplayer())
        {
            DeliveryNetwork.RequestOrder(item);
            return;
        }
        bool ok = DeliveryManager.TryOrder(item, out string msg);
        // On the host the result message stays for 3 seconds, with green styling on success and
        // red otherwise.
        SemiFunc.UIFocusText(msg, Color.white, ok ? Color.green : Color.red, 3f);
    }

    private static void OnCancelSelect(DeliveryManager.Order order)
    {
        string content = Texts.Get("CancelBody",
            DeliveryManager.GetName(order.item), order.fee);
        OpenConfirm(Texts.Get("CancelTitle"), content, () => OnCancelConfirm(order));
    }

    private static void OnCancelConfirm(DeliveryManager.Order order)
    {
        if (!SemiFunc.IsMasterClientOrSingleplayer())
        {
            DeliveryNetwork.RequestCancel(order);
            return;
        }
        DeliveryManager.Cancel(order);
    }

    internal static void Refresh()
    {
        if (listPage != null)
        {
            listPage.headerTMP.text = ListHeader();
            foreach (var kv in itemButtons)
                if (kv.Value != null) kv.Value.labelTMP.text = ItemLabel(kv.Key);
        }
        RefreshOrders();
    }

    private static void RefreshOrders()
    {
        if (orderPage == null) return;
        orderPage.headerTMP.text = OrderHeader();

        // Old entries are hidden and destroyed before rebuilding. Passing true includes inactive
        // children, so none are left behind.
        foreach (REPOScrollViewElement e in orderPage.scrollView.GetComponentsInChildren<REPOScrollViewElement>(true))
        {
            e.visibility = false;
            Object.Destroy(e.gameObject);
        }
        // An empty order list shows a single "no orders" label instead of buttons.
        if (DeliveryManager.Orders.Count == 0)
        {
            orderPage.AddElementToScrollView(scrollView =>
                MenuAPI.CreateREPOLabel(Texts.Get("NoOrders"), scrollView).rectTransform);
        }
        foreach (DeliveryManager.Order order in DeliveryManager.Orders)
        {
            orderPage.AddElementToScrollView(scrollView =>
            {
                string label = $"{DeliveryManager.GetName(order.item)}  ${order.fee}K  <color=#ff6040>[{Texts.Get("Cancel")}]</color>";
                REPOButton b = MenuAPI.CreateREPOButton(label, () => OnCancelSelect(order), scrollView);
                return b.rectTransform;
            });
        }
        orderPage.scrollView.UpdateElements();
    }

    private static string ItemLabel(Item item)
    {
        string s = $"{DeliveryManager.GetName(item)}  ${DeliveryManager.GetFee(item)}K";
        // Items already ordered here are greyed out and tagged, but they keep their button and can
        // still be clicked.
        if (!DeliveryManager.IsOrderedHere(item)) return s;
        return $"<color=#808080>{s}  {Texts.Get("OrderedMark")}</color>";
    }

    private static string ListHeader() => $"DELIVERY  ${SemiFunc.StatGetRunCurrency()}K";
    private static string OrderHeader() => Texts.Get("OrdersTitle",
        DeliveryManager.Orders.Count, DeliveryNetwork.MaxOrders);

    private static void OpenConfirm(string header, string content, System.Action onYes)
    {
        // The popup component is added to the menu manager once and then reused. Its events are
        // replaced on every call, so Yes runs only the latest confirmation's action.
        if (popup == null) popup = MenuManager.instance.gameObject.AddComponent<MenuButtonPopUp>();
        popup.option1Event = new UnityEngine.Events.UnityEvent();
        popup.option2Event = new UnityEngine.Events.UnityEvent();
        popup.option1Event.AddListener(() => onYes());
        MenuManager.instance.PagePopUpTwoOptions(popup, header, null, Color.yellow, content,
            null, Texts.Get("Yes"), null, Texts.Get("No"), null, true);
    }

    // 1フレーム隠してから、ページを自分の高さ分だけ上にずらして表示する
    private static IEnumerator SlideIn(REPOPopupPage page)
    {
        // A page without a CanvasGroup is still moved, just without being hidden for the frame.
        CanvasGroup? group = page.menuPage.GetComponent<CanvasGroup>();
        if (group != null) group.alpha = 0f;
        yield return null;

        RectTransform rt = (RectTransform)page.menuPage.transform;
        // The target is the page's original position raised by the menu page's height plus the
        // popup rect's height.
        Vector2 pos = page.menuPage.originalPosition
            + Vector2.up * (rt.rect.height + page.rectTransform.rect.height);
        rt.localPosition = pos;

        if (group != null) group.alpha = 1f;
    }
}
