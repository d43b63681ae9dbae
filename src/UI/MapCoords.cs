/*
 * Draws a label next to the mouse while the large map is open. The label shows the world X/Z under
 * the cursor, the biome there and the direction from the local player. A fixed line at the bottom
 * left shows the player's own X/Z. Everything runs in OnGUI each frame: config, map mode and
 * player checks gate it, then a private Minimap method turns the cursor into a world point through
 * reflection. Both labels go through Shadowed, which draws a dark offset copy first and the real
 * text on top.
 */
using System.Reflection;
using System.Text.RegularExpressions;
using HarmonyLib;
using RagnarokValheim.Core;
using UnityEngine;

namespace RagnarokValheim.UI
{
    /// <summary>
    /// Coordenadas em cima do mapa grande.
    ///  • Cursor no chão: coordenada exata, bioma e direção a partir de você.
    ///  • Sua posição embaixo, sempre.
    /// A conversão da tela é o ScreenToWorldPoint nativo do Minimap, via reflection.
    /// </summary>
    public class MapCoords : MonoBehaviour
    {
        /// <summary>
        /// Looked up once; if the method is not found this stays null and OnGUI draws nothing.
        /// </summary>
        static readonly MethodInfo ScreenToWorld =
            AccessTools.Method(typeof(Minimap), "ScreenToWorldPoint");

        GUIStyle _style;

        void OnGUI()
        {
            if (!RoConfig.MapCoords.Value || Minimap.instance == null || !Minimap.IsOpen()
                || ScreenToWorld == null) { return; }
            if (Minimap.instance.m_mode != Minimap.MapMode.Large) { return; }
            var me = Player.m_localPlayer;
            if (me == null) { return; }

            // Built lazily here because GUI.skin can only be read from inside OnGUI.
            if (_style == null)
            {
                _style = new GUIStyle(GUI.skin.label)
                    { fontSize = 15, richText = true, fontStyle = FontStyle.Bold };
                _style.normal.textColor = Color.white;
            }

            // GUI.matrix is global IMGUI state and RewardGui scales it, so it is reset here to
            // keep these rects in raw screen pixels.
            GUI.matrix = Matrix4x4.identity;
            Vector3 wp;
            // Input.mousePosition is bottom-left based, as the map conversion gets it; any
            // exception from the call just skips this frame.
            try { wp = (Vector3)ScreenToWorld.Invoke(Minimap.instance, new object[] { Input.mousePosition }); }
            catch (System.Exception) { return; }

            string biome = WorldGenerator.instance != null ? RoPanel.BiomeName(WorldGenerator.instance.GetBiome(wp)) : "";
            string dir = Guide.Direction(me.transform.position, wp);
            string info = "X " + wp.x.ToString("0") + "   Z " + wp.z.ToString("0")
                          + "\n<size=13>" + biome + " — " + dir + "</size>";

            // The event mouse position is top-left based, matching GUI rects, so the label sits 22
            // px right of and 10 px below the cursor.
            Vector2 mp = Event.current.mousePosition;
            var rect = new Rect(mp.x + 22, mp.y + 10, 320, 48);
            // sombra pra ler em cima de fog/grama/água clara
            Shadowed(rect, info);

            var myp = me.transform.position;
            Shadowed(new Rect(20f, Screen.height - 60f, 400f, 40f),
                     "Você: X " + myp.x.ToString("0") + "   Z " + myp.z.ToString("0"));
        }

        void Shadowed(Rect r, string text)
        {
            var col = _style.normal.textColor;
            _style.normal.textColor = new Color(0, 0, 0, .85f);
            // The shadow copy has its color tags removed so the black style color applies to all
            // of it; the visible copy keeps them.
            GUI.Label(new Rect(r.x + 1.5f, r.y + 1.5f, r.width, r.height), StripColor(text), _style);
            _style.normal.textColor = col;
            GUI.Label(r, text, _style);
        }

        static string StripColor(string s)
        {
            return Regex.Replace(s, "<color=[^>]+>|</color>", "");
        }
    }
}
