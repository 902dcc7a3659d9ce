namespace UnityEngine;

public class Object { }
public class Component { }
public class Behaviour { }
public class MonoBehaviour { }
public class GameObject { }
public class Transform { }
public enum KeyCode { }
public struct LayerMask { }
public struct RaycastHit { }
public class Collider { }
public class Collision { }
public class Rigidbody { }
