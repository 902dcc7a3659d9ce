namespace Jotunn;

public class Main { public const string ModGuid = "com.jotunn.jotunn"; }
