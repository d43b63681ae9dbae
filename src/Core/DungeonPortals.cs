/*
 * Provides three interactable world objects for the dungeon system, each answering hover and use
 * through Valheim's Hoverable and Interactable interfaces. RoDungeonGate builds its hover text
 * from DungeonSystem queries and, on use, either changes the selected dungeon level or starts a
 * run. RoHallPortal teleports the player to a dungeon's gate. RoExitPortal clears the local
 * instance and sends the player back, with a spawn-point fallback. Hover strings go through
 * Localization so that $KEY_Use tokens become the player's key bindings.
 */
using System.Linq;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using Jotunn.Utils;
using RagnarokValheim.Data;
using UnityEngine;

namespace RagnarokValheim.Core
{
public class RoDungeonGate : MonoBehaviour, Hoverable, Interactable
{
    public DungeonDef Def;
    public bool Rift;

    public string GetHoverText()
    {
        if (Def == null) return "";
        // A null result means the run may start. Any other value is a reason shown in red at the
        // end of the tooltip, in place of the start prompt.
        string block = DungeonSystem.CanStart(Def, Rift);
        var sb = new System.Text.StringBuilder();
        if (Rift)
        {
            sb.Append("<color=#d0a0ff>Fenda do Tempo</color> — ").Append(Def.Name);
            // The configured minutes are multiplied by 60 before formatting, so a setting of 10
            // passes 600.
            sb.Append("\n4 ondas + MVP em ").Append(DungeonSystem.FormatTime(RoConfig.RiftMinutes.Value*60)).Append(". Medalha conforme o tempo.");
            sb.Append("\nRecorde: ").Append(DungeonSystem.DescribeRiftRecord(Def));
        }
        else if (Def.Kind == DungeonKind.Tower)
        {
            sb.Append("<color=#ffd780>").Append(Def.Name).Append("</color>");
            sb.Append("\nCheckpoint: andar ").Append(DungeonSystem.TowerCheckpoint()).Append(" — recorde: ").Append(DungeonSystem.DescribeRecord(Def));
            if (DungeonSystem.TowerResume() > 0) sb.Append("\n<color=#90ff90>Continua do andar ").Append(DungeonSystem.TowerResume()).Append("</color>");
            var top = DungeonSystem.TowerTop();
            // Each entry's Key is printed as the floor and its Value after the dash, numbered from
            // 1 in list order.
            for (int i = 0; i < top.Count; i++) sb.Append("\n").Append(i+1).Append(". andar ").Append(top[i].Key).Append(" — ").Append(top[i].Value);
        }
        else
        {
            sb.Append("<color=#ffcc66>").Append(Def.Name).Append("</color>  (nível ").Append(Def.Levels).Append(")");
            sb.Append("\nMVP: ").Append(Def.MvpTitle ?? Equipment.MonsterName(Def.Mvp)).Append(" — ").Append(Equipment.Sets[Def.SetId].Name);
            // Raids and instances have no selectable level, so the level picker and affixes are
            // left out. This matches the kinds that Interact refuses to cycle.
            if (Def.Kind != DungeonKind.Raid && Def.Kind != DungeonKind.Instance)
            {
                sb.Append("\nNível da masmorra: <color=#ffd700>+").Append(DungeonSystem.SelectedLevel(Def)).Append("</color> (liberado até +")
                  .Append(DungeonSystem.Unlocked(Def)).Append(")  [<color=yellow><b>Shift + $KEY_Use</b></color>] trocar");
                var aff = DungeonSystem.LevelAffixes(DungeonSystem.SelectedLevel(Def));
                if (aff.Count > 0) sb.Append("\n<color=#ff9a80>Afixos: ").Append(string.Join(", ", aff.ToArray())).Append("</color>");
            }
            sb.Append("\nRecorde do grupo: ").Append(DungeonSystem.DescribeRecord(Def));
        }
        if (Def.Kind != DungeonKind.Tower)
            sb.Append("\n").Append(ClassProgress.RecommendedText(Def, Rift || Def.Kind==DungeonKind.Raid || Def.Kind==DungeonKind.Instance ? 0 : DungeonSystem.SelectedLevel(Def)));
        // Cooldown is shown for every kind except tower. A rift on a tower definition still shows
        // it.
        if (Def.Kind != DungeonKind.Tower || Rift)
        {
            float cd = DungeonSystem.CooldownMinutes(Def, Rift);
            // Zero or negative reads as "nenhuma". Otherwise the value is rounded to whole
            // minutes, so 12.6 shows as 13.
            sb.Append("\n<color=#a0a0a0>Recarga: ").Append(cd > 0 ? cd.ToString("0") + " min (só desta " + (Rift ? "fenda" : "masmorra") + ")" : "nenhuma").Append("</color>");
        }
        sb.Append(block != null ? "\n<color=#ff9a80>" + block + "</color>" : "\n[<color=yellow><b>$KEY_Use</b></color>] Iniciar");
        return Localization.instance.Localize(sb.ToString());
    }
    public string GetHoverName()
    {
        return Def == null ? "" : (Rift ? "Fenda do Tempo" : Def.Name);
    }
    public float GetHoverOffset() { return 0f; }
    public bool Interact(Humanoid user, bool hold, bool alt)
    {
        // Returning false ignores held presses, remote humanoids and a gate with no definition.
        if (hold || user != Player.m_localPlayer || Def == null) return false;
        // The alt press, shown in the tooltip as Shift plus use, cycles the level only for kinds
        // that display the picker. Every other case falls through to TryStart.
        if (alt && !Rift && Def.Kind != DungeonKind.Tower && Def.Kind != DungeonKind.Raid && Def.Kind != DungeonKind.Instance)
        {
            DungeonSystem.CycleLevel(Def);
            return true;
        }
        return DungeonSystem.TryStart(Def, transform.position, Rift);
    }
    public bool UseItem(Humanoid user, ItemDrop.ItemData item) { return false; }
}

public class RoHallPortal : MonoBehaviour, Hoverable, Interactable
{
    public DungeonDef Def;
    public string GetHoverText() {
        if (Def == null) return "";
        // Called without the rift argument, so only the normal dungeon's start conditions are
        // checked.
        string block = DungeonSystem.CanStart(Def);
        return Localization.instance.Localize("<color=#ffcc66>" + Def.Name + "</color>  (nível " + Def.Levels + ")\n"
            + (block == null ? "<color=#90ff90>disponível</color>" : "<color=#ff9a80>" + block + "</color>")
            + "\n[<color=yellow><b>$KEY_Use</b></color>] Viajar até o portal");
    }
    public string GetHoverName() { return Def == null ? "" : Def.Name; }
    public float GetHoverOffset() { return 0f; }
    public bool Interact(Humanoid user, bool hold, bool alt) {
        if (hold || user != Player.m_localPlayer || Def == null) return false;
        Player p = Player.m_localPlayer;
        // Only moves the player to the gate's travel point. Starting the run is left to the gate
        // there.
        p.TeleportTo(DungeonSystem.GateTravelPoint(Def), p.transform.rotation, true);
        return true;
    }
    public bool UseItem(Humanoid user, ItemDrop.ItemData item) { return false; }
}

public class RoExitPortal : MonoBehaviour, Hoverable, Interactable
{
    public string GetHoverText() {
        return Localization.instance.Localize("<color=#ffd780>Portal de saída</color>\n[<color=yellow><b>$KEY_Use</b></color>] Voltar para onde você estava");
    }
    public string GetHoverName() { return "Portal de saída"; }
    public float GetHoverOffset() { return 0f; }
    public bool Interact(Humanoid user, bool hold, bool alt) {
        if (hold || user != Player.m_localPlayer) return false;
        // Leaving through the exit drops the local sky rooms, or InstanceSafety would lift the
        // player back into them from the ground below.
        DungeonSystem.ClearInstance();
        // When GoReturn reports no stored return point, the player goes to the profile's custom
        // spawn point, or 60 units above the world origin. One extra unit of height is added in
        // both cases.
        if (!DungeonSystem.GoReturn())
        {
            Player p = Player.m_localPlayer;
            Vector3 to = (Game.instance != null && Game.instance.GetPlayerProfile().HaveCustomSpawnPoint())
                ? Game.instance.GetPlayerProfile().GetCustomSpawnPoint() : Vector3.up * 60f;
            p.TeleportTo(to + Vector3.up, p.transform.rotation, true);
        }
        return true;
    }
    public bool UseItem(Humanoid user, ItemDrop.ItemData item) { return false; }
}
}
