/*
 * Builds a single self-contained HTML reference page, in Portuguese, from the mod's static data
 * tables and config values, and writes it to disk. Export calls Build and writes the result as
 * UTF-8 without a BOM. Build appends the sections in the same order as the nav anchors. Text taken
 * from data passes through H before insertion. Entries tagged with class "f" can be hidden by the
 * page's inline filt script as the user types in the search box.
 */
using System.IO;
using System.Text;
using RagnarokValheim.Data;
using RagnarokValheim.UI;
using UnityEngine;

namespace RagnarokValheim.Core
{
    /// <summary>Generates a standalone HTML wiki/reference of all Ragnarok systems.</summary>
    public static class WikiExport
    {
        public const string FileName = "RagnarokValheim_Wiki.html";
        /// <summary>
        /// Combining the BepInEx root with ".." places the file in that root's parent folder.
        /// GetFullPath resolves the ".." into an absolute path, and the path is recomputed on every
        /// access.
        /// </summary>
        public static string FilePath => Path.GetFullPath(Path.Combine(BepInEx.Paths.BepInExRootPath,
            Path.Combine("..", FileName)));

        /// <summary>
        /// Overwrites any existing file and returns the absolute path written. File errors are not
        /// caught here and reach the caller.
        /// </summary>
        public static string Export()
        {
            File.WriteAllText(FilePath, Build(), new UTF8Encoding(false));
            return FilePath;
        }

        /// <summary>
        /// Turns null into an empty string, removes anything shaped like a tag, then escapes what
        /// remains. For example, "a&lt;b&gt;c" becomes "ac", while "3 &lt; 5" has no closing
        /// bracket and becomes "3 &amp;lt; 5". The ampersand is replaced first; otherwise the
        /// "&amp;" in "&amp;lt;" would itself be escaped to "&amp;amp;lt;". Quotes are not escaped,
        /// and the results are only placed in element text.
        /// </summary>
        private static string H(string s)
        {
            if (s == null) return "";
            s = System.Text.RegularExpressions.Regex.Replace(s, "<[^>]+>", "");
            return s.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;");
        }

        /// <summary>
        /// Joins the effect descriptions with " · " and escapes the combined string once.
        /// </summary>
        private static string Fx(CardEffect[] fx) => H(Equipment.DescribeEffects(fx, " · "));

        /// <summary>
        /// Only builds the string and does no file I/O, so it can be called without writing
        /// anything.
        /// </summary>
        public static string Build()
        {
            var b = new StringBuilder();
            b.Append("<!doctype html><html lang=\"pt-BR\"><head><meta charset=\"utf-8\"><meta name=\"viewport\" content=\"width=device-width,initial-scale=1\">");
            b.Append("<title>Wiki RagnarokValheim</title><style>");
            // The stylesheet is embedded inline so the exported file needs no external assets.
            b.Append(@":root{--bg:#1b1410;--panel:#2a1f17;--panel2:#33261b;--line:#4a3726;--text:#eadbc4;--muted:#a8957c;--gold:#e8b75a;--green:#9fd49a;--red:#e58f78}
*{box-sizing:border-box}body{margin:0;background:var(--bg);color:var(--text);font:15px/1.5 Georgia,'Times New Roman',serif}
header{position:sticky;top:0;z-index:5;background:linear-gradient(#2e2219,#241a12);border-bottom:2px solid var(--line);padding:12px 16px}
h1{margin:0;font-size:22px;color:var(--gold);letter-spacing:.5px}nav{display:flex;flex-wrap:wrap;gap:6px;margin-top:8px}
nav a{color:var(--text);text-decoration:none;padding:4px 10px;border:1px solid var(--line);border-radius:4px;background:var(--panel)}nav a:hover{border-color:var(--gold);color:var(--gold)}
#q{margin-top:8px;width:100%;max-width:420px;padding:6px 10px;border-radius:4px;border:1px solid var(--line);background:#120d0a;color:var(--text);font:inherit}
main{max-width:1100px;margin:0 auto;padding:16px}section{margin:28px 0}h2{color:var(--gold);border-bottom:1px solid var(--line);padding-bottom:4px}
h3{color:var(--gold);margin:18px 0 6px}.card{background:var(--panel);border:1px solid var(--line);border-radius:6px;padding:12px 14px;margin:10px 0}
.muted{color:var(--muted)}.ok{color:var(--green)}.bonus{color:var(--green)}table{width:100%;border-collapse:collapse;margin:8px 0;font-size:14px}
th,td{border:1px solid var(--line);padding:6px 8px;text-align:left;vertical-align:top}th{background:var(--panel2);color:var(--gold)}tr:nth-child(even) td{background:#231a13}
.tag{display:inline-block;padding:0 6px;border-radius:3px;background:#3d2c1d;color:var(--gold);font-size:12px;margin-right:4px}
.wrap{overflow-x:auto}@media(max-width:600px){body{font-size:14px}th,td{padding:4px 5px}}");
            b.Append("</style></head><body><header><h1>Wiki RagnarokValheim</h1><nav>");
            b.Append("<a href=\"#guia\">Guia</a><a href=\"#masmorras\">Masmorras</a><a href=\"#conjuntos\">Conjuntos</a><a href=\"#unicos\">Peças únicas</a>");
            b.Append("<a href=\"#mundo\">Mundo</a><a href=\"#cartas\">Cartas</a><a href=\"#classes\">Classes e habilidades</a><a href=\"#atributos\">Atributos</a></nav>");
            // The filt function runs on every keystroke.
            b.Append("<input id=\"q\" placeholder=\"Buscar (ex.: Troll, crítico, Cavaleiro)...\" oninput=\"filt(this.value)\"></header><main>");
            b.Append("<p class=\"muted\">Gerada pelo mod versão ").Append(Plugin.Version).Append(" a partir dos dados do jogo.</p>");

            // --- Guide ---
            b.Append("<section id=\"guia\"><h2>Guia de progressão</h2><p>Cada chefe derrotado libera mais níveis e a masmorra do bioma seguinte. ");
            b.Append("As masmorras aparecem no mapa com o ícone de chefe e mostram o status (bloqueada, recarga ou disponível).</p><div class=\"wrap\"><table><tr><th>Etapa</th><th>Bioma</th><th>Nível</th><th>Masmorra</th><th>Conjunto</th><th>Classe</th><th>Chefe</th></tr>");
            // Each stage's tier is looked up with Dungeons.ByTier and used without a null check.
            // Every stage tier therefore needs a dungeon, and that dungeon's SetId must exist in
            // Equipment.Sets.
            foreach (var s in Guide.Stages)
            {
                var dd = Dungeons.ByTier(s.Tier);
                b.Append("<tr class=\"f\"><td>").Append(s.Tier).Append("</td><td>").Append(H(s.Biome)).Append("</td><td>").Append(H(s.Levels)).Append("</td><td>")
                 .Append(H(dd.Name)).Append("</td><td>").Append(H(Equipment.Sets[dd.SetId].Name)).Append("</td><td>")
                 .Append(H(s.Classes)).Append("</td><td>").Append(H(s.Boss)).Append("</td></tr>");
            }
            b.Append("</table></div><h3>Tetos de nível por chefe</h3><div class=\"wrap\"><table><tr><th>Marco</th><th>Base máx.</th><th>Aprendiz / 1ª / 2ª / 3ª (classe máx.)</th></tr>");
            // Zero job caps are shown as an em dash, so {0, 50, 60, 70} renders as "— / 50 / 60 /
            // 70". These rows have no "f" class, so search never hides them.
            foreach (var m in Progression.Milestones)
                b.Append("<tr><td>").Append(H(m.BossName)).Append("</td><td>").Append(m.BaseCap).Append("</td><td>")
                 .Append(string.Join(" / ", System.Array.ConvertAll(m.JobCapByTier, x => x == 0 ? "—" : x.ToString()))).Append("</td></tr>");
            b.Append("</table></div></section>");

            // --- Dungeons ---
            b.Append("<section id=\"masmorras\"><h2>Masmorras</h2><p>Ao interagir com o portal começam 3 ondas de monstros e depois um MVP. Repetível a cada ").Append(RoConfig.DungeonCooldownMinutes.Value.ToString("0")).Append(" minutos por jogador. Todos que estiverem a até 40 m quando começa recebem a recarga e podem pegar o loot. ")
              .Append("A masmorra falha se ninguém do grupo estiver vivo perto do portal; se quem iniciou morrer ou se afastar, há 60 s para trazê-lo de volta. ")
              .Append("Cada vitória libera o próximo nível (Shift + E no portal escolhe). Ao lado de cada portal comum há uma Fenda do Tempo.</p>");
            // Normal dungeons are headed with their tier number, such as "3. ", and every other
            // kind gets a star. Mvp ids go through Equipment.MonsterName before display.
            foreach (var d in Dungeons.All)
            {
                b.Append("<div class=\"card f\"><h3>").Append(d.Kind == DungeonKind.Normal ? d.Tier + ". " : "★ ").Append(H(d.Name)).Append("</h3>");
                b.Append("<p>").Append(H(d.Description)).Append("</p>");
                b.Append("<span class=\"tag\">").Append(H(RoPanel.BiomeName(d.Biome))).Append("</span><span class=\"tag\">nível ").Append(H(d.Levels)).Append("</span><span class=\"tag\">libera após ").Append(H(d.UnlockBoss)).Append("</span>");
                b.Append("<p><b>Ondas:</b> ");
                var names = new System.Collections.Generic.List<string>();
                // Wave entries are converted to display names, joined, and escaped once as a
                // whole.
                foreach (var w in d.Waves) names.Add(Equipment.MonsterName(w));
                b.Append(H(string.Join(", ", names.ToArray()))).Append("<br><b>MVP:</b> ").Append(H(Equipment.MonsterName(d.Mvp))).Append(" (").Append(d.MvpStars).Append(" estrela(s))");
                // The drop percentages in this line are fixed text, not read from config or loot
                // code. Accessory must be a key in Equipment.ById.
                b.Append("<br><b>Recompensas:</b> 1 peça do ").Append(H(Equipment.Sets[d.SetId].Name)).Append(" (30% de uma 2ª), 20% de ").Append(H(Equipment.ById[d.Accessory].Name)).Append(", 30% da carta do MVP, Oridecon/Elunium e ouro.");
                b.Append("<br><b>Prepara para:</b> ").Append(H(d.NextBoss)).Append("</p></div>");
            }
            b.Append("</section>");

            // --- Sets ---
            b.Append("<section id=\"conjuntos\"><h2>Conjuntos das masmorras</h2><p>Peças especiais não gastam durabilidade e já vêm 15% mais fortes que o item base (não podem ser melhoradas na bancada). Podem ser refinadas e receber cartas.</p>");
            // Only normal dungeons get a set card. Each card lists the set's pieces and then one
            // extra row for that dungeon's accessory.
            foreach (var d in Dungeons.All)
            {
                if (d.Kind != DungeonKind.Normal) continue;
                var set = Equipment.Sets[d.SetId];
                b.Append("<div class=\"card f\"><h3>").Append(H(set.Name)).Append("</h3><p class=\"muted\">").Append(H(d.Name)).Append(" (").Append(H(RoPanel.BiomeName(d.Biome))).Append(")</p>");
                b.Append("<p class=\"bonus\"><b>2 peças:</b> ").Append(Fx(set.Bonus2)).Append("<br><b>4 peças:</b> ").Append(Fx(set.Bonus4)).Append("</p><div class=\"wrap\"><table><tr><th>Peça</th><th>Base do Valheim</th><th>Efeitos</th></tr>");
                foreach (var id in set.Pieces)
                {
                    var e = Equipment.ById[id];
                    b.Append("<tr><td>").Append(H(e.Name)).Append("</td><td>").Append(H(e.Base)).Append("</td><td>").Append(Fx(e.Effects)).Append("</td></tr>");
                }
                var acc = Equipment.ById[d.Accessory];
                b.Append("<tr><td>").Append(H(acc.Name)).Append(" <span class=\"tag\">acessório 20%</span></td><td>acessório</td><td>").Append(Fx(acc.Effects)).Append("</td></tr>");
                b.Append("</table></div></div>");
            }
            b.Append("</section>");

            // --- Uniques ---
            b.Append("<section id=\"unicos\"><h2>Peças únicas de monstros</h2><div class=\"wrap\"><table><tr><th>Item</th><th>Base</th><th>Onde conseguir</th><th>Efeitos</th></tr>");
            // Every drop's Item must be a key in Equipment.ById, or the indexer lookup fails.
            foreach (var dr in Equipment.Drops)
            {
                var e = Equipment.ById[dr.Item];
                b.Append("<tr class=\"f\"><td>").Append(H(e.Name)).Append("</td><td>").Append(H(e.Base)).Append("</td><td>").Append(H(e.Source)).Append("</td><td>").Append(Fx(e.Effects)).Append("</td></tr>");
            }
            b.Append("</table></div><p class=\"muted\">Monstros com estrelas têm +50% de chance por estrela.</p></section>");

            // --- World systems ---
            b.Append("<section id=\"mundo\"><h2>Mundo: dificuldade, elementos, elites, MVPs, invasões e itens</h2>");
            // Each section is a key/value pair. Line breaks are converted to <br> after escaping,
            // so the inserted tags survive H.
            foreach (var s in WorldWiki.Sections())
            {
                b.Append("<div class=\"card f\"><h3>").Append(H(s.Key)).Append("</h3><p>")
                 .Append(H(s.Value).Replace("\n", "<br>")).Append("</p></div>");
            }
            b.Append("</section>");

            // --- Cards ---
            b.Append("<section id=\"cartas\"><h2>Cartas</h2><p>Chance de ").Append((RoConfig.CardDropChance.Value * 100f).ToString("0.##"))
             .Append("% por abate (+50% por estrela). Cartas MVP: ").Append((RoConfig.MvpCardDropChance.Value * 100f).ToString("0")).Append("%. ")
             .Append("Insira no Altar de Cartas; remover devolve a carta e custa zeny. Armas com qualidade 3+ têm 2 slots.</p><div class=\"wrap\"><table><tr><th>Carta</th>")
             .Append("<th>Monstro</th><th>Equipamento</th><th>Bioma</th><th>Efeitos</th></tr>");
            foreach (var c in Cards.All)
            {
                // The MVP tag is raw markup and is deliberately left out of H. The monster column
                // falls back to Monster when Source is null, and the column headed Bioma shows
                // c.Tier.
                b.Append("<tr class=\"f\"><td>").Append(c.Mvp ? "<span class=\"tag\">MVP</span>" : "").Append(H(c.Display)).Append("</td><td>").Append(H(c.Source ?? c.Monster)).Append("</td><td>")
                 .Append(H(Cards.SlotName(c.Slot))).Append("</td><td>").Append(c.Tier).Append("</td><td>")
                 .Append(Fx(c.Effects)).Append("</td></tr>");
            }
            b.Append("</table></div></section>");

            // --- Jobs & skills ---
            b.Append("<section id=\"classes\"><h2>Classes e habilidades</h2>");
            // Tier 0 is labelled Aprendiz and higher tiers "Nª classe". Only the first parent is
            // shown, even if Parents lists several.
            foreach (var j in Jobs.Ordered)
            {
                b.Append("<div class=\"card f\"><h3>").Append(H(j.Name)).Append(" <span class=\"tag\">").Append(j.Tier == 0 ? "Aprendiz" : j.Tier + "ª classe").Append("</span></h3>");
                b.Append("<p>").Append(H(j.Description));
                if (j.Parents.Length > 0) b.Append("<br><span class=\"muted\">Evolui de: ").Append(H(Jobs.Get(j.Parents[0]).Name)).Append("</span>");
                b.Append("</p><div class=\"wrap\"><table><tr><th>Habilidade</th><th>Tipo</th><th>Nv. máx.</th><th>Efeito no nível máximo</th><th>Requisitos</th></tr>");
                foreach (var s in SkillDefs.All)
                {
                    if (s.Job != j.Id) continue;
                    // Any kind other than Passive or Buff is labelled Ativa.
                    string kind = s.Kind == SkillKind.Passive ? "Passiva" : s.Kind == SkillKind.Buff ? "Suporte" : "Ativa";
                    var pre = new System.Collections.Generic.List<string>();
                    // Prerequisites are "id:level" strings. An id with no matching SkillDefs entry
                    // is shown raw, so "x:5" renders as "x 5". An entry without a colon would make
                    // pp[1] throw.
                    foreach (var p in s.Prereq)
                    {
                        var pp = p.Split(':');
                        var nd = SkillDefs.Get(pp[0]);
                        pre.Add((nd != null ? nd.Name : pp[0]) + " " + pp[1]);
                    }
                    // Both the effect text and the SP cost are computed at MaxLevel. SP is shown
                    // only for active skills, and a null PerLevel leaves the cell empty.
                    b.Append("<tr><td><b>").Append(H(s.Name)).Append("</b><br><span class=\"muted\">").Append(H(s.Summary)).Append("</span></td><td>")
                     .Append(kind).Append("</td><td>").Append(s.MaxLevel).Append("</td><td>").Append(H(s.PerLevel != null ? s.PerLevel(s.MaxLevel) : ""))
                     .Append(s.IsActive ? " <span class=\"muted\">(SP " + s.SpCost(s.MaxLevel) + ")</span>" : "")
                     .Append("</td><td>").Append(H(string.Join(", ", pre.ToArray()))).Append("</td></tr>");
                }
                b.Append("</table></div></div>");
            }
            b.Append("</section>");

            // --- Stats ---
            b.Append("<section id=\"atributos\"><h2>Atributos</h2><div class=\"wrap\"><table><tr><th>Atributo</th><th>Efeitos por ponto</th></tr>");
            b.Append("<tr><td>STR</td><td>Dano corpo a corpo (0,5% + quadrático a cada 10), +2 de peso</td></tr>");
            b.Append("<tr><td>AGI</td><td>Velocidade de ataque +0,25% (máx. +60%), velocidade para puxar o arco +0,4% (máx. +80%), esquiva +0,2%, stamina máx. +0,3, −0,3% de stamina nos ataques</td></tr>");
            b.Append("<tr><td>VIT</td><td>HP máx. (+1% do bônus por nível), −0,25% de dano recebido (máx. 35%), regen. de HP</td></tr>");
            b.Append("<tr><td>INT</td><td>Dano mágico, SP máx. ×(1 + INT/100), regen. de SP</td></tr>");
            b.Append("<tr><td>DEX</td><td>Dano à distância, +0,2% corpo a corpo, −0,2% de custo de SP</td></tr>");
            b.Append("<tr><td>LUK</td><td>Crítico +0,3% (dano ×1,4 + 0,4%/pt), esquiva perfeita +0,1%</td></tr></table></div>");
            b.Append("<p class=\"muted\">SP = (10 + nível × fator da classe × 5) × (1 + INT/100). Regeneração: 0,4% do SP máx. + 0,025 × INT por segundo; HP: 0,3% do HP máx. + 0,05 × VIT por segundo.</p></section>");

            // filt lowercases the query and shows each ".f" element whose text contains it. An
            // empty query matches everything, because indexOf("") is 0. Rows without "f" stay
            // visible unless their parent card is hidden.
            b.Append("</main><script>function filt(v){v=v.toLowerCase();document.querySelectorAll('.f').forEach(function(e){e.style.display=e.textContent.toLowerCase().indexOf(v)>=0?'':'none'})}</script></body></html>");
            return b.ToString();
        }
    }
}
