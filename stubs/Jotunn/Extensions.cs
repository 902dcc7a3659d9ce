// Stand-in for the Jotunn mod library's extension methods.
using UnityEngine;

namespace Jotunn.Extensions;

public static class GameObjectExtension
{
    public static T GetOrAddComponent<T>(this GameObject gameObject) where T : Component
    {
        T component = gameObject.GetComponent<T>();
        return component ? component : gameObject.AddComponent<T>();
    }
}
