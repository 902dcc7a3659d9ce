/*
 * Feeds coal into the airship's fuel one piece per use, with repeated feeding while the use key is
 * held. The boiler takes the coal from the user's inventory locally and then asks the parent
 * Airship to add one unit, which only the ship's owner applies. The hover text shows fuel rounded
 * up against capacity.
 */
using UnityEngine;

namespace Corvette
{
    // Boiler on the airship: use it to feed one coal from the inventory into the airship's fuel.
    public class AirshipBoiler : MonoBehaviour, Hoverable, Interactable
    {
        public EffectList m_fuelAddedEffects = new EffectList();

        /// <summary>
        /// Minimum gap between feeds while the use key is held, so holding adds up to five coal per
        /// second.
        /// </summary>
        private const float HoldRepeat = 0.2f;

        private Airship m_airship;
        private float m_lastUse;

        private void Awake()
        {
            m_airship = GetComponentInParent<Airship>();
        }

        // Name token of the Coal item, with a fallback when the prefab is not available.
        private static string FuelName()
        {
            var prefab = ZNetScene.instance != null ? ZNetScene.instance.GetPrefab("Coal") : null;
            var drop = prefab ? prefab.GetComponent<ItemDrop>() : null;
            // Without the Coal prefab, the hover text and the inventory checks use the
            // "$item_coal" token.
            return drop != null ? drop.m_itemData.m_shared.m_name : "$item_coal";
        }

        public string GetHoverName()
        {
            return Localization.instance.Localize("$oblefen_air_boiler");
        }

        public string GetHoverText()
        {
            if (m_airship == null) return "";
            string fuel = FuelName();
            // Fuel is rounded up, so 0.2 of a coal left shows as 1.
            return Localization.instance.Localize($"$oblefen_air_boiler ({fuel} {Mathf.CeilToInt(m_airship.GetFuel())}/{CorvettePlugin.AirshipFuelCapacity.Value})\n"
                + "[<color=yellow><b>$KEY_Use</b></color>] $piece_smelter_add " + fuel);
        }

        public bool Interact(Humanoid user, bool hold, bool alt)
        {
            if (m_airship == null) return false;
            if (hold && Time.time - m_lastUse < HoldRepeat) return false;
            m_lastUse = Time.time;
            string fuel = FuelName();
            // Anything above capacity - 1 counts as full. With capacity 10, 9.2 is refused and 9
            // is accepted, which brings the tank to 10.
            if (m_airship.GetFuel() > CorvettePlugin.AirshipFuelCapacity.Value - 1)
            {
                user.Message(MessageHud.MessageType.Center, "$msg_itsfull");
                return false;
            }
            Inventory inventory = user.GetInventory();
            if (inventory == null || !inventory.HaveItem(fuel))
            {
                user.Message(MessageHud.MessageType.Center, "$msg_donthaveany " + fuel);
                return false;
            }
            // The coal leaves the inventory here, before the owner applies the fuel through the
            // RPC.
            inventory.RemoveItem(fuel, 1);
            m_airship.AddFuel();
            m_fuelAddedEffects.Create(transform.position, transform.rotation);
            user.Message(MessageHud.MessageType.Center, "$msg_added " + fuel);
            return true;
        }

        public float GetHoverOffset() { return 0f; }
        public bool UseItem(Humanoid user, ItemDrop.ItemData item) { return false; }
    }
}
