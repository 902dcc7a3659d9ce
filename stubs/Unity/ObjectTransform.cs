// Stand-in for the game engine (UnityEngine): Transform hierarchy with local and world position, rotation and scale.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine;

public enum Space { World, Self }

public class Transform : Component, IEnumerable
{
    internal Vector3 uLp = Vector3.zero, uLs = Vector3.one;
    internal Quaternion uLr = Quaternion.identity;
    internal Transform uParent;
    internal readonly List<Transform> uChildren = new();

    internal Transform() { }

    public Transform parent { get => uParent; set => SetParent(value, true); }
    public Transform root => uParent is null ? this : uParent.root;
    public int childCount => uChildren.Count;
    public Transform GetChild(int index) => uChildren[index];
    public IEnumerator GetEnumerator() => uChildren.ToArray().GetEnumerator();
    public Vector3 localPosition { get => uLp; set => uLp = value; }
    public Quaternion localRotation { get => uLr; set => uLr = value; }
    public Vector3 localScale { get => uLs; set => uLs = value; }
    public Vector3 localEulerAngles { get => uLr.eulerAngles; set => uLr = Quaternion.Euler(value); }
    /// <summary>
    /// This takes the component-wise product of the scales and ignores rotation, so it agrees with
    /// Unity's lossyScale only when no rotated ancestor is scaled unevenly.
    /// </summary>
    public Vector3 lossyScale => uParent is null ? uLs : Vector3.Scale(uParent.lossyScale, uLs);

    public Vector3 position
    {
        get => uParent is null ? uLp : uParent.TransformPoint(uLp);
        set => uLp = uParent is null ? value : uParent.InverseTransformPoint(value);
    }

    public Quaternion rotation
    {
        get => uParent is null ? uLr : uParent.rotation * uLr;
        set => uLr = uParent is null ? value : Quaternion.Inverse(uParent.rotation) * value;
    }

    public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
    public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }
    public Vector3 right { get => rotation * Vector3.right; set => rotation = Quaternion.FromToRotation(Vector3.right, value); }
    public Vector3 up { get => rotation * Vector3.up; set => rotation = Quaternion.FromToRotation(Vector3.up, value); }

    public Vector3 TransformPoint(Vector3 position)
    {
        var p = uLr * Vector3.Scale(uLs, position) + uLp;
        return uParent is null ? p : uParent.TransformPoint(p);
    }

    public Vector3 InverseTransformPoint(Vector3 position)
    {
        var p = Quaternion.Inverse(uLr) * ((uParent is null ? position : uParent.InverseTransformPoint(position)) - uLp);
        return new Vector3(Div(p.x, uLs.x), Div(p.y, uLs.y), Div(p.z, uLs.z));
    }

    static float Div(float a, float b) => b == 0f ? 0f : a / b;
    public Vector3 TransformDirection(Vector3 direction) => rotation * direction;
    public Vector3 InverseTransformDirection(Vector3 direction) => Quaternion.Inverse(rotation) * direction;

    public void SetPositionAndRotation(Vector3 position, Quaternion rotation)
    {
        this.position = position;
        this.rotation = rotation;
    }

    public void SetParent(Transform parent) => SetParent(parent, true);

    public void SetParent(Transform parent, bool worldPositionStays)
    {
        bool was = uGo.activeInHierarchy;
        Vector3 p = position, s = lossyScale;
        Quaternion r = rotation;
        uParent?.uChildren.Remove(this);
        uParent = parent;
        parent?.uChildren.Add(this);
        if (worldPositionStays)
        {
            SetPositionAndRotation(p, r);
            var ps = parent is null ? Vector3.one : parent.lossyScale;
            uLs = new Vector3(Div(s.x, ps.x), Div(s.y, ps.y), Div(s.z, ps.z));
        }
        if (was != uGo.activeInHierarchy) uGo.uPropagate(!was);
    }

    public Transform Find(string n)
    {
        var t = this;
        foreach (var part in n.Split('/'))
        {
            t = t.uChildren.Find(c => c.uGo.uName == part);
            if (t is null) return null;
        }
        return t;
    }

    public bool IsChildOf(Transform parent) => ReferenceEquals(this, parent) || uParent is not null && uParent.IsChildOf(parent);
    public void Rotate(float xAngle, float yAngle, float zAngle, Space relativeTo = Space.Self) => Rotate(new Vector3(xAngle, yAngle, zAngle), relativeTo);

    public void Rotate(Vector3 eulers, Space relativeTo = Space.Self)
    {
        if (relativeTo == Space.Self) uLr = uLr * Quaternion.Euler(eulers);
        else rotation = Quaternion.Euler(eulers) * rotation;
    }

    public void Translate(Vector3 translation, Space relativeTo = Space.Self) => position += relativeTo == Space.Self ? TransformDirection(translation) : translation;
    public void LookAt(Transform target) => LookAt(target.position, Vector3.up);

    public void LookAt(Vector3 worldPosition, Vector3 worldUp = default)
    {
        var d = worldPosition - position;
        if (d.sqrMagnitude > 0f) rotation = Quaternion.LookRotation(d, worldUp.sqrMagnitude > 0f ? worldUp : Vector3.up);
    }

    // Swaps this transform for a RectTransform in place (AddComponent<RectTransform>), keeping parent, children and values.
    internal Transform uReplace(Transform n)
    {
        (n.uLp, n.uLr, n.uLs, n.uParent, n.uGo) = (uLp, uLr, uLs, uParent, uGo);
        if (uParent is not null) uParent.uChildren[uParent.uChildren.IndexOf(this)] = n;
        foreach (var c in uChildren) c.uParent = n;
        n.uChildren.AddRange(uChildren);
        uGo.uComps[uGo.uComps.IndexOf(this)] = n;
        uDead = true;
        return n;
    }
}

public class RectTransform : Transform
{
    /// <summary>
    /// These are plain fields with no layout behind them, so setting them moves nothing. The
    /// anchors also start at zero here, whereas Unity centres a new RectTransform's anchors at
    /// (0.5, 0.5).
    /// </summary>
    public Vector2 anchoredPosition, sizeDelta, anchorMin, anchorMax;
    public Vector2 pivot = new Vector2(0.5f, 0.5f);
}
