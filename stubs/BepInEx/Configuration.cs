namespace BepInEx.Configuration;

public class ConfigFile { }
public class ConfigDescription { }
public class ConfigEntry<T> { }
public class AcceptableValueRange<T> { }
public class AcceptableValueList<T> { }
