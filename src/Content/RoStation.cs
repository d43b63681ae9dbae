/*
 * Lets a scene object act as a station. Hovering shows its display name with a use prompt. Using
 * it opens the window that matches its Type, and the station passes itself so that window can
 * reach its Trader.
 */
using UnityEngine;

namespace RagnarokValheim.Content
{
    /// <summary>
    /// Marca um objeto da cena como estação Ragnarok (interativo por E).
    /// </summary>
    public class RoStation : MonoBehaviour, Hoverable, Interactable
    {
        public StationType Type;
        public string DisplayName;

        public Trader Trader;

        private void Awake()
        {
            // The search includes inactive children, so a Trader on a disabled child is still
            // found when none was assigned.
            if (Trader == null) Trader = GetComponentInChildren<Trader>(true);
        }

        public string GetHoverText()
        {
            return DisplayName + "\n[<color=yellow><b>$KEY_Use</b></color>] Usar";
        }

        public string GetHoverName()
        {
            return DisplayName;
        }

        public float GetHoverOffset()
        {
            return 0f;
        }

        public bool Interact(Humanoid user, bool hold, bool alt)
        {
            // Held presses and users other than the local player are refused, so the window opens
            // once, on the interacting client.
            if (hold || user != Player.m_localPlayer) return false;
            switch (Type)
            {
                case StationType.Shop: UI.RoPanel.OpenKafra(this); return true;
                case StationType.Refiner: UI.RoGui.Open(UI.RoGui.Window.Refine, this); return true;
                case StationType.CardAltar: UI.RoGui.Open(UI.RoGui.Window.Cards, this); return true;
                case StationType.Forge: UI.RoGui.Open(UI.RoGui.Window.Forge, this); return true;
                case StationType.RuneTable: UI.RoGui.Open(UI.RoGui.Window.Runes, this); return true;
            }
            // A Type without a case here does nothing.
            return false;
        }

        public bool UseItem(Humanoid user, ItemDrop.ItemData item)
        {
            return false;
        }
    }
}
