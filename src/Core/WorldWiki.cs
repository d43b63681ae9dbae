/*
 * Builds the text of the panel's wiki as an ordered list of title and body pairs, written in
 * Portuguese with bold, colour and italic rich-text markup. Each section mixes fixed prose with
 * live values from config entries, the current difficulty and content tables such as elements,
 * elite affixes, wandering MVPs, synergies, card combos, class gear, journey chapters, relics,
 * sets, runes and variants. Nothing is cached, so every call re-reads those values. Many numbers
 * are written directly into the prose, so changing the matching game logic leaves the text stale
 * until it is edited by hand.
 */
using System.Collections.Generic;
using System.Text;
using RagnarokValheim.Data;
using RagnarokValheim.UI;

namespace RagnarokValheim.Core
{
    /// <summary>
    /// Textos da wiki do painel sobre as regras e sistemas do mundo.
    /// </summary>
    public static class WorldWiki
    {
        /// <summary>
        /// Returns a new list on every call, and the order of the Add calls below is the order of
        /// the sections. Any failing lookup in the content tables propagates out of this method, so
        /// no list is returned at all.
        /// </summary>
        public static List<KeyValuePair<string, string>> Sections()
        {
            var sections = new List<KeyValuePair<string, string>>();

            // A fresh builder is created for each section that needs one. Reusing the old builder
            // without doing this would prepend the previous section's text.
            var sb = new StringBuilder();
            // The current difficulty is read once here and reused further down to scale the elite
            // spawn percentage.
            var d = WorldContent.Difficulty;
            // The panel path shown to the player is fixed text and is not taken from the UI code.
            sb.Append("Escolhida pelo host em <b>13 - Mundo → Dificuldade</b>. Atual: <color=#ffd700>").Append(d.Name).Append("</color>.");
            // Every difficulty is listed, including the active one, which also appears in the
            // header line.
            foreach (var opt in WorldContent.Difficulties)
                sb.Append("\n• <b>").Append(opt.Name).Append("</b>: ").Append(opt.Description);
            sections.Add(Kv("Dificuldade do mundo", sb.ToString()));

            sb = new StringBuilder();
            // The +20% and −15% figures are prose only and are not read from the element tables.
            sb.Append("Alguns monstros têm elemento (aparece ao lado do nome). A vantagem é leve: no máximo <b>+20%</b> de dano, ou <b>−15%</b> na desvantagem. Nenhum monstro é imune, então dá para jogar normalmente com um único tipo de dano.\n");
            sb.Append("O elemento do seu ataque vem da arma encantada (Pedras de Fogo/Água/Terra/Vento, no Kafra) ou, sem encanto, do dano elemental do golpe (magias, Encantar com Chamas/Gelo/Raios, cartas, Aspersio).");
            // These six elements are the only ones given a 'strong against' line. Fantasma is
            // mentioned only in the neutral-attack note that follows.
            Element[] elements = { Element.Fogo, Element.Agua, Element.Terra, Element.Vento, Element.Veneno, Element.Sagrado };
            foreach (var e in elements)
                sb.Append("\n• ").Append(Elements.Tag(e)).Append(" forte contra ").Append(Elements.StrongAgainst(e));
            sb.Append("\n• Mesmo elemento: −15%. Ataque neutro contra ").Append(Elements.Tag(Element.Fantasma)).Append(": −15%.");
            // Inverts the monster-to-element map into an element-to-monster-names map, so each
            // element gets a single line in the wiki.
            var byEl = new Dictionary<Element, List<string>>();
            foreach (var kv in Elements.ByMonster)
            {
                // The first monster seen with a given element creates that element's list. For
                // example, two monsters mapped to Fogo end up in one list and print as a single
                // line, 'Fogo: A, B'.
                if (!byEl.ContainsKey(kv.Value)) byEl[kv.Value] = new List<string>();
                byEl[kv.Value].Add(Equipment.MonsterName(kv.Key));
            }
            // Only elements with at least one monster get a line. Their order follows the
            // dictionary's enumeration and is not a fixed element order.
            foreach (var kv in byEl)
                sb.Append("\n<b>").Append(Elements.Tag(kv.Key)).Append(":</b> ").Append(string.Join(", ", kv.Value.ToArray()));
            sections.Add(Kv("Elementos", sb.ToString()));

            sb = new StringBuilder();
            // The percentage is the config chance times the difficulty's elite multiplier, times
            // 100. For example, 0.05 × 1.5 × 100 gives 7.5, which prints as 7.5 with the current
            // culture's decimal separator. A whole result such as 5 prints as 5, with no decimal.
            // The HP, damage and reward multipliers are prose.
            sb.Append((RoConfig.EliteChance.Value * d.Elite * 100f).ToString("0.#")).Append("% dos monstros comuns nascem <color=#ffcc33>Elite</color>: maiores, com ×2,5 de HP e +30% de dano. Dão ×3 de EXP, ×3 de chance de carta, um Oridecon/Elunium garantido, 40% de Gema Azul e 5% de Folha de Yggdrasil.");
            // Only these four affixes are listed. Any other affix value is left out of the wiki.
            foreach (EliteAffix affix in new EliteAffix[] { EliteAffix.Veloz, EliteAffix.Blindado, EliteAffix.Vampirico, EliteAffix.Explosivo })
                sb.Append("\n• <b>").Append(WorldContent.AffixName(affix)).Append("</b>: ").Append(WorldContent.AffixDescription(affix));
            sections.Add(Kv("Monstros elite", sb.ToString()));

            sb = new StringBuilder();
            // The "0" format rounds to whole minutes, so 22.6 prints as 23. The reward percentages
            // are fixed prose.
            sb.Append("A cada ~").Append(RoConfig.WanderingMvpMinutes.Value.ToString("0")).Append(" minutos, um MVP pode surgir perto de um jogador (fora da base). Todos recebem o aviso e o MVP fica marcado no mapa. Ele vai embora após ").Append(RoConfig.WanderingMvpDurationMinutes.Value.ToString("0")).Append(" minutos.\nRecompensas: 25% da carta MVP do bioma, 50% de Semente de Yggdrasil, 30% de Folha, 35% de uma peça do conjunto do bioma, materiais de refino, Gemas Azuis e ouro.");
            // Each wandering MVP line shows the biome name, the MVP's title and the display name
            // of its prefab.
            foreach (var mvp in WorldContent.WanderingMvps)
                sb.Append("\n• ").Append(RoPanel.BiomeName(mvp.Biome)).Append(": <b>").Append(mvp.Title).Append("</b> (").Append(Equipment.MonsterName(mvp.Prefab)).Append(")");
            sections.Add(Kv("MVPs errantes", sb.ToString()));

            // The config fraction becomes a whole percentage, so 0.25 prints as 25. The wave count
            // and the rewards are prose.
            sections.Add(Kv("Invasões noturnas", "Depois do Eikthyr, a cada noite há " + (RoConfig.InvasionChance.Value * 100f).ToString("0") + "% de chance de mortos-vivos atacarem quem estiver em uma base (perto de uma bancada ou fogueira). São 3 ondas, mais fortes a cada chefe derrotado. Ao repelir: ouro, materiais de refino e chance de Gema Azul. Os monstros podem danificar construções, como nos ataques normais do Valheim."));

            sb = new StringBuilder();
            // The prices and drop sources in this block are fixed text. They do not follow any
            // shop or loot table.
            sb.Append("• <b>Pedras de Fogo, Água, Terra e Vento</b> (Kafra, 3000z): use com a arma equipada para dar a ela o elemento. Troque quando quiser.\n");
            sb.Append("• <b>Gema Azul</b> (Kafra, 600z; elites, invasões, masmorras): magias fortes consomem uma, se houver, e causam +25% de dano por 4 s. Nunca é obrigatória.\n");
            sb.Append("• <b>Folha de Yggdrasil</b> (Kafra, 8000z; elites, MVPs): chama de volta os aliados que morreram nos últimos 6 minutos, com todo o HP.\n");
            sb.Append("• <b>Semente de Yggdrasil</b> (Kafra, 12000z; MVPs, Fenda com Ouro): recupera todo o HP e SP.\n");
            sb.Append("• <b>Cartas MVP de masmorra</b>: só caem dos MVPs de masmorra (mais com o nível da masmorra), da Fenda do Tempo, da Torre e dos MVPs errantes. Veja a lista em Cartas.");
            sections.Add(Kv("Itens novos", sb.ToString()));

            // The 15%/7%/10% per-level scaling and the 60 s grace period are fixed in this text.
            sections.Add(Kv("Níveis e recordes das masmorras", "Cada vitória numa masmorra libera o próximo nível (+1, +2... até +" + DungeonSystem.MaxLevel + ") para todo o grupo que estava lá. No portal, <b>Shift + E</b> troca o nível. Cada nível: +15% de HP, +7% de dano e +10% de EXP dos monstros, mais estrelas a cada 4 níveis, e recompensas maiores (mais peças, carta do MVP, carta MVP de masmorra, materiais e ouro). O recorde do grupo (nível mais alto, depois o menor tempo, com os nomes) aparece no portal e na wiki.\nSe quem iniciou morrer ou se afastar, o grupo tem 60 s para trazê-lo de volta (Ressuscitar ou Folha de Yggdrasil)."));

            // The gold and silver time limits (half and 75% of the rift time) are prose. Only the
            // total minutes come from config.
            sections.Add(Kv("Fenda do Tempo", "Ao lado de cada portal comum há uma fenda roxa: 4 ondas e o MVP contra o relógio (" + RoConfig.RiftMinutes.Value.ToString("0") + " min). Ouro (até metade do tempo): 2 peças, 50% de carta MVP e Semente de Yggdrasil. Prata (até 75%): 1 peça e 25% de carta MVP. Bronze: materiais e chance de peça. Tem recarga própria."));

            sections.Add(Kv("Mercador Kafra: missões e teleporte", "A Kafra agora tem 3 serviços: <b>loja</b>, <b>missões do dia</b> (3 por dia, iguais para o grupo: caçar, entregar materiais, elites ou masmorra; cada uma paga zeny e Oridecon/Elunium; as 3 juntas dão bônus e chance de Mapa do Tesouro) e <b>teleporte</b> para qualquer outra Kafra construída (100z + 1z a cada 20 m). O teleporte, os portais do jogo, a Asa de Borboleta e Ressuscitar levam qualquer item, inclusive minério."));
            sections.Add(Kv("Missões de classe", "Para mudar de classe é preciso concluir a missão da classe escolhida (aba Status): caçar monstros ou entregar itens ligados à classe. A missão começa quando você aperta Começar; abates anteriores não contam."));
            // The achievement count is the live size of the journal's list. The album bonuses are
            // prose.
            sections.Add(Kv("Diário: conquistas, títulos e álbum", "A aba Diário mostra as missões, " + Journal.Achievements.Count + " conquistas (zeny, itens e títulos que aparecem para o grupo) e o álbum de cartas. Toda carta que passar pelo inventário fica registrada; cada bioma completo dá +1 em todos os atributos e as 7 cartas MVP de masmorra dão +5% de dano."));
            sections.Add(Kv("Mapas do tesouro", "Caem de elites (10%, 20% na Lua de Sangue), MVPs errantes (60%), acampamentos e do bônus das missões. Ao usar, um X aparece no mapa a 200–500 m. Chegando lá: ouro, materiais, Gemas Azuis e chance de Folha, peça de conjunto ou carta. Metade das vezes há guardiões."));

            // Converts the config fraction to a whole percentage in the same way as the invasion
            // section.
            sections.Add(Kv("Lua de Sangue", "Depois do Eikthyr, cada noite tem " + (RoConfig.BloodMoonChance.Value * 100f).ToString("0") + "% de chance de ser uma Lua de Sangue: o céu fica vermelho, elites aparecem 3× mais, a EXP sobe 25% e as cartas 50% até o amanhecer."));
            sections.Add(Kv("Acampamentos inimigos", "Há 2 acampamentos por bioma (aparecem no mapa quando avistados). Ao chegar perto, os defensores atacam: 2 ondas e um Chefe do Acampamento elite. Vencendo, o acampamento vira um posto avançado para o mundo todo, com Kafra (que entra no teleporte), cama e fogueira de verdade. Se o grupo perder, dá para tentar de novo em 10 minutos."));

            // The recipes and bonuses of all three banquets are written out by hand.
            sections.Add(Kv("Banquetes do grupo", "O único buff temporário de comida. Feitos no caldeirão e usados como um item: valem para todos a até 15 m por 30 min (um banquete por vez).\n" +
                "• Banquete Simples (3 Carnes cozidas, 6 Framboesas, 3 Mel): +15% de regeneração de HP, +15 de stamina.\n" +
                "• Banquete do Caçador (2 Ensopados de cervo, 3 Linguiças, 2 Geleias da rainha): +5% de HP máx., +3% de dano.\n" +
                "• Banquete Real (2 Tortas de lox, 2 Chouriços, 2 Wraps de peixe): +8% de HP máx., +5% de dano, +15% de regeneração de SP."));

            // The same support-range config value also sets the song aura radius in the skills
            // section.
            sb = new StringBuilder("Cada aliado a até " + RoConfig.SupportRange.Value.ToString("0") + " m dá a você o bônus da família da classe dele (cada família conta uma vez):");
            // Each family appears once, with its bonus effects rendered as one comma-separated
            // phrase.
            foreach (string f in Synergy.Families)
                sb.Append("\n• ").Append(Synergy.FamilyName(f)).Append(": ").Append(Equipment.DescribeEffects(Synergy.FamilyBonus(f), ", "));
            // The trio bonus is shown after the per-family lines, using the same effect formatter.
            sb.Append("\n• Trio (3 famílias diferentes juntas): ").Append(Equipment.DescribeEffects(Synergy.TrioBonus, ", "));
            sections.Add(Kv("Sinergias de grupo", sb.ToString()));

            sb = new StringBuilder("Cartas equipadas ao mesmo tempo (em qualquer peça) ativam bônus extras:");
            // Each combo is rendered entirely by the card table's own describer.
            foreach (var combo in Cards.Combos)
                sb.Append("\n• ").Append(Cards.Describe(combo));
            sections.Add(Kv("Combinações de cartas", sb.ToString()));

            // Asking for the affixes at level 17 yields the accumulated list that is joined here.
            // The thresholds +5, +8, +11, +14 and +17 are typed into the prose and must be edited
            // if the affix levels change.
            sections.Add(Kv("MVPs, afixos e recompensas das masmorras", "Os MVPs de masmorra golpeiam áreas marcadas com luz vermelha (2 s para sair), chamam reforços aos 60% de HP e ficam furiosos aos 30%.\nA partir do +5, cada nível ganha afixos que se acumulam: " + string.Join(", ", DungeonSystem.LevelAffixes(17).ToArray()) + " (+5, +8, +11, +14 e +17).\nNo fim, cada jogador por perto escolhe 1 entre 3 peças do conjunto (as que ainda não tem aparecem primeiro), e uma janela mostra o que caiu e quem escolheu o quê.\nTorre sem Fim: saindo entre andares, ela continua de onde você parou; morrendo, volta ao checkpoint. O portal mostra as 5 melhores subidas do grupo."));
            // The hotbar page key is inserted as its string form. The 2 pages of 8 slots and the
            // combo multipliers are prose.
            sections.Add(Kv("Habilidades e barra", "• Canções viram aura: um círculo dourado de " + RoConfig.SupportRange.Value.ToString("0") + " m em volta de quem canta; os aliados só recebem a canção dentro dele.\n• Combos: Lex Aeterna + golpe do Gatuno/Mercenário/Sicário = ×1,5 (consome a marca). Alvo sob Oratio: ataques à distância sempre são críticos.\n• Barra com 2 páginas de 8 (" + RoConfig.HotbarPageKey.Value + " troca). As habilidades principais têm visual próprio (anel de luz e clarão), visto pelo grupo.\n• Gatuno ganhou Esconderijo e Golpe Baixo; Arqueiro ganhou Rajada Tripla e Precisão."));
            sections.Add(Kv("Refinador", "Armas +7/+8 brilham em azul, +9 em roxo e +10 em dourado (o grupo vê). Peças especiais podem ser desmontadas no Refinador: devolvem Oridecon/Elunium, zeny e as cartas inseridas."));

            // The stage costs and unlock bosses in this text are fixed and are not read from the
            // forge data.
            sb = new StringBuilder("Cada família tem uma arma e um acessório que evoluem do estágio I ao VI na <b>Forja Ragnarok</b> (martelo → Ragnarok). Qualquer um pode equipar; o bônus de classe só vale para a família certa. Evoluir mantém refino, cartas, runa, encanto e elemento.\n" +
                "Custos por estágio (I / II / III / IV / V / VI): Essências 3 / 5 / 8 / 12 / 16 / 20, materiais Sílex / Bronze / Prata / Metal Negro / Flametal ×10 / Flametal ×25, Núcleo de MVP — / — / 1 / 2 / 3 / 4, zeny 500 / 2.000 / 8.000 / 20.000 / 40.000 / 80.000. Liberados após Eikthyr / O Ancião / Moder / Yagluth / A Rainha / Fader.");
            foreach (ClassLine line in Equipment.Lines)
            {
                // Looks up the final-stage item of the line, so that item must be registered under
                // the id returned for the maximum stage.
                EquipDef fin = Equipment.ById[line.ItemId(Equipment.MaxStage)];
                // Each line shows its stage names joined with arrows. The final item's general
                // effects and its class-only effects are shown separately.
                sb.Append("\n• <b>").Append(line.Name).Append("</b> (").Append(Jobs.Get(line.Family).Name).Append("): ").Append(string.Join(" → ", line.Names))
                    .Append(". No estágio VI: ").Append(Equipment.DescribeEffects(fin.Effects, ", "))
                    .Append("; classe: ").Append(Equipment.DescribeEffects(fin.ClassEffects, ", "));
            }
            sections.Add(Kv("Equipamentos de classe e Forja Ragnarok", sb.ToString()));

            sb = new StringBuilder("Material da Forja e da Mesa Rúnica. Caem de monstros (2%; elites 30%; metade das vezes é da família de quem matou), de variantes (15%, da família delas), mini-chefes, MVPs de masmorra, MVPs errantes e tesouros. O <b>Núcleo de MVP</b> cai de MVPs de masmorra, MVPs errantes, chefes de instância e chefes da Torre.");
            // Every family listed in ClassGear.Families needs an entry in the essence name table
            // for this lookup to succeed.
            foreach (string f in ClassGear.Families)
                sb.Append("\n• ").Append(ClassGear.EssenceNames[f]).Append(": ").Append(Jobs.Get(f).Name).Append(" e evoluções");
            sections.Add(Kv("Essências", sb.ToString()));

            sb = new StringBuilder("Painel Ragnarok (K) → Coleções → <b>Jornada</b>: um capítulo por bioma, em ordem. Cumprindo todas as tarefas, a recompensa chega sozinha e o próximo objetivo aparece no rastreador do canto direito. Cada capítulo dá Essências da sua família, Emblemas, zeny, um item e um título.");
            // An index loop is used so the chapters are numbered from 1 in list order.
            for (int i = 0; i < ClassProgress.Chapters.Count; i++)
            {
                ClassProgress.Chapter ch = ClassProgress.Chapters[i];
                var tasks = new List<string>();
                // The task texts of a chapter are joined with semicolons, and the reward text
                // follows in italics.
                foreach (ClassProgress.JTask t in ch.Tasks) tasks.Add(t.Text);
                sb.Append("\n• <b>").Append(i + 1).Append(". ").Append(ch.Name).Append("</b>: ").Append(string.Join("; ", tasks.ToArray())).Append(". <i>").Append(ch.RewardText()).Append("</i>");
            }
            sb.Append("\n<b>Marcos de nível</b>:");
            // Each milestone level is followed by its reward in parentheses and a trailing
            // semicolon.
            foreach (int lv in ClassProgress.LevelMilestones)
                sb.Append(" ").Append(lv).Append(" (").Append(ClassProgress.MilestoneReward(lv)).Append(");");
            // The colour bands and the +2 per dungeon level rule are prose. They are not computed
            // here.
            sb.Append("\n<b>Nível recomendado</b>: aparece no portal, no mapa e na Kafra (verde = ok, amarelo = até 10 abaixo, vermelho = mais que isso). Cada nível +N da masmorra soma 2 ao recomendado. Entrar muito abaixo só mostra um aviso.");
            sections.Add(Kv("Jornada e objetivos", sb.ToString()));

            sb = new StringBuilder("Item assinatura de cada caminho: muda como uma habilidade funciona. Funciona só por estar no <b>inventário</b> (não ocupa espaço de equipamento), só para a família certa e a partir da classe dele (a de 3ª substitui a de 2ª). Você ganha a relíquia ao mudar para a classe; se perder, troque por Emblemas na Kafra.\nAo mudar para a <b>1ª classe</b>, você ganha a arma de classe I da sua família e 3 Essências; na 2ª e na 3ª, a relíquia (ou um Núcleo de MVP para famílias sem relíquia), Essências e Emblemas.");
            // Each relic line shows its name, the job name resolved from its job id, its
            // description and its bonus effects.
            foreach (RelicDef r in Relics.All)
                sb.Append("\n• <b>").Append(r.Name).Append("</b> (").Append(Jobs.Get(r.JobId).Name).Append("): ").Append(r.Desc).Append(" Bônus: ").Append(Equipment.DescribeEffects(r.Effects, ", ")).Append(".");
            sections.Add(Kv("Relíquias de classe", sb.ToString()));

            // Only the two emblem prices come from code. The drop sources and floor numbers are
            // prose.
            sb = new StringBuilder("Cada caminho tem dois conjuntos de 4 peças. Qualquer um pode vestir, mas os <b>bônus de 2 e 4 peças só valem para a família da classe</b>. As peças caem 70% das vezes do conjunto de alguém do grupo.\n• <b>Intermediários</b> (MVPs das masmorras do Pântano à Névoa em qualquer nível, chefes da Torre dos andares 20 a 50; troca por " + ClassGear.EmblemCostMid + " Emblemas após O Ancião).\n• <b>Finais</b> (masmorras +5 das Planícies em diante, raide, chefes da Torre do andar 30; troca por " + ClassGear.EmblemCostLate + " Emblemas após Moder).");
            // Intermediate sets are appended before the final sets, which matches the order of the
            // prose above.
            foreach (string sid in Equipment.MidClassSets)
                AppendSet(sb, Equipment.Sets[sid]);
            foreach (string sid in Equipment.ClassSets)
                AppendSet(sb, Equipment.Sets[sid]);
            sections.Add(Kv("Conjuntos de classe", sb.ToString()));

            // Shows all three emblem prices, using the same constants as the shop exchange.
            sections.Add(Kv("Emblemas de Classe", "Moeda dos MVPs. Caem de MVPs de masmorra (1 + 1 a cada 5 níveis; 3 na raide), MVPs errantes (2), chefes da Torre (1), capítulos da Jornada, marcos de nível, mudança de classe e desafios da Torre. Na Kafra → <b>Troca de Emblemas</b>: peça intermediária " + ClassGear.EmblemCostMid + ", peça final " + ClassGear.EmblemCostLate + ", relíquia perdida " + ClassGear.EmblemCostRelic + "."));

            // The challenge formulas are prose. For example, on floor 20 the healing target reads
            // 300 + 30 × 20 = 900 HP.
            sections.Add(Kv("Desafios de classe da Torre", "Nos andares de chefe da Torre sem Fim (10, 20, 30...), cada um recebe um desafio da sua família para cumprir no andar: Noviço e evoluções curam o grupo (300 + 30 × andar de HP); Arqueiro e evoluções acertam ataques à distância (20 + andar/2) ou cantam uma canção; Gatuno e evoluções acertam críticos (10 + andar/5); as outras famílias derrotam 4 inimigos. Cumprido: 2 Emblemas, 3 Essências e progresso na <b>Aura da Torre</b> (luz suave na cor da família, nível 1/2/3 com 1/5/10 desafios; o grupo vê e você pode desligar em Coleções → Jornada). Com 5 e 10 desafios: títulos."));

            sb = new StringBuilder("Na <b>Mesa Rúnica</b> (martelo → Ragnarok), cada equipamento recebe 1 runa (remover custa zeny e devolve a runa) e um <b>encantamento</b> de 1 a 3 bônus sorteados da sua família (zeny + 1 Essência; re-sortear quando quiser). Nada quebra.\nRunas (MVPs, mini-chefes, MVPs errantes, tesouros):");
            // Each rune is listed with its effects rendered by the shared formatter.
            foreach (RuneDef r in ClassGear.Runes)
                sb.Append("\n• ").Append(r.Name).Append(": ").Append(Equipment.DescribeEffects(r.Effects, ", "));
            sections.Add(Kv("Runas e encantamentos", sb.ToString()));

            sb = new StringBuilder("Versões fortalecidas de monstros do jogo, com habilidade própria. Aparecem nas instâncias e, raramente (1,5%), no mundo.");
            // Each variant's family is used to look up its essence name, so it must exist in the
            // essence name table.
            foreach (VariantDef v in Variants.All)
                sb.Append("\n• <b>").Append(v.Title).Append("</b> (").Append(Equipment.MonsterName(v.Base)).Append("): ").Append(v.Desc).Append(". Essência: ").Append(ClassGear.EssenceNames[v.Family]);
            sections.Add(Kv("Monstros variantes", sb.ToString()));

            sections.Add(Kv("Instâncias", "Esconderijo da Guilda (Floresta Negra), Catedral Profanada (Pântano) e Teatro Abandonado (Montanha) levam o grupo (quem estiver a até 35 m do portal) para uma arena no alto do céu: sala 1 com monstros e variantes, sala 2 com mini-chefe (2 Essências do tema e chance de runa) e sala 3 com o chefe (peça de conjunto à escolha, 3 Essências do tema, Núcleo de MVP, 50% da runa do tema). Atravesse as pontes para avançar. Quem cair volta para a sala. No fim, um portal de saída devolve cada um para onde estava."));
            // The hall price comes from the Kafra services constant. The scroll's 300z price is
            // fixed text.
            sections.Add(Kv("Viagens rápidas", "Chegar perto de um portal de masmorra o registra. Na Kafra: <b>Salão de Odin</b> (" + KafraServices.HallCost + "z) com portais para todas as masmorras descobertas, <b>viagem direta</b> para qualquer portal descoberto e teleporte para outras Kafras. Toda viagem guarda o ponto de onde você saiu: o <b>Pergaminho de Retorno</b> (Kafra, 300z) e os portais de saída levam de volta."));

            // The marker key's string form is inserted. The 30 s duration and the mouse-button
            // note are prose.
            sections.Add(Kv("Marcador compartilhado", "Aperte " + RoConfig.MarkerKey.Value + " (botão do meio do mouse, por padrão) olhando para um ponto ou inimigo: todos veem uma luz, o nome e um pino no mapa por 30 s."));

            return sections;
        }

        /// <summary>
        /// Appends one bullet per set: the piece names in the set's own order, then its 2-piece and
        /// 4-piece bonuses.
        /// </summary>
        private static void AppendSet(StringBuilder sb, SetDef set)
        {
            var names = new List<string>();
            // Each piece id must exist in Equipment.ById, because the piece's display name is read
            // from there.
            foreach (string pid in set.Pieces) names.Add(Equipment.ById[pid].Name);
            sb.Append("\n• <b>").Append(set.Name).Append("</b>: ").Append(string.Join(", ", names.ToArray()))
                .Append(". 2 peças: ").Append(Equipment.DescribeEffects(set.Bonus2, ", "))
                .Append("; 4 peças: ").Append(Equipment.DescribeEffects(set.Bonus4, ", ")).Append(".");
        }

        /// <summary>
        /// Pairs a section title with its body, and is used for every entry in the list.
        /// </summary>
        private static KeyValuePair<string, string> Kv(string title, string text) { return new KeyValuePair<string, string>(title, text); }
    }
}
