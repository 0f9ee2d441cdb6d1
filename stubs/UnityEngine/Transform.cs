// Stand-in for the Unity engine: Transform (hierarchy and real position/rotation/scale math) and RectTransform.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum Space { World = 0, Self = 1 }

    public class Transform : Component, IEnumerable
    {
        internal Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();
        Vector3 localPos = Vector3.zero;
        Quaternion localRot = Quaternion.identity;
        Vector3 localScl = Vector3.one;

        internal Transform() { }

        public bool hasChanged { get; set; }

        // ---- local values ----

        public virtual Vector3 localPosition
        {
            get { return localPos; }
            set { localPos = value; hasChanged = true; }
        }

        public Quaternion localRotation
        {
            get { return localRot; }
            set { localRot = value; hasChanged = true; }
        }

        public Vector3 localScale
        {
            get { return localScl; }
            set { localScl = value; hasChanged = true; }
        }

        public Vector3 localEulerAngles
        {
            get { return localRotation.eulerAngles; }
            set { localRotation = Quaternion.Euler(value); }
        }

        // ---- world values ----

        public Vector3 position
        {
            get { return parentTransform == null ? localPosition : parentTransform.TransformPoint(localPosition); }
            set { localPosition = parentTransform == null ? value : parentTransform.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return parentTransform == null ? localRotation : parentTransform.rotation * localRotation; }
            set { localRotation = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value; }
        }

        public Vector3 eulerAngles
        {
            get { return rotation.eulerAngles; }
            set { rotation = Quaternion.Euler(value); }
        }

        public Vector3 lossyScale
        {
            // Here the scales are multiplied component by component, and the rotations between
            // levels are ignored. Unity derives lossyScale from the world rotation-and-scale
            // matrix, so the two can differ for a rotated child under a non-uniformly scaled
            // parent.
            get { return parentTransform == null ? localScale : Vector3.Scale(parentTransform.lossyScale, localScale); }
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
            get
            {
                var m = Matrix4x4.TRS(localPosition, localRotation, localScale);
                return parentTransform == null ? m : parentTransform.localToWorldMatrix * m;
            }
        }

        public Matrix4x4 worldToLocalMatrix { get { return localToWorldMatrix.inverse; } }

        public void SetPositionAndRotation(Vector3 position, Quaternion rotation)
        {
            this.position = position;
            this.rotation = rotation;
        }

        // ---- space conversions (each level maps p to localPosition + localRotation * (localScale * p)) ----

        public Vector3 TransformPoint(Vector3 p)
        {
            for (var t = this; t != null; t = t.parentTransform) p = t.localPosition + t.localRotation * Vector3.Scale(t.localScale, p);
            return p;
        }

        public Vector3 TransformPoint(float x, float y, float z) { return TransformPoint(new Vector3(x, y, z)); }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            var chain = Chain();
            for (int i = chain.Count - 1; i >= 0; i--)
                p = Divide(Quaternion.Inverse(chain[i].localRotation) * (p - chain[i].localPosition), chain[i].localScale);
            return p;
        }

        public Vector3 InverseTransformPoint(float x, float y, float z) { return InverseTransformPoint(new Vector3(x, y, z)); }

        public Vector3 TransformDirection(Vector3 d) { return rotation * d; }
        public Vector3 TransformDirection(float x, float y, float z) { return TransformDirection(new Vector3(x, y, z)); }
        public Vector3 InverseTransformDirection(Vector3 d) { return Quaternion.Inverse(rotation) * d; }
        public Vector3 InverseTransformDirection(float x, float y, float z) { return InverseTransformDirection(new Vector3(x, y, z)); }

        public Vector3 TransformVector(Vector3 v)
        {
            for (var t = this; t != null; t = t.parentTransform) v = t.localRotation * Vector3.Scale(t.localScale, v);
            return v;
        }

        public Vector3 InverseTransformVector(Vector3 v)
        {
            var chain = Chain();
            for (int i = chain.Count - 1; i >= 0; i--) v = Divide(Quaternion.Inverse(chain[i].localRotation) * v, chain[i].localScale);
            return v;
        }

        List<Transform> Chain()
        {
            var chain = new List<Transform>();
            for (var t = this; t != null; t = t.parentTransform) chain.Add(t);
            return chain;
        }

        static Vector3 Divide(Vector3 v, Vector3 s)
        {
            return new Vector3(s.x == 0f ? 0f : v.x / s.x, s.y == 0f ? 0f : v.y / s.y, s.z == 0f ? 0f : v.z / s.z);
        }

        // ---- moving ----

        public void Translate(Vector3 translation) { Translate(translation, Space.Self); }
        public void Translate(float x, float y, float z) { Translate(new Vector3(x, y, z), Space.Self); }
        public void Translate(float x, float y, float z, Space relativeTo) { Translate(new Vector3(x, y, z), relativeTo); }

        public void Translate(Vector3 translation, Space relativeTo)
        {
            position += relativeTo == Space.World ? translation : TransformDirection(translation);
        }

        public void Translate(Vector3 translation, Transform relativeTo)
        {
            position += relativeTo != null ? relativeTo.TransformDirection(translation) : translation;
        }

        public void Rotate(Vector3 eulers) { Rotate(eulers, Space.Self); }
        public void Rotate(float x, float y, float z) { Rotate(new Vector3(x, y, z), Space.Self); }
        public void Rotate(float x, float y, float z, Space relativeTo) { Rotate(new Vector3(x, y, z), relativeTo); }

        public void Rotate(Vector3 eulers, Space relativeTo)
        {
            var q = Quaternion.Euler(eulers);
            if (relativeTo == Space.Self) localRotation = localRotation * q;
            else rotation = q * rotation;
        }

        public void Rotate(Vector3 axis, float angle) { Rotate(axis, angle, Space.Self); }

        public void Rotate(Vector3 axis, float angle, Space relativeTo)
        {
            var q = Quaternion.AngleAxis(angle, axis);
            if (relativeTo == Space.Self) localRotation = localRotation * q;
            else rotation = q * rotation;
        }

        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            var q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }

        public void LookAt(Transform target) { LookAt(target.position, Vector3.up); }
        public void LookAt(Transform target, Vector3 worldUp) { LookAt(target.position, worldUp); }
        public void LookAt(Vector3 worldPosition) { LookAt(worldPosition, Vector3.up); }

        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            var dir = worldPosition - position;
            if (dir.sqrMagnitude > 1e-12f) rotation = Quaternion.LookRotation(dir, worldUp);
        }

        // ---- hierarchy ----

        public Transform parent
        {
            get { return parentTransform; }
            set { SetParent(value, true); }
        }

        public void SetParent(Transform p) { SetParent(p, true); }

        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == (object)parentTransform || destroyed) return;
            for (var t = p; t != null; t = t.parentTransform)
                if (t == (object)this) { Debug.LogError("Can't set a transform's parent to itself or its child."); return; }
            var go = gameObject_;
            Vector3 wp = position, ws = lossyScale;
            Quaternion wr = rotation;
            if (parentTransform != null) parentTransform.children.Remove(this);
            else go.sceneData.roots.Remove(go);
            parentTransform = p;
            if (p != null)
            {
                p.children.Add(this);
                go.SetSceneTree(p.gameObject_.sceneData);
            }
            else go.sceneData.roots.Add(go);
            if (worldPositionStays)
            {
                position = wp;
                rotation = wr;
                localScale = p == null ? ws : Divide(ws, p.lossyScale);
            }
            hasChanged = true;
            Engine.Refresh(go);
        }

        public Transform root
        {
            get { var t = this; while (t.parentTransform != null) t = t.parentTransform; return t; }
        }

        public int childCount { get { return children.Count; } }

        public Transform GetChild(int index)
        {
            if (index < 0 || index >= children.Count) throw new UnityException("Transform child out of bounds");
            return children[index];
        }

        public bool IsChildOf(Transform p)
        {
            for (var t = this; t != null; t = t.parentTransform) if (t == (object)p) return true;
            return false;
        }

        public Transform Find(string n)
        {
            var t = this;
            foreach (var part in n.Split('/'))
            {
                if (part.Length == 0) continue;
                Transform next = null;
                foreach (var c in t.children) if (c.name == part) { next = c; break; }
                if (next == null) return null;
                t = next;
            }
            return t;
        }

        public Transform FindChild(string n) { return Find(n); }

        public void DetachChildren()
        {
            foreach (var c in children.ToArray()) c.SetParent(null, true);
        }

        List<Transform> Siblings()
        {
            if (parentTransform != null) return parentTransform.children;
            var roots = gameObject_.sceneData.roots;
            return roots.ConvertAll(g => g.transform_);
        }

        public int GetSiblingIndex() { return Siblings().IndexOf(this); }

        public void SetSiblingIndex(int index)
        {
            if (parentTransform == null)
            {
                var roots = gameObject_.sceneData.roots;
                roots.Remove(gameObject_);
                roots.Insert(Mathf.Clamp(index, 0, roots.Count), gameObject_);
                return;
            }
            var list = parentTransform.children;
            list.Remove(this);
            list.Insert(Mathf.Clamp(index, 0, list.Count), this);
        }

        public void SetAsFirstSibling() { SetSiblingIndex(0); }
        public void SetAsLastSibling() { SetSiblingIndex(int.MaxValue); }

        public IEnumerator GetEnumerator() { return children.ToArray().GetEnumerator(); }

        // Copies the local values of another transform (used by Instantiate).
        internal virtual void CopyLocal(Transform other)
        {
            localPos = other.localPos;
            localRot = other.localRot;
            localScl = other.localScl;
        }

        // Replaces this transform on its GameObject (AddComponent<RectTransform> on a plain GameObject).
        internal void ReplaceWith(Transform t)
        {
            var go = gameObject_;
            t.gameObject_ = go;
            t.CopyLocal(this);
            t.parentTransform = parentTransform;
            t.localPosition = localPos;
            if (parentTransform != null) parentTransform.children[parentTransform.children.IndexOf(this)] = t;
            t.children.AddRange(children);
            foreach (var c in children) c.parentTransform = t;
            children.Clear();
            go.components[go.components.IndexOf(this)] = t;
            go.transform_ = t;
            destroyed = true;
            Engine.Register(t);
        }
    }

    public sealed class RectTransform : Transform
    {
        public enum Edge { Left = 0, Right = 1, Top = 2, Bottom = 3 }
        public enum Axis { Horizontal = 0, Vertical = 1 }

        Vector2 anchoredPos = Vector2.zero;
        float posZ;

        public Vector2 anchorMin { get; set; }
        public Vector2 anchorMax { get; set; }
        public Vector2 pivot { get; set; }
        public Vector2 sizeDelta { get; set; }

        internal RectTransform()
        {
            anchorMin = new Vector2(0.5f, 0.5f);
            anchorMax = new Vector2(0.5f, 0.5f);
            pivot = new Vector2(0.5f, 0.5f);
            sizeDelta = new Vector2(100f, 100f);
        }

        public Vector2 anchoredPosition
        {
            get { return anchoredPos; }
            set { anchoredPos = value; hasChanged = true; }
        }

        public Vector3 anchoredPosition3D
        {
            get { return new Vector3(anchoredPos.x, anchoredPos.y, posZ); }
            set { anchoredPos = new Vector2(value.x, value.y); posZ = value.z; }
        }

        Rect ParentRect()
        {
            var p = parentTransform as RectTransform;
            return p != null ? p.rect : new Rect(0f, 0f, 0f, 0f);
        }

        // The point of the parent's rect the anchors (weighted by the pivot) name; anchoredPosition is measured from it.
        Vector2 AnchorReference()
        {
            var pr = ParentRect();
            var a = new Vector2(Mathf.Lerp(anchorMin.x, anchorMax.x, pivot.x), Mathf.Lerp(anchorMin.y, anchorMax.y, pivot.y));
            return new Vector2(pr.x + pr.width * a.x, pr.y + pr.height * a.y);
        }

        public override Vector3 localPosition
        {
            get { var r = AnchorReference(); return new Vector3(r.x + anchoredPos.x, r.y + anchoredPos.y, posZ); }
            set { var r = AnchorReference(); anchoredPos = new Vector2(value.x - r.x, value.y - r.y); posZ = value.z; hasChanged = true; }
        }

        public Rect rect
        {
            get
            {
                var pr = ParentRect();
                var size = new Vector2(pr.width * (anchorMax.x - anchorMin.x) + sizeDelta.x, pr.height * (anchorMax.y - anchorMin.y) + sizeDelta.y);
                return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
            }
        }

        public Vector2 offsetMin
        {
            get { return anchoredPosition - Vector2.Scale(sizeDelta, pivot); }
            set
            {
                var d = value - offsetMin;
                sizeDelta -= d;
                anchoredPosition += Vector2.Scale(d, Vector2.one - pivot);
            }
        }

        public Vector2 offsetMax
        {
            get { return anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot); }
            set
            {
                var d = value - offsetMax;
                sizeDelta += d;
                anchoredPosition += Vector2.Scale(d, pivot);
            }
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            var pr = ParentRect();
            var s = sizeDelta;
            if (axis == Axis.Horizontal) s.x = size - pr.width * (anchorMax.x - anchorMin.x);
            else s.y = size - pr.height * (anchorMax.y - anchorMin.y);
            sizeDelta = s;
        }

        public void GetLocalCorners(Vector3[] corners)
        {
            var r = rect;
            corners[0] = new Vector3(r.xMin, r.yMin, 0f);
            corners[1] = new Vector3(r.xMin, r.yMax, 0f);
            corners[2] = new Vector3(r.xMax, r.yMax, 0f);
            corners[3] = new Vector3(r.xMax, r.yMin, 0f);
        }

        public void GetWorldCorners(Vector3[] corners)
        {
            GetLocalCorners(corners);
            for (int i = 0; i < 4; i++) corners[i] = TransformPoint(corners[i]);
        }

        internal override void CopyLocal(Transform other)
        {
            base.CopyLocal(other);
            var o = other as RectTransform;
            if (o == null) return;
            anchorMin = o.anchorMin; anchorMax = o.anchorMax; pivot = o.pivot; sizeDelta = o.sizeDelta;
            anchoredPos = o.anchoredPos; posZ = o.posZ;
        }
    }
}
