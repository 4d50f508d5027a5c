// Stand-in for Photon PUN 2 (Photon.Pun): PhotonView, RPCs and their helper types, for the one local client; not the real library.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using ExitGames.Client.Photon;
using Photon.Realtime;
using UnityEngine;

namespace Photon.Pun
{
    [AttributeUsage(AttributeTargets.Method)]
    public class PunRPC : Attribute
    {
    }

    /// <summary>
    /// Carries only the sender and the view; PUN's struct also gives the server time and timestamp
    /// of the message, which are absent here.
    /// </summary>
    public struct PhotonMessageInfo
    {
        public readonly Player Sender;

        public readonly PhotonView photonView;

        public PhotonMessageInfo(Player sender, PhotonView view)
        {
            Sender = sender;
            photonView = view;
        }
    }

    public interface IPunObservable
    {
        void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info);
    }

    public interface IPunInstantiateMagicCallback
    {
        void OnPhotonInstantiate(PhotonMessageInfo info);
    }

    /// <summary>Values written by SendNext are read back in order by ReceiveNext.</summary>
    public class PhotonStream
    {
        private readonly Queue<object> values = new Queue<object>();

        public bool IsWriting { get; private set; }

        public bool IsReading
        {
            get { return !IsWriting; }
        }

        public PhotonStream(bool write, object[] incomingData)
        {
            IsWriting = write;
            if (incomingData != null)
            {
                foreach (object value in incomingData)
                {
                    values.Enqueue(value);
                }
            }
        }

        /// <summary>
        /// A stream in read mode drops the value without a message here, unlike PUN, which logs an
        /// error.
        /// </summary>
        public void SendNext(object obj)
        {
            if (IsWriting)
            {
                values.Enqueue(obj);
            }
        }

        /// <summary>
        /// A writing stream gives null here without a message, where PUN logs an error first.
        /// </summary>
        public object ReceiveNext()
        {
            return IsReading && values.Count > 0 ? values.Dequeue() : null;
        }
    }

    public class MonoBehaviourPun : MonoBehaviour
    {
        private PhotonView pvCache;

        /// <summary>The PhotonView on this object or its nearest parent.</summary>
        public PhotonView photonView
        {
            get
            {
                if (pvCache == null)
                {
                    for (Transform t = transform; t != null && pvCache == null; t = t.parent)
                    {
                        pvCache = t.GetComponent<PhotonView>();
                    }
                }
                return pvCache;
            }
        }
    }

    public static class Extensions
    {
        public static PhotonView GetPhotonView(this GameObject go)
        {
            return go.GetComponent<PhotonView>();
        }
    }

    /// <summary>
    /// Empty here, as is the classic view below: neither one sends or smooths the transform, unlike
    /// PUN's components.
    /// </summary>
    public class PhotonTransformView : MonoBehaviour
    {
    }

    public class PhotonTransformViewClassic : MonoBehaviour
    {
    }

    public class PhotonView : MonoBehaviour
    {
        private static readonly Dictionary<Type, List<MethodInfo>> rpcMethods = new Dictionary<Type, List<MethodInfo>>();

        public List<Component> ObservedComponents = new List<Component>();

        // Ids given in scenes and prefabs are kept; 0 gets a fresh id on Awake.
        [SerializeField]
        private int viewIdField;

        // 0 for room (scene) objects, else the owner's actor number.
        internal int ownerActorNr;

        public object[] InstantiationData { get; set; }

        public int ViewID
        {
            get { return viewIdField; }
            set
            {
                // A registered (live) view moves to the new id; prefabs stay out of the registry.
                bool registered = PhotonNetwork.Unregister(this);
                viewIdField = value;
                if (registered && value != 0)
                {
                    PhotonNetwork.Register(this);
                }
            }
        }

        /// <summary>Every view belongs to the one local client.</summary>
        public bool IsMine
        {
            // PUN gives true only when the local client controls the view; here every ownership
            // check passes.
            get { return true; }
        }

        public Player Owner
        {
            get
            {
                if (ownerActorNr == 0)
                {
                    return null;
                }
                if (PhotonNetwork.CurrentRoom != null && PhotonNetwork.CurrentRoom.Players.ContainsKey(ownerActorNr))
                {
                    return PhotonNetwork.CurrentRoom.Players[ownerActorNr];
                }
                return ownerActorNr == PhotonNetwork.LocalPlayer.ActorNumber ? PhotonNetwork.LocalPlayer : null;
            }
        }

        protected virtual void Awake()
        {
            if (viewIdField == 0 || PhotonNetwork.IsViewIdTaken(viewIdField, this))
            {
                viewIdField = PhotonNetwork.AllocateViewId(false);
            }
            PhotonNetwork.Register(this);
        }

        protected virtual void OnDestroy()
        {
            PhotonNetwork.Unregister(this);
        }

        public static PhotonView Find(int viewID)
        {
            return PhotonNetwork.FindView(viewID);
        }

        public void TransferOwnership(Player newOwner)
        {
            // Only the field changes here: no ownership event goes out and no ownership callback
            // runs, unlike PUN; a null player makes the view a room object.
            ownerActorNr = newOwner != null ? newOwner.ActorNumber : 0;
        }

        /// <summary>
        /// Others reach nobody. All, AllBuffered and MasterClient run the [PunRPC] methods here at once;
        /// via the server they run next frame online (at once offline) on the copies the server would send.
        /// </summary>
        public void RPC(string methodName, RpcTarget target, params object[] parameters)
        {
            if (parameters == null)
            {
                parameters = new object[0];
            }
            if (target == RpcTarget.Others || target == RpcTarget.OthersBuffered)
            {
                return;
            }
            // Nothing is buffered here: the buffered targets behave like their plain ones, whereas
            // PUN keeps buffered RPCs on the server for players who join later.
            if ((target == RpcTarget.AllViaServer || target == RpcTarget.AllBufferedViaServer) && !PhotonNetwork.OfflineMode)
            {
                object[] sent = (object[])PhotonPeer.Transfer(parameters);
                PhotonNetwork.Enqueue(() =>
                {
                    if (this != null)
                    {
                        ExecuteRpc(methodName, sent);
                    }
                });
                return;
            }
            ExecuteRpc(methodName, parameters);
        }

        private void ExecuteRpc(string methodName, object[] parameters)
        {
            PhotonMessageInfo info = new PhotonMessageInfo(PhotonNetwork.LocalPlayer, this);
            bool found = false;
            foreach (MonoBehaviour behaviour in GetComponents<MonoBehaviour>())
            {
                if (behaviour == null)
                {
                    continue;
                }
                foreach (MethodInfo method in GetRpcMethods(behaviour.GetType()))
                {
                    object[] args;
                    if (method.Name != methodName || !TryMatch(method.GetParameters(), parameters, info, out args))
                    {
                        continue;
                    }
                    found = true;
                    object result = method.Invoke(behaviour, args);
                    IEnumerator routine = result as IEnumerator;
                    if (routine != null)
                    {
                        behaviour.StartCoroutine(routine);
                    }
                    break;
                }
            }
            if (!found)
            {
                Debug.LogError("PhotonView with ID " + ViewID + " has no (non-static) method \"" + methodName + "\" marked with the [PunRPC] attribute that takes " + parameters.Length + " argument(s) of those types.");
            }
        }

        // [PunRPC] methods from the most derived class down; an override or hidden method shadows the base one.
        private static List<MethodInfo> GetRpcMethods(Type type)
        {
            List<MethodInfo> methods;
            if (rpcMethods.TryGetValue(type, out methods))
            {
                return methods;
            }
            methods = new List<MethodInfo>();
            HashSet<MethodInfo> seen = new HashSet<MethodInfo>();
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (MethodInfo method in t.GetMethods(flags))
                {
                    if (seen.Add(method.GetBaseDefinition()) && Attribute.IsDefined(method, typeof(PunRPC), true))
                    {
                        methods.Add(method);
                    }
                }
            }
            rpcMethods[type] = methods;
            return methods;
        }

        private static bool TryMatch(ParameterInfo[] formal, object[] actual, PhotonMessageInfo info, out object[] args)
        {
            args = null;
            bool takesInfo = formal.Length == actual.Length + 1 && formal[formal.Length - 1].ParameterType == typeof(PhotonMessageInfo);
            if (formal.Length != actual.Length && !takesInfo)
            {
                return false;
            }
            args = new object[formal.Length];
            for (int i = 0; i < actual.Length; i++)
            {
                Type type = formal[i].ParameterType;
                object value = actual[i];
                if (value == null)
                {
                    if (type.IsValueType && Nullable.GetUnderlyingType(type) == null)
                    {
                        return false;
                    }
                }
                else if (!type.IsInstanceOfType(value))
                {
                    // Enums travel as their underlying number.
                    if (type.IsEnum && value.GetType() == Enum.GetUnderlyingType(type))
                    {
                        value = Enum.ToObject(type, value);
                    }
                    else if (value is Enum && type == Enum.GetUnderlyingType(value.GetType()))
                    {
                        value = Convert.ChangeType(value, type);
                    }
                    else
                    {
                        return false;
                    }
                }
                args[i] = value;
            }
            if (takesInfo)
            {
                args[actual.Length] = info;
            }
            return true;
        }
    }
}
