using UnityEngine;

public interface Hoverable { }
public interface Interactable { }
public interface IDestructible { }
public interface IDoodadController { }
public struct ZDOID { }
public class Container { }
public class Destructible { public void Damage() { } }
public class EnvMan { }
public class Fireplace { }
public class ImpactEffect { }
public class MineRock { public void Damage() { } }
public class MineRock5 { public void Damage() { } }
public class Piece : MonoBehaviour { public class Requirement { } }
public class PieceTable { }
public class RandEventSystem { public void SetRandomEvent() { } }
public class RandomEvent { }
public class Ship : MonoBehaviour { public void CustomFixedUpdate() { } public enum Speed { Stop } }
public class ShipControlls { public void Interact() { } }
public class Smelter : MonoBehaviour { public class ItemConversion { } }
public class SpawnSystem { }
public class SpawnSystemList { }
public class TreeBase { }
public class TreeLog { }
public class Vagon { }
public class WaterVolume { }
public class WearNTear { public void Damage() { } public void ApplyDamage() { } }
public class ZDO { }
public class ZNetScene { }
public class ZNetView { }
