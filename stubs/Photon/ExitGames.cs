// Stand-in for ExitGames.Client.Photon, the Photon client's wire types: Hashtable (properties), EventData, SendOptions.
using System.Collections.Generic;

namespace ExitGames.Client.Photon
{
    public class Hashtable : Dictionary<object, object>
    {
        public new object this[object key]
        {
            get => TryGetValue(key, out var v) ? v : null;
            set => base[key] = value;
        }

        /// <summary>Applies a property update: a null value removes the key.</summary>
        internal void Merge(Hashtable changes)
        {
            if (changes == null) return;
            foreach (var kv in changes)
                if (kv.Value == null) Remove(kv.Key); else base[kv.Key] = kv.Value;
        }
    }

    public class EventData
    {
        public byte Code;
        public object CustomData;
    }

    public struct SendOptions
    {
    }
}
