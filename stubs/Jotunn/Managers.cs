namespace Jotunn.Managers;

public class PrefabManager { }
public class ItemManager { }
public class PieceManager { }
public class CommandManager { }
public class LocalizationManager { }
public class ZoneManager { }
