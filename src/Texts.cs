/*
 * Holds localized UI strings as English/Japanese pairs. Get returns the Japanese text when the
 * selected Unity Localization locale code starts with "ja", and English otherwise. When arguments
 * are given, it fills {0}-style placeholders with string.Format.
 */
#nullable enable
using System.Collections.Generic;
using UnityEngine.Localization.Settings;

namespace AF_TaxTerminal;

// [英語, 日本語]
internal static class Texts
{
    private static readonly Dictionary<string, (string en, string ja)> table = new()
    {
        ["Open"]         = ("[interact] Open terminal",          "[interact]キーで端末を開く"),
        ["ConfirmTitle"] = ("Confirm Order",                     "注文の確認"),
        ["ConfirmBody"]  = ("{0}\nOrder for ${1}K?\nMoney ${2}K > ${3}K",
                            "{0}\n${1}K で注文しますか？\n所持金 ${2}K > ${3}K"),
        ["Yes"]          = ("Yes",                               "はい"),
        ["No"]           = ("No",                                "いいえ"),
        ["OrderLimit"]   = ("You can order up to {0} items",     "注文は{0}個までです"),
        ["PurchaseLimit"] = ("Purchase limit reached",           "購入上限に達しています"),
        ["NoMoney"]      = ("Not enough money (${0}K)",          "所持金が足りません(${0}K)"),
        ["Ordered"]      = ("Ordered {0} (${1}K)",               "{0}を注文しました(${1}K)"),
        ["Refunded"]     = ("No space for {0} (Refunded ${1}K)",
                            "{0}は置き場所が無く届きませんでした(${1}K を返金)"),
        ["OrderedMark"]  = ("(ordered)",                         "(注文済み)"),
        ["OrdersTitle"]  = ("ORDERS {0}/{1}",                    "注文中 {0}/{1}"),
        ["NoOrders"]     = ("No orders",                         "注文はありません"),
        ["Cancel"]       = ("Cancel",                            "取消"),
        ["CancelTitle"]  = ("Cancel Order",                      "注文の取消"),
        ["CancelBody"]   = ("{0}\nRefund ${1}K",                 "{0}\n${1}K を返金します"),
    };

    private static bool IsJapanese()
    {
        // With no selected locale the code is null, so English is used.
        string? code = LocalizationSettings.SelectedLocale?.Identifier.Code;
        return code != null && code.StartsWith("ja");
    }

    internal static string Get(string key, params object[] args)
    {
        // An unknown key returns the key itself, so a mistyped key shows up on screen instead of
        // throwing.
        if (!table.TryGetValue(key, out var t)) return key;
        string s = IsJapanese() ? t.ja : t.en;
        // For example, Get("OrdersTitle", 2, 3) gives "ORDERS 2/3" in English. With no arguments
        // the text is returned unformatted.
        return args.Length == 0 ? s : string.Format(s, args);
    }
}
