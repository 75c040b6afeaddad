// Stand-in for Photon PUN 2: this process plays a room's master (actor 1) and client (actor 2); events
// are delivered at the end of the frame under the role they are sent to.
#nullable enable
using System;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using Photon.Realtime;

namespace ExitGames.Client.Photon
{
    public class EventData { public byte Code; public object? CustomData; public int Sender; }
    public struct SendOptions { public static readonly SendOptions SendReliable = new(); }
}

namespace Photon.Realtime
{
    public enum ReceiverGroup { Others, MasterClient }
    public class RaiseEventOptions { public ReceiverGroup Receivers; public int[]? TargetActors; }
    public interface IOnEventCallback { void OnEvent(EventData photonEvent); }
}

namespace Photon.Pun
{
    public static class PhotonNetwork
    {
        private const int Master = 1, Client = 2;
        private static readonly List<IOnEventCallback> targets = new();
        private static readonly Queue<(EventData data, int to)> queue = new();
        public static bool InRoom { get; internal set; }
        public static bool IsMasterClient { get; internal set; }

        public static void AddCallbackTarget(object target) { if (target is IOnEventCallback c) targets.Add(c); }
        public static void RemoveCallbackTarget(object target) { if (target is IOnEventCallback c) targets.Remove(c); }

        // Outside a room nothing is sent; content must be what PUN can serialize.
        public static bool RaiseEvent(byte eventCode, object eventContent, RaiseEventOptions options, SendOptions sendOptions)
        {
            if (!InRoom) return false;
            Check(eventContent);
            int me = IsMasterClient ? Master : Client;
            // Only TargetActors[0] receives the event in this stub, unlike PUN, which sends it to
            // every listed actor.
            int to = options.TargetActors?[0] ?? (options.Receivers == ReceiverGroup.MasterClient ? Master : Master + Client - me);
            queue.Enqueue((new EventData { Code = eventCode, CustomData = eventContent, Sender = me }, to));
            return true;
        }

        internal static void Deliver()
        {
            while (queue.Count > 0)
            {
                var (data, to) = queue.Dequeue();
                As(to == Master, () => { foreach (var t in targets.ToArray()) t.OnEvent(data); });
            }
        }

        internal static void As(bool master, Action action)
        {
            bool was = IsMasterClient;
            IsMasterClient = master;
            try { action(); } finally { IsMasterClient = was; }
        }

        internal static void Leave() { InRoom = IsMasterClient = false; queue.Clear(); }

        private static void Check(object? o)
        {
            if (o is null or string or byte or bool or short or int or long or float or double) return;
            // Hashtables, dictionaries and Vector3 values throw here, though PUN can serialize
            // them.
            if (o is not Array a) throw new ArgumentException("PUN cannot serialize " + o.GetType());
            foreach (object? e in a) Check(e);
        }
    }
}
