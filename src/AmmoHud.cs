/*
 * Draws a text line at the top of the HUD showing the wielded swivel gun's stored shots against
 * SwivelShotsPerEitr, plus the inventory's Eitr count. Update refreshes every 0.2 s. It hides the
 * line for non-local players and for other weapons, and builds the text lazily by cloning the HUD
 * hover-name label. OnDestroy removes the cloned text object.
 */
using TMPro;
using UnityEngine;

namespace Corvette
{
    // Swivel ammo counter: a HUD line at the top of the screen showing the wielded gun's stored
    // shots and the player's Eitr stock. Shown for the local player only, while a swivel weapon
    // is wielded.
    public class AmmoHud : MonoBehaviour
    {
        /// <summary>
        /// Custom-data key on the weapon item that holds its stored shot count.
        /// </summary>
        private const string ShotsKey = "oblefen_shots";

        private Player m_player;
        private TextMeshProUGUI m_text;
        private float m_timer;
        /// <summary>
        /// Static, so the labels are localized once and shared by every instance.
        /// </summary>
        private static string s_ammoLabel;
        private static string s_eitrLabel;

        private void Awake()
        {
            m_player = GetComponent<Player>();
        }

        private void Update()
        {
            m_timer -= Time.deltaTime;
            if (m_timer > 0f) return;
            m_timer = 0.2f;
            // Other players' components keep nothing visible, so only the local player's line is
            // shown.
            if (m_player == null || m_player != Player.m_localPlayer || Hud.instance == null)
            {
                Hide();
                return;
            }
            var weapon = m_player.GetCurrentWeapon();
            if (weapon == null || !CorvettePlugin.SwivelAmmoWeapons.Contains(weapon.m_shared.m_name) || Hud.IsUserHidden())
            {
                Hide();
                return;
            }
            Watchdog.Crumb("ammo.hud");
            // If building fails, nothing is drawn, and the next refresh tries again.
            if (m_text == null && !Build()) return;

            int shots = 0;
            // A missing or unparseable value shows 0 shots.
            if (weapon.m_customData != null && weapon.m_customData.TryGetValue(ShotsKey, out string value))
                int.TryParse(value, out shots);
            int max = CorvettePlugin.SwivelShotsPerEitr.Value;
            var inventory = m_player.GetInventory();
            int eitr = inventory != null ? inventory.CountItems("$item_eitr") : 0;

            // Loaded shots pick the first colour. An empty gun with Eitr to reload picks the
            // second, and one with no Eitr picks the third.
            string color = shots > 0 ? "#ffd27a" : eitr > 0 ? "#ffffff" : "#ff6a6a";
            // Labels are localized once.
            if (s_ammoLabel == null)
            {
                s_ammoLabel = Localization.instance.Localize("$oblefen_ammo");
                s_eitrLabel = Localization.instance.Localize("$item_eitr");
            }
            string text = $"<color={color}>{s_ammoLabel} {shots} / {max}</color>   <color=#9fd3ff>{s_eitrLabel} x{eitr}</color>";
            // The text is assigned only when it changes, which avoids rebuilding the mesh every
            // refresh.
            if (text != m_text.text) m_text.text = text;
            if (!m_text.gameObject.activeSelf)
            {
                m_text.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Cloning the hover-name label gives the counter the same font and style. It is then
        /// re-anchored to the top centre, 14 px down. The method returns false while the HUD pieces
        /// it needs are missing.
        /// </summary>
        private bool Build()
        {
            if (Hud.instance.m_hoverName == null || Hud.instance.m_crosshair == null) return false;
            var parent = Hud.instance.m_rootObject != null ? Hud.instance.m_rootObject.transform : Hud.instance.m_crosshair.transform.parent;
            var clone = Object.Instantiate(Hud.instance.m_hoverName.gameObject, parent);
            clone.name = "OBLEFEN_AmmoHud";
            m_text = clone.GetComponent<TextMeshProUGUI>();
            // If the clone has no TextMeshPro component, it is discarded so no stray object stays
            // under the HUD.
            if (m_text == null)
            {
                Object.Destroy(clone);
                return false;
            }
            var rect = clone.GetComponent<RectTransform>();
            var top = new Vector2(0.5f, 1f);
            rect.anchorMin = top;
            rect.anchorMax = top;
            rect.pivot = new Vector2(0.5f, 1f);
            rect.anchoredPosition = new Vector2(0f, -14f);
            rect.sizeDelta = new Vector2(700f, 40f);
            m_text.alignment = TextAlignmentOptions.Center;
            // Keeps the label's font size but never below 22.
            m_text.fontSize = Mathf.Max(22f, m_text.fontSize);
            m_text.text = "";
            return true;
        }

        private void Hide()
        {
            if (m_text != null && m_text.gameObject.activeSelf)
            {
                m_text.gameObject.SetActive(false);
            }
        }

        private void OnDestroy()
        {
            if (m_text != null) Object.Destroy(m_text.gameObject);
        }
    }
}
