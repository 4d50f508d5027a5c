// Stand-in for Steamworks.NET (Steamworks.Callback<T>): keeps the handler so the host can deliver an event; not the real library.
using System;
using System.Collections.Generic;

namespace Steamworks
{
    public sealed class Callback<T>
    {
        public delegate void DispatchDelegate(T param);

        private static readonly List<Callback<T>> registered = new List<Callback<T>>();

        private readonly DispatchDelegate func;

        private Callback(DispatchDelegate func)
        {
            this.func = func;
        }

        public static Callback<T> Create(DispatchDelegate func)
        {
            Callback<T> callback = new Callback<T>(func);
            registered.Add(callback);
            return callback;
        }

        // Host/test hook: delivers a Steam event to every registered handler, as Steam's callback
        // dispatch would. Handlers whose component was destroyed are dropped first.
        public static void Deliver(T data)
        {
            registered.RemoveAll(c => c.func.Target is UnityEngine.Object && (UnityEngine.Object)c.func.Target == null);
            foreach (Callback<T> callback in registered.ToArray())
            {
                callback.func(data);
            }
        }
    }
}
