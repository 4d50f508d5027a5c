// Stand-in for UnityEngine.Transform (engine core): hierarchy and local/world position, rotation and scale.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Vector3 localPos = new Vector3(0f, 0f, 0f);
        internal Quaternion localRot = new Quaternion(0f, 0f, 0f, 1f);
        internal Vector3 localScl = new Vector3(1f, 1f, 1f);
        internal Transform parentRef;
        internal readonly List<Transform> children = new List<Transform>();

        // Counts the changes of every transform's local pose or parent; each transform keeps the count at
        // its own last change (the physics step places a collider again only after one up its hierarchy).
        internal static int changes;
        internal int changed = ++changes;

        public Vector3 localPosition
        {
            get { return localPos; }
            set { localPos = value; changed = ++changes; }
        }

        public Quaternion localRotation
        {
            get { return localRot; }
            set { localRot = value; changed = ++changes; }
        }

        public Vector3 localScale
        {
            get { return localScl; }
            set { localScl = value; changed = ++changes; }
        }

        public Vector3 position
        {
            get { return parentRef == null ? localPos : parentRef.TransformPoint(localPos); }
            set { localPosition = parentRef == null ? value : parentRef.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return parentRef == null ? localRot : parentRef.rotation * localRot; }
            set { localRotation = parentRef == null ? value : Quaternion.Inverse(parentRef.rotation) * value; }
        }

        public Vector3 lossyScale
        {
            // Multiplies scales per axis and ignores rotation, so a rotated child under
            // non-uniform scale differs from Unity, whose value comes from the world matrix.
            get { return parentRef == null ? localScl : Mul(parentRef.lossyScale, localScl); }
        }

        public Vector3 eulerAngles
        {
            get { return rotation.eulerAngles; }
            set { rotation = Quaternion.Euler(value); }
        }

        public Vector3 localEulerAngles
        {
            get { return localRot.eulerAngles; }
            set { localRotation = Quaternion.Euler(value); }
        }

        public Vector3 forward
        {
            get { return rotation * Vector3.forward; }
            set { rotation = Quaternion.LookRotation(value); }
        }

        public Vector3 right
        {
            get { return rotation * Vector3.right; }
            set { rotation = Quaternion.FromToRotation(Vector3.right, value); }
        }

        public Vector3 up
        {
            get { return rotation * Vector3.up; }
            set { rotation = Quaternion.FromToRotation(Vector3.up, value); }
        }

        public Matrix4x4 localToWorldMatrix
        {
            // Built from position, rotation and lossyScale, so it drops the skew that a rotated
            // child under non-uniform scale gets in Unity's matrix.
            get { return Matrix4x4.TRS(position, rotation, lossyScale); }
        }

        static Vector3 Mul(Vector3 a, Vector3 b)
        {
            return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
        }

        static Vector3 Div(Vector3 a, Vector3 b)
        {
            return new Vector3(b.x == 0f ? 0f : a.x / b.x, b.y == 0f ? 0f : a.y / b.y, b.z == 0f ? 0f : a.z / b.z);
        }

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 v = localPos + localRot * Mul(localScl, p);
            return parentRef == null ? v : parentRef.TransformPoint(v);
        }

        public Vector3 TransformPoint(float x, float y, float z) { return TransformPoint(new Vector3(x, y, z)); }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 v = parentRef == null ? p : parentRef.InverseTransformPoint(p);
            return Div(Quaternion.Inverse(localRot) * (v - localPos), localScl);
        }

        public Vector3 InverseTransformPoint(float x, float y, float z) { return InverseTransformPoint(new Vector3(x, y, z)); }

        public Vector3 TransformDirection(Vector3 d) { return rotation * d; }
        public Vector3 TransformDirection(float x, float y, float z) { return TransformDirection(new Vector3(x, y, z)); }
        public Vector3 InverseTransformDirection(Vector3 d) { return Quaternion.Inverse(rotation) * d; }

        public void Translate(Vector3 translation) { Translate(translation, Space.Self); }

        public void Translate(Vector3 translation, Space relativeTo)
        {
            position += relativeTo == Space.World ? translation : TransformDirection(translation);
        }

        public void Translate(float x, float y, float z) { Translate(new Vector3(x, y, z), Space.Self); }
        public void Translate(float x, float y, float z, Space relativeTo) { Translate(new Vector3(x, y, z), relativeTo); }

        public void Translate(Vector3 translation, Transform relativeTo)
        {
            position += relativeTo == null ? translation : relativeTo.TransformDirection(translation);
        }

        public void Rotate(Vector3 eulers) { Rotate(eulers, Space.Self); }

        public void Rotate(Vector3 eulers, Space relativeTo)
        {
            Quaternion q = Quaternion.Euler(eulers);
            if (relativeTo == Space.Self) localRotation = localRot * q;
            else rotation = q * rotation;
        }

        public void Rotate(float xAngle, float yAngle, float zAngle) { Rotate(new Vector3(xAngle, yAngle, zAngle), Space.Self); }
        public void Rotate(float xAngle, float yAngle, float zAngle, Space relativeTo) { Rotate(new Vector3(xAngle, yAngle, zAngle), relativeTo); }
        public void Rotate(Vector3 axis, float angle) { Rotate(axis, angle, Space.Self); }

        public void Rotate(Vector3 axis, float angle, Space relativeTo)
        {
            Quaternion q = Quaternion.AngleAxis(angle, axis);
            if (relativeTo == Space.Self) localRotation = localRot * q;
            else rotation = q * rotation;
        }

        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            Quaternion q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }

        public void LookAt(Transform target) { LookAt(target.position, Vector3.up); }
        public void LookAt(Transform target, Vector3 worldUp) { LookAt(target.position, worldUp); }
        public void LookAt(Vector3 worldPosition) { LookAt(worldPosition, Vector3.up); }

        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            Vector3 dir = worldPosition - position;
            if (dir.x == 0f && dir.y == 0f && dir.z == 0f) return;
            rotation = Quaternion.LookRotation(dir, worldUp);
        }

        // Hierarchy

        public Transform parent
        {
            get { return parentRef; }
            set { SetParent(value, true); }
        }

        public Transform root
        {
            get
            {
                Transform t = this;
                while (t.parentRef != null) t = t.parentRef;
                return t;
            }
        }

        public int childCount { get { return children.Count; } }

        public Transform GetChild(int index) { return children[index]; }

        public void SetParent(Transform parent) { SetParent(parent, true); }

        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == parentRef) return;
            for (Transform t = p; t != null; t = t.parentRef)
            {
                if (t == this) return;
            }
            bool wasActive = go.activeInHierarchy;
            Vector3 wp = position;
            Quaternion wr = rotation;
            Vector3 ws = lossyScale;
            if (parentRef != null) parentRef.children.Remove(this);
            parentRef = p;
            changed = ++changes;
            if (p != null) p.children.Add(this);
            if (worldPositionStays)
            {
                position = wp;
                rotation = wr;
                localScale = p == null ? ws : Div(ws, p.lossyScale);
            }
            if (wasActive != go.activeInHierarchy) EngineLoop.RefreshSubtree(go);
        }

        // Parents without keeping the world pose and without lifecycle calls (used while building objects).
        internal void SetParentQuiet(Transform p)
        {
            if (parentRef != null) parentRef.children.Remove(this);
            parentRef = p;
            changed = ++changes;
            if (p != null) p.children.Add(this);
        }

        public Transform Find(string n)
        {
            Transform t = this;
            foreach (string part in n.Split('/'))
            {
                if (part.Length == 0) continue;
                Transform next = null;
                foreach (Transform c in t.children)
                {
                    if (c.name == part) { next = c; break; }
                }
                if (next == null) return null;
                t = next;
            }
            return t;
        }

        public int GetSiblingIndex()
        {
            return parentRef == null ? EngineLoop.Roots().IndexOf(go) : parentRef.children.IndexOf(this);
        }

        public void SetSiblingIndex(int index)
        {
            // A root transform keeps its place here; Unity reorders root objects within the scene.
            if (parentRef == null) return;
            List<Transform> list = parentRef.children;
            list.Remove(this);
            if (index < 0) index = 0;
            if (index > list.Count) index = list.Count;
            list.Insert(index, this);
        }

        public void SetAsLastSibling() { SetSiblingIndex(int.MaxValue); }

        public IEnumerator GetEnumerator()
        {
            // Iterates a copy of the children, so children reparented during the loop are still
            // visited; Unity's enumerator reads the live child list by index and can skip them.
            return children.ToArray().GetEnumerator();
        }
    }
}
