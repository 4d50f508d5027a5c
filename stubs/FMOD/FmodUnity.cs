// Stand-in for the FMOD for Unity integration (namespace FMODUnity): no banks and no sound; events
// are instances that keep their state, buses are kept per path; not the real library.
using System;
using System.Collections.Generic;
using FMOD;
using FMOD.Studio;
using UnityEngine;

namespace FMODUnity
{
    // Marks a string field as an FMOD event path.
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class EventRefAttribute : Attribute
    {
    }

    public static class RuntimeManager
    {
        private static readonly Dictionary<string, Bus> buses = new Dictionary<string, Bus>();

        public static EventInstance CreateInstance(string path)
        {
            return EventInstance.Create();
        }

        public static void PlayOneShot(string path, Vector3 position = default(Vector3))
        {
            EventInstance instance = CreateInstance(path);
            instance.set3DAttributes(RuntimeUtils.To3DAttributes(position, Vector3.forward, Vector3.up));
            instance.start();
            instance.release();
        }

        // The same path always gives a handle to the same bus.
        public static Bus GetBus(string path)
        {
            Bus bus;
            if (!buses.TryGetValue(path, out bus))
            {
                bus = Bus.Create();
                buses[path] = bus;
            }
            return bus;
        }

        // Takes the object's position now; the instance does not follow it afterwards.
        public static void AttachInstanceToGameObject(EventInstance instance, Transform transform, Rigidbody rigidBody)
        {
            instance.set3DAttributes(RuntimeUtils.To3DAttributes(transform.gameObject));
        }
    }

    public static class RuntimeUtils
    {
        public static ATTRIBUTES_3D To3DAttributes(GameObject go)
        {
            Transform transform = go.transform;
            return To3DAttributes(transform.position, transform.forward, transform.up);
        }

        internal static ATTRIBUTES_3D To3DAttributes(Vector3 position, Vector3 forward, Vector3 up)
        {
            ATTRIBUTES_3D attributes = new ATTRIBUTES_3D();
            attributes.position = Vector(position);
            attributes.forward = Vector(forward);
            attributes.up = Vector(up);
            return attributes;
        }

        private static VECTOR Vector(Vector3 v)
        {
            VECTOR result;
            result.x = v.x;
            result.y = v.y;
            result.z = v.z;
            return result;
        }
    }

    // The listener component; where it is decides nothing here.
    public class StudioListener : MonoBehaviour
    {
    }
}
