namespace BepInEx;

public class BaseUnityPlugin : UnityEngine.MonoBehaviour { }
public class BepInPluginAttribute : System.Attribute { public BepInPluginAttribute(string GUID, string Name, string Version) { } }
public class BepInDependencyAttribute : System.Attribute { public BepInDependencyAttribute(string DependencyGUID) { } }
