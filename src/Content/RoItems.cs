/*
 * Defines the prefab names of the mod's own items and registers them all: refining materials,
 * potions, usable special items, craftable feasts, class essences, the MVP core, runes, relics,
 * the class emblem, and ward and element stones. Register passes fixed values and the entries of
 * ClassGear, Relics and Jobs to five helpers. Each helper clones a vanilla base prefab, adjusts
 * its shared item data, may borrow another prefab's first icon and adds the result to the item
 * manager. The consumable helpers also register an SE_Stats named from the item, attached as its
 * consume effect.
 */
using HarmonyLib;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using RagnarokValheim.Data;
using UnityEngine;

namespace RagnarokValheim.Content
{
    public static class RoItems
    {
        /// <summary>
        /// These names are also written as literal strings in the Kafra catalog in Stations.
        /// Renaming a constant here without changing that text makes the shop log a missing item
        /// and drop the row.
        /// </summary>
        public const string Oridecon = "RO_Oridecon";
        public const string Elunium = "RO_Elunium";

        public const string RedPotion = "RO_RedPotion";
        public const string OrangePotion = "RO_OrangePotion";
        public const string YellowPotion = "RO_YellowPotion";
        public const string WhitePotion = "RO_WhitePotion";
        public const string BluePotion = "RO_BluePotion";

        public const string ButterflyWing = "RO_ButterflyWing";
        public const string BattleManual = "RO_BattleManual";
        public const string YggLeaf = "RO_YggLeaf";
        public const string YggSeed = "RO_YggSeed";

        /// <summary>
        /// Feast names are used by position: Register passes entries 0, 1 and 2 to Feast in that
        /// order, so the array's length and order must match those three calls.
        /// </summary>
        public static readonly string[] Feasts = new[] { "RO_FeastSmall", "RO_FeastHunter", "RO_FeastRoyal" };
        public const string BlueGem = "RO_BlueGem";

        public const string TreasureMap = "RO_TreasureMap";

        public static void Register()
        {
            // Each helper gives up on its own item when the base cannot be cloned, so one missing
            // base drops only that item, not the rest of the registration.
            Material(Oridecon, "Iron", "Oridecon",
                "Metal raro usado para refinar armas no Refinador.");
            Material(Elunium, "Crystal", "Elunium",
                "Cristal raro usado para refinar armaduras, escudos, elmos, capas e calçados.");

            // Potion takes the HP amount, then the eitr amount. A zero HP value switches the
            // description to the eitr text, as the blue potion below does.
            Potion(RedPotion, "MeadHealthMinor", "Poção Vermelha", 40f, 0f);
            Potion(OrangePotion, "MeadHealthMedium", "Poção Laranja", 90f, 0f);
            Potion(YellowPotion, "MeadHealthMajor", "Poção Amarela", 160f, 0f);
            Potion(WhitePotion, "MeadHealthLingering", "Poção Branca", 260f, 0f);
            Potion(BluePotion, "MeadEitrMinor", "Poção Azul", 0f, 60f);

            // Special items clone a mead base so they stay consumable, but take their icon from
            // the prefab named in the third argument.
            Special(ButterflyWing, "MeadStaminaMinor", "Feathers", "Asa de Borboleta",
                "Leva você instantaneamente até a sua cama (ponto de renascimento). " +
                "Não funciona carregando minério ou outros itens que não podem passar por portais.");
            Special(BattleManual, "MeadTasty", "AmberPearl", "Manual de Combate",
                "+50% de EXP de base e de classe por 30 minutos.");
            Special(YggLeaf, "MeadTasty", "Thistle", "Folha de Yggdrasil",
                "Chama de volta os aliados que morreram nos últimos 6 minutos (como Ressuscitar), " +
                "com todo o HP. Só é gasta se alguém tiver morrido.");
            Special(YggSeed, "MeadTasty", "Acorn", "Semente de Yggdrasil",
                "Recupera todo o HP e todo o SP na hora.");
            Material(BlueGem, "Eitr", "Gema Azul", "Componente de magias fortes (Nevasca, Chuva de Meteoros, Magnus Exorcismus, Judex, Cometa...). " +
                "Se houver uma no inventário, a magia a consome e causa +25% de dano por 4 s. Nunca é obrigatória.");
            Special(TreasureMap, "MeadTasty", "Coins", "Mapa do Tesouro",
                "Use para marcar no mapa um tesouro enterrado por perto (200–500 m). Chegue ao X para desenterrá-lo; às vezes há guardiões. Um mapa ativo por vez.");

            // Each RequirementConfig gives the ingredient prefab, its amount, the extra amount per
            // level (zero here) and the recovery flag.
            Feast(Feasts[0], "Banquete Simples", "+15% de regeneração de HP e +15 de stamina para o grupo (15 m) por 30 min.",
                new RequirementConfig[] { new RequirementConfig("CookedMeat", 3, 0, true), new RequirementConfig("Raspberry", 6, 0, true), new RequirementConfig("Honey", 3, 0, true) });
            Feast(Feasts[1], "Banquete do Caçador", "+5% de HP máx. e +3% de dano para o grupo (15 m) por 30 min.",
                new RequirementConfig[] { new RequirementConfig("DeerStew", 2, 0, true), new RequirementConfig("Sausages", 3, 0, true), new RequirementConfig("QueensJam", 2, 0, true) });
            Feast(Feasts[2], "Banquete Real", "+8% de HP máx., +5% de dano e +15% de regeneração de SP para o grupo (15 m) por 30 min.",
                new RequirementConfig[] { new RequirementConfig("LoxPie", 2, 0, true), new RequirementConfig("BloodPudding", 2, 0, true), new RequirementConfig("FishWraps", 2, 0, true) });

            // Makes one essence per class family. Its prefab name, icon prefab and display name
            // all come from ClassGear lookups keyed by the family, so every family needs an entry
            // in each lookup. Jobs supplies the class name used in the description.
            foreach (string fam in ClassGear.Families)
            {
                Simple(ClassGear.Essence(fam), ClassGear.EssenceIcons[fam], ClassGear.EssenceNames[fam],
                    "Material de classe. Usada na Forja Ragnarok para fabricar e evoluir os equipamentos de " + Jobs.Get(fam).Name +
                    " e na Mesa Rúnica para encantar. Cai de monstros (mais de elites, variantes, mini-chefes e MVPs).", 100);
            }
            // The MVP core uses a stack of 20, while essences and the emblem use 100.
            Simple("RO_MvpCore", "BlackCore", "Núcleo de MVP", "Núcleo deixado por MVPs de masmorra, MVPs errantes, chefes de instância e da Torre. Necessário para os estágios III e IV da Forja.", 20);
            foreach (RuneDef rune in ClassGear.Runes)
            {
                // The rune description is a header followed by one bullet line for each effect,
                // with the text produced by Cards.Describe. A rune with no effects gets only the
                // header.
                System.Text.StringBuilder eff = new System.Text.StringBuilder("Runa para a Mesa Rúnica (1 por equipamento):");
                foreach (CardEffect e in rune.Effects) eff.Append("\n• ").Append(Cards.Describe(e));
                Simple(rune.ItemName, rune.Icon, rune.Name, eff.ToString(), 20);
            }
            foreach (RelicDef rel in Relics.All)
            {
                // Relics stack to 1, unlike the other simple materials.
                Simple(rel.Id, rel.Icon, rel.Name, "Relíquia de classe. " + Relics.Describe(rel), 1);
            }
            Simple("RO_ClassEmblem", "SilverNecklace", "Emblema de Classe",
                "Cai de MVPs de masmorra, MVPs errantes, chefes da Torre, capítulos da Jornada e desafios de classe da Torre. " +
                "Na Kafra (aba Kafra → Troca de Emblemas), troque pela peça de conjunto de classe que falta ou por uma relíquia perdida.", 100);
            // The return scroll, wards and element stones all share the mead base. Through
            // Special, each one gets its own status-effect category built from its prefab name.
            Special("RO_ReturnScroll", "MeadTasty", "Thistle", "Pergaminho de Retorno", "Volta para o lugar onde você estava antes da última viagem (Kafra, Salão de Odin ou instância). Leva qualquer item.");
            Special("RO_Ward_Fire", "MeadTasty", "SurtlingCore", "Pedra de Proteção: Fogo", "Use com uma armadura de peito equipada: ela passa a proteger contra fogo (−25% desse dano). Troque quando quiser.");
            Special("RO_Ward_Water", "MeadTasty", "FreezeGland", "Pedra de Proteção: Água", "Use com uma armadura de peito equipada: ela passa a proteger contra gelo (−25% desse dano). Troque quando quiser.");
            Special("RO_Ward_Earth", "MeadTasty", "Obsidian", "Pedra de Proteção: Terra", "Use com uma armadura de peito equipada: ela passa a proteger contra veneno (−25%) e um pouco contra dano físico (−5%).");
            Special("RO_Ward_Wind", "MeadTasty", "Thunderstone", "Pedra de Proteção: Vento", "Use com uma armadura de peito equipada: ela passa a proteger contra raio (−25% desse dano). Troque quando quiser.");
            Special("RO_Stone_Fire", "MeadTasty", "SurtlingCore", "Pedra de Fogo", "Encanta a arma equipada com o elemento Fogo (forte contra Terra). O encanto é permanente até usar outra pedra.");
            Special("RO_Stone_Water", "MeadTasty", "FreezeGland", "Pedra de Água", "Encanta a arma equipada com o elemento Água (forte contra Fogo). O encanto é permanente até usar outra pedra.");
            Special("RO_Stone_Earth", "MeadTasty", "Obsidian", "Pedra de Terra", "Encanta a arma equipada com o elemento Terra (forte contra Vento). O encanto é permanente até usar outra pedra.");
            Special("RO_Stone_Wind", "MeadTasty", "Thunderstone", "Pedra de Vento", "Encanta a arma equipada com o elemento Vento (forte contra Água). O encanto é permanente até usar outra pedra.");
        }

        /// <summary>
        /// Builds a consumable from a mead base and attaches a one-second SE_Stats that this method
        /// gives no stat changes. The effect is named and categorized from the item name, so no two
        /// special items share one.
        /// </summary>
        private static void Special(string name, string basePrefab, string iconPrefab, string display, string desc)
        {
            CustomItem item = new CustomItem(name, basePrefab, new ItemConfig { Name = display, Description = desc });
            if (item.ItemDrop == null) { Plugin.Log.LogWarning("Base não encontrada: " + basePrefab); return; }

            SE_Stats se = ScriptableObject.CreateInstance<SE_Stats>();
            se.name = "SE_" + name;
            se.m_name = display;
            se.m_tooltip = desc;
            se.m_ttl = 1f;
            se.m_category = "ro_special_" + name;

            ItemDrop.ItemData.SharedData sd = item.ItemDrop.m_itemData.m_shared;
            GameObject pref = PrefabManager.Cache.GetPrefab<GameObject>(iconPrefab);
            ItemDrop iconDrop = pref != null ? pref.GetComponent<ItemDrop>() : null;
            // The icon is replaced only if the icon prefab is found and has at least one icon;
            // otherwise the mead's own icon stays. Either way, the status effect takes whatever
            // first icon the item ends up with.
            if (iconDrop != null && iconDrop.m_itemData.m_shared.m_icons != null && iconDrop.m_itemData.m_shared.m_icons.Length > 0)
                sd.m_icons = new[] { iconDrop.m_itemData.m_shared.m_icons[0] };
            if (sd.m_icons != null && sd.m_icons.Length > 0) se.m_icon = sd.m_icons[0];

            sd.m_consumeStatusEffect = se;
            sd.m_maxStackSize = 20;
            sd.m_weight = 0.2f;
            // The base mead's food, stamina and eitr values are zeroed, so eating the item does
            // not keep the base's food stats.
            sd.m_food = 0f; sd.m_foodStamina = 0f; sd.m_foodEitr = 0f;
            sd.m_description = desc;
            // The status effect is registered with the item manager before the item that refers to
            // it.
            ItemManager.Instance.AddStatusEffect(new CustomStatusEffect(se));
            ItemManager.Instance.AddItem(item);
        }

        // Banquete: status de grupo consumido + cauldron craftable
        private static void Feast(string name, string display, string desc, RequirementConfig[] reqs)
        {
            // Each cauldron craft yields one feast. If the mead base cannot be cloned, the feast
            // is dropped without a warning, unlike Special and Potion.
            CustomItem item = new CustomItem(name, "MeadTasty", new ItemConfig
            {
                Name = display, Description = desc,
                CraftingStation = Jotunn.Configs.CraftingStations.Cauldron,
                Requirements = reqs, Amount = 1
            });
            if (item.ItemDrop == null) return;

            SE_Stats se = ScriptableObject.CreateInstance<SE_Stats>();
            se.name = "SE_" + name;
            se.m_name = display;
            se.m_tooltip = desc;
            se.m_ttl = 1f;
            // All three feasts share this single category, while each special item gets a category
            // of its own.
            se.m_category = "ro_feast";

            ItemDrop.ItemData.SharedData sd = item.ItemDrop.m_itemData.m_shared;
            // Every feast borrows the MeatPlatter icon when the cache holds that prefab; otherwise
            // it keeps the mead base's icon.
            GameObject pref = PrefabManager.Cache.GetPrefab<GameObject>("MeatPlatter");
            ItemDrop iconDrop = pref != null ? pref.GetComponent<ItemDrop>() : null;
            if (iconDrop != null && iconDrop.m_itemData.m_shared.m_icons != null && iconDrop.m_itemData.m_shared.m_icons.Length > 0)
                sd.m_icons = new[] { iconDrop.m_itemData.m_shared.m_icons[0] };
            if (sd.m_icons != null && sd.m_icons.Length > 0) se.m_icon = sd.m_icons[0];

            sd.m_consumeStatusEffect = se;
            // Feasts stack to 10 and weigh 1 each, so their stacks are smaller and heavier than
            // those of special items.
            sd.m_maxStackSize = 10;
            sd.m_weight = 1f;
            sd.m_food = 0f; sd.m_foodStamina = 0f; sd.m_foodEitr = 0f;
            sd.m_description = desc;
            ItemManager.Instance.AddStatusEffect(new CustomStatusEffect(se));
            ItemManager.Instance.AddItem(item);
        }

        /// <summary>
        /// Makes a plain teleportable material from the Ruby base with the caller's stack size,
        /// weight 0.1 and zero value. When the named prefab is found, it borrows that prefab's
        /// first icon. It adds no status effect and logs nothing when the clone fails.
        /// </summary>
        private static void Simple(string name, string iconPrefab, string display, string desc, int stack)
        {
            CustomItem item = new CustomItem(name, "Ruby", new ItemConfig { Name = display, Description = desc });
            if (item.ItemDrop == null) return;
            ItemDrop.ItemData.SharedData sd = item.ItemDrop.m_itemData.m_shared;
            sd.m_itemType = ItemDrop.ItemData.ItemType.Material;
            sd.m_maxStackSize = stack;
            sd.m_weight = 0.1f;
            sd.m_value = 0;
            sd.m_teleportable = true;
            sd.m_description = desc;
            GameObject pref = PrefabManager.Cache.GetPrefab<GameObject>(iconPrefab);
            ItemDrop iconDrop = pref != null ? pref.GetComponent<ItemDrop>() : null;
            if (iconDrop != null && iconDrop.m_itemData.m_shared.m_icons != null && iconDrop.m_itemData.m_shared.m_icons.Length > 0)
                sd.m_icons = new[] { iconDrop.m_itemData.m_shared.m_icons[0] };
            ItemManager.Instance.AddItem(item);
        }

        /// <summary>
        /// Registers a material that keeps its base prefab's item type and icon. It only sets a
        /// stack of 50, weight 0.5, zero value and teleportable. A missing base is logged and
        /// skipped.
        /// </summary>
        private static void Material(string name, string basePrefab, string display, string desc)
        {
            CustomItem item = new CustomItem(name, basePrefab, new ItemConfig { Name = display, Description = desc });
            if (item.ItemDrop == null) { Plugin.Log.LogWarning("Base não encontrada: " + basePrefab); return; }
            ItemDrop.ItemData.SharedData sd = item.ItemDrop.m_itemData.m_shared;
            sd.m_maxStackSize = 50;
            sd.m_weight = 0.5f;
            sd.m_value = 0;
            sd.m_teleportable = true;
            ItemManager.Instance.AddItem(item);
        }

        /// <summary>
        /// Builds a one-second SE_Stats that grants the given health and eitr up front on use. The
        /// potion keeps the base mead's icon, and the effect shares that icon.
        /// </summary>
        private static void Potion(string name, string basePrefab, string display, float hp, float sp)
        {
            CustomItem item = new CustomItem(name, basePrefab, new ItemConfig { Name = display });
            if (item.ItemDrop == null) { Plugin.Log.LogWarning("Base não encontrada: " + basePrefab); return; }

            SE_Stats se = ScriptableObject.CreateInstance<SE_Stats>();
            se.name = "SE_" + name;
            se.m_name = display;
            se.m_tooltip = display;
            se.m_ttl = 1f;
            // All five potions share this one category.
            se.m_category = "ro_potion";
            se.m_healthUpFront = hp;
            se.m_eitrUpFront = sp;

            ItemDrop.ItemData.SharedData sd = item.ItemDrop.m_itemData.m_shared;
            if (sd.m_icons != null && sd.m_icons.Length > 0) se.m_icon = sd.m_icons[0];
            sd.m_consumeStatusEffect = se;
            sd.m_maxStackSize = 100;
            sd.m_weight = 0.3f;
            sd.m_food = 0f;
            sd.m_foodStamina = 0f;
            sd.m_foodEitr = 0f;
            // Any positive hp selects the HP text. Example: RedPotion (40, 0) describes 40 HP,
            // while BluePotion (0, 60) falls through to the eitr sentence with 60.
            sd.m_description = hp > 0f
                ? "Recupera " + hp + " de HP na hora. Recarga de 1 s."
                : "Recupera " + sp + " de SP (Eitr) na hora. Recarga de 1 s.";

            ItemManager.Instance.AddStatusEffect(new CustomStatusEffect(se));
            ItemManager.Instance.AddItem(item);
        }
    }
}
