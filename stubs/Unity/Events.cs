// Stand-in for the game engine (UnityEngine.Events): actions and events that hold listeners and call them on Invoke.
using System.Collections.Generic;

namespace UnityEngine.Events;

public delegate void UnityAction();

public class UnityEvent
{
    private readonly List<UnityAction> m_listeners = new();
    public void AddListener(UnityAction call) => m_listeners.Add(call);
    public void RemoveListener(UnityAction call) => m_listeners.Remove(call);
    public void RemoveAllListeners() => m_listeners.Clear();
    public void Invoke() { foreach (UnityAction a in m_listeners.ToArray()) a(); }
}
