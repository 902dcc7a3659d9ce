namespace BepInEx.Logging;

public class ManualLogSource { }
