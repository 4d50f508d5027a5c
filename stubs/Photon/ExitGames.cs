// Stand-in for the ExitGames Photon client library (ExitGames.Client.Photon): Hashtable, custom types, events; not the real library.
using System;
using System.Collections.Generic;

namespace ExitGames.Client.Photon
{
    /// <summary>Photon's property table: a missing key reads as null.</summary>
    public class Hashtable : Dictionary<object, object>
    {
        public Hashtable()
        {
        }

        public Hashtable(int capacity) : base(capacity)
        {
        }

        public new object this[object key]
        {
            get
            {
                object value;
                TryGetValue(key, out value);
                return value;
            }
            set { base[key] = value; }
        }
    }

    public delegate byte[] SerializeMethod(object customObject);

    public delegate object DeserializeMethod(byte[] serializedCustomObject);

    public class PhotonPeer
    {
        private class CustomType
        {
            public byte Code;
            public SerializeMethod Serialize;
            public DeserializeMethod Deserialize;
        }

        private static readonly Dictionary<Type, CustomType> customTypes = new Dictionary<Type, CustomType>();

        /// <summary>Registers a custom type; false if the type or code is taken already.</summary>
        public static bool RegisterType(Type customType, byte code, SerializeMethod serializeMethod, DeserializeMethod constructor)
        {
            if (customType == null || serializeMethod == null || constructor == null || customTypes.ContainsKey(customType))
            {
                return false;
            }
            foreach (CustomType t in customTypes.Values)
            {
                if (t.Code == code)
                {
                    return false;
                }
            }
            customTypes[customType] = new CustomType { Code = code, Serialize = serializeMethod, Deserialize = constructor };
            return true;
        }

        /// <summary>
        /// What a receiver gets for a sent value: registered custom types go through their serialize and
        /// deserialize methods, arrays and tables are copied element by element, anything else is kept.
        /// </summary>
        internal static object Transfer(object value)
        {
            if (value == null)
            {
                return null;
            }
            CustomType custom;
            if (customTypes.TryGetValue(value.GetType(), out custom))
            {
                return custom.Deserialize(custom.Serialize(value));
            }
            Array array = value as Array;
            if (array != null && array.Rank == 1)
            {
                Array copy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    copy.SetValue(Transfer(array.GetValue(i)), i);
                }
                return copy;
            }
            Hashtable table = value as Hashtable;
            if (table != null)
            {
                Hashtable copy = new Hashtable();
                foreach (KeyValuePair<object, object> pair in table)
                {
                    copy[Transfer(pair.Key)] = Transfer(pair.Value);
                }
                return copy;
            }
            return value;
        }
    }

    public struct SendOptions
    {
        public bool Reliability;
    }

    public class EventData
    {
        public byte Code;

        public object CustomData { get; internal set; }

        public int Sender { get; internal set; }
    }
}
