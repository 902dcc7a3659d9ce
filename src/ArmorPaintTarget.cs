/*
 * Holds a lookup key, a paintable flag and a base colour on an object.
 */
using UnityEngine;

namespace Corvette
{
    public class ArmorPaintTarget : MonoBehaviour
    {
        public string Key;
        public bool Paintable;
        public Color BaseColor;
    }
}
