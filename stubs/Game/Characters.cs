using UnityEngine;

public class AnimalAI { }
public class Aoe { public void Setup() { } }
public class Attack { public void Stop() { } }
public class BaseAI { }
public class Character : MonoBehaviour { public void Damage() { } public void AddStaggerDamage() { } public enum Faction { Players } }
public class CraftingStation { }
public class DropTable { }
public class EffectList { }
public class Fish { }
public class Game { }
public class GameCamera { }
public class HitData { public struct DamageTypes { } public enum DamageType { Blunt } public enum HitType { Undefined } public enum DamageModifier { Normal } public struct DamageModPair { } }
public class Hud { }
public class Humanoid : Character { public void StartAttack() { } }
public class Inventory { }
public class InventoryGui { public void Show() { } }
public class ItemDrop : MonoBehaviour { public class ItemData { public void GetDamage() { } public void GetArmor() { } public void GetBaseBlockPower() { } public class SharedData { } public enum ItemType { None } } }
public class MonsterAI { }
public class Player : Humanoid { public void SetControls() { } public void UseHotbarItem() { } public void StopDoodadControl() { } public void GetTotalFoodValue() { } public void ConsumeItem() { } public enum RequirementMode { CanBuild } }
public class PlayerProfile { }
public class Projectile { public void Setup() { } }
public class Recipe { }
public class SEMan { public void RemoveStatusEffect() { } public void AddStatusEffect() { } }
public class SE_Shield { }
public class StatusEffect { }
public class Tameable { }
public class Trap { }
public class Turret { public void UpdateAttack() { } }
public class VisEquipment { }
public class ZSyncAnimation { }
