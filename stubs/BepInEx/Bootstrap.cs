namespace BepInEx.Bootstrap;

public class Chainloader { }
