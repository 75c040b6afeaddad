#nullable enable
// The example host: the mod loader's part, then the player's: an action a line, then what the screen shows.
using System.Reflection;
using BepInEx;
using UnityEngine;

Player.Start();
string? line;
while ((line = Console.ReadLine()) != null) Console.Write(Player.Do(line));

public static class Player
{
    private static BaseUnityPlugin plugin = null!;

    /// <summary>A new game, and the plug-in added to a new GameObject as BepInEx's chainloader does.</summary>
    public static void Start()
    {
        Game.Reset();
        Type type = Assembly.Load("AF_TaxTerminal").GetTypes().First(t => t.GetCustomAttribute<BepInPlugin>() != null);
        plugin = (BaseUnityPlugin)new GameObject("BepInEx_Manager").AddComponent(type);
    }

    /// <summary>Plays each action and a frame after it; returns the last screen.</summary>
    public static string Do(params string[] actions)
    {
        string screen = "";
        foreach (string action in actions) screen = Do(action);
        return screen;
    }

    private static string Do(string action)
    {
        string[] words = action.Trim().Split(' ', 2);
        string arg = words.Length > 1 ? words[1] : "";
        switch (words[0])
        {
            case "level" or "shop" or "lobby": Game.Load(words[0]); break;
            case "look": Game.LookAt(GameObject.Find("AF_TaxTerminal")); break;
            case "away": Game.LookAt(null); break;
            case "interact": Game.Press(InputKey.Interact); break;
            case "esc": Game.Press(InputKey.Back); break;
            case "click": Game.Click(arg); break;
            case "yes" or "no": Game.Answer(words[0] == "yes"); break;
            case "money" when int.TryParse(arg, out int money): Game.money = money; break;
            case "client" or "master": Game.SetRole(words[0]); break;
            case "lang": Game.SetLanguage(arg); break;
            case "config" when arg.Split(' ') is [string key, string value] && int.TryParse(value, out int v):
                plugin.Config["Delivery", key].BoxedValue = v; break;
            case "frames" when int.TryParse(arg, out int n) && n > 0: Game.Frame(n - 1); break;
            default: return "usage: level|shop|lobby|look|away|interact|esc|click TEXT|yes|no|money N|client|master|lang CODE|config KEY VALUE|frames N\n";
        }
        Game.Frame();
        return Game.Screen();
    }
}
