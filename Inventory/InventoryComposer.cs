/*
 * Turns one inventory snapshot and an optional filter into a render-ready view: a weight bar,
 * wallet rows, and category sections of sorted entries, each with action flags, facts text and a
 * drop-confirm hint. Compose drives the flow. It computes the weight bar from the whole snapshot
 * and maps the wallets. It then folds loose gear into grouped rows by key and passes each group's
 * first member to ComposeGear and each stack to ComposeStack; both return a category with its
 * entry, which Bucket files. Sections come out in CategoryOrder, sorted by CompareEntries and
 * narrowed by category and search text. Detail lines come from ComposeDetailLines, which branches
 * to weapon or armor text read from CombatBalanceMirror's matrix.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace WalkingSkeleton.Inventory
{
    /// <summary>
    /// The inventory window's brain, minus the UI: one <see cref="InventoryView"/> per inputs
    /// snapshot — wallet value rows, sectioned items/stacks with their facts and action flags,
    /// the weight bar, the search/category narrowing.
    /// </summary>
    public static class InventoryComposer
    {
        /// <summary>The category sections in the order they render.</summary>
        public static IReadOnlyList<InventoryCategory> RenderedCategories => CategoryOrder;

        // Fixed section order.
        private static readonly InventoryCategory[] CategoryOrder =
        {
            InventoryCategory.Weapons, InventoryCategory.Armor, InventoryCategory.Jewelry,
            InventoryCategory.Consumables, InventoryCategory.Deployables, InventoryCategory.Tools,
            InventoryCategory.Materials, InventoryCategory.Gems, InventoryCategory.Currencies,
            InventoryCategory.Other,
        };

        public const long LargeDropQuantity = 10;      // carried stack drops at or above this confirm
        public const long LargeCrownDrop = 1000;       // crown drops at or above this confirm

        // Body-armor and jewelry slots may not change in combat; the reason rides on the row
        // the same tick this gate withholds the buttons.
        public const string ArmorLockedNote = "Armor changes wait for the fight to end.";
        public const string JewelryLockedNote = "Jewelry changes wait for the fight to end.";
        /// <summary>
        /// At or above this share of capacity, but still below capacity, the bar reads Near; with
        /// 10,000 g capacity that starts at 8,500 g.
        /// </summary>
        private const double NearWeightFraction = 0.85;
        /// <summary>
        /// Set as the Note of every wallet row whose Droppable is false; droppable wallets get an
        /// empty Note.
        /// </summary>
        private const string PremiumNote = "Premium currency cannot be dropped.";

        /// <summary>Build the view. Rendering filters (search, category) narrow after the weight
        /// bar is computed — the bar always shows the full snapshot.</summary>
        public static InventoryView Compose(InventoryInput input, InventoryFilter filter)
        {
            // The bar is taken from the raw CarriedGrams and CapacityGrams before any grouping or
            // filtering, so search and category choices never change it.
            var view = new InventoryView { Weight = ComposeWeight(input.CarriedGrams, input.CapacityGrams) };

            // Null lists read as empty here and below. A wallet without a display name shows its
            // Currency key instead, and a null Currency becomes an empty key.
            foreach (var wallet in input.Wallets ?? new List<WalletInput>())
                view.Currencies.Add(new CurrencyView
                {
                    Currency = wallet.Currency ?? "",
                    DisplayName = string.IsNullOrEmpty(wallet.DisplayName) ? wallet.Currency : wallet.DisplayName,
                    Balance = wallet.Balance, Droppable = wallet.Droppable,
                    Note = wallet.Droppable ? "" : PremiumNote,
                });

            // A category gets a list only when an entry lands in it (see Bucket), so the section
            // loop can skip absent categories with one lookup.
            var buckets = new Dictionary<InventoryCategory, List<InventoryEntry>>();
            // total counts input items and stacks, not rows: three identical loose items fold into
            // one row yet add 3 here, so TotalEntries can exceed the number of rows.
            int total = 0;
            // Identical loose items fold into grouped rows: equipped and wearable gear keeps a row
            // per instance, and a city key with a source keeps its own row per source.
            var groupBuckets = new Dictionary<string, List<GearInput>>(StringComparer.Ordinal);
            // Records each key the first time it appears, so groups are composed in the order
            // their first member arrived.
            var groupOrder = new List<string>();
            foreach (var gear in input.Items ?? new List<GearInput>())
            {
                // The row's own EquipSlot wins over the definition's, the same fallback
                // ComposeGear uses, so grouping and the Equip flag agree on what is wearable.
                string bodySlot = !string.IsNullOrEmpty(gear.EquipSlot) ? gear.EquipSlot : gear.Facts?.EquipSlot;
                // Key precedence: equipped items first, then anything wearable, then a key_to_city
                // with a SourceRef, then definition plus tier. Example: two unequipped items with
                // DefinitionId 'tonic' and DisplayTier '+1' both key to 'tonic|+1' and share one
                // row; a null tier just leaves the key ending in '|'.
                string groupKey = !string.IsNullOrEmpty(gear.EquippedSlot) ? "equipped|" + gear.ItemInstanceId
                    : !string.IsNullOrEmpty(bodySlot) ? "gear|" + gear.ItemInstanceId
                    : gear.Facts?.ConsumableEffect == "key_to_city" && !string.IsNullOrEmpty(gear.SourceRef)
                        ? gear.DefinitionId + "|" + gear.DisplayTier + "|" + gear.SourceRef
                    : gear.DefinitionId + "|" + gear.DisplayTier;
                if (!groupBuckets.TryGetValue(groupKey, out var bucket))
                {
                    bucket = new List<GearInput>();
                    groupBuckets[groupKey] = bucket;
                    groupOrder.Add(groupKey);
                }
                bucket.Add(gear);
                ++total;
            }
            foreach (var groupKey in groupOrder)
            {
                var members = groupBuckets[groupKey];
                // Per-instance rows keep the instance id; a loose group takes its group key as id.
                string groupId = groupKey.StartsWith("equipped|", StringComparison.Ordinal)
                    || groupKey.StartsWith("gear|", StringComparison.Ordinal)
                    ? null : "g:" + groupKey;
                // Only the first member is composed, with the member count as Quantity; its
                // instance id, name and facts stand for the whole group.
                Bucket(buckets, ComposeGear(members[0], input, members.Count, groupId));
            }
            // Stacks are never grouped: each StackInput becomes one row and counts once toward
            // total.
            foreach (var stack in input.Stacks ?? new List<StackInput>()) { Bucket(buckets, ComposeStack(stack, input)); ++total; }
            view.TotalEntries = total;

            // A null filter means no search and all categories; the text is trimmed, so
            // whitespace-only text filters nothing.
            string search = (filter?.SearchText ?? "").Trim();
            int visible = 0;
            foreach (var category in CategoryOrder)
            {
                if (!buckets.TryGetValue(category, out var entries)) continue;
                // A category filter skips every other section outright, before sorting or
                // searching.
                if (filter?.Category is InventoryCategory cat && cat != category) continue;

                // Sorts the bucket list in place; with no search text that same list becomes the
                // section's Entries.
                entries.Sort(CompareEntries);
                var shown = entries;
                if (search.Length > 0)
                {
                    shown = new List<InventoryEntry>();
                    // Matches checks only Name and Description, ignoring case.
                    foreach (var entry in entries) if (Matches(entry, search)) shown.Add(entry);
                }
                // Sections left empty by the search are dropped, so Sections holds only categories
                // with visible rows, and VisibleEntries sums rows, not item quantities.
                if (shown.Count == 0) continue;
                visible += shown.Count;
                // The title is the enum name as written, for example 'Deployables'.
                view.Sections.Add(new CategorySection { Category = category, Title = category.ToString(), Entries = shown });
            }
            view.VisibleEntries = visible;
            return view;
        }

        // ---- mappings ---------------------------------------------------------------------

        public static InventoryCategory MapCategory(string category) => (category ?? "").ToLowerInvariant() switch
        {
            "weapon" => InventoryCategory.Weapons,
            "armor" => InventoryCategory.Armor,
            "jewelry" => InventoryCategory.Jewelry,
            "consumable" => InventoryCategory.Consumables,
            "deployable" => InventoryCategory.Deployables,
            "tool" => InventoryCategory.Tools,
            "material" => InventoryCategory.Materials,
            "gem" => InventoryCategory.Gems,
            "currency" => InventoryCategory.Currencies,
            _ => InventoryCategory.Other,
        };

        /// <summary>
        /// Matching ignores case; unknown, empty or null rarities rank 0 like common. Rank 2 and up
        /// (rare, epic, legendary) makes dropping ask for confirmation, and higher ranks sort
        /// first.
        /// </summary>
        public static int RarityRank(string rarity) => (rarity ?? "").ToLowerInvariant() switch
        {
            "legendary" => 4, "epic" => 3, "rare" => 2, "uncommon" => 1, _ => 0,
        };

        /// <summary>Quantity-input parsing: digits only, 0 refused, a count above what the
        /// player holds refused (the server would refuse it anyway).</summary>
        public static bool TryParseQuantity(string text, long owned, out long quantity)
        {
            // quantity is zeroed first so every false return leaves it at 0.
            quantity = 0;
            if (string.IsNullOrWhiteSpace(text)) return false;
            // NumberStyles.None refuses signs, separators and inner spaces, so '1,000' or '+5'
            // fail, while the outer Trim still lets ' 12 ' through; a value too big for long also
            // fails.
            if (!long.TryParse(text.Trim(), NumberStyles.None, CultureInfo.InvariantCulture, out long parsed))
                return false;
            // Example: '5' with owned 3 is refused, '3' is accepted; when owned is 0 or less every
            // count is refused.
            if (parsed <= 0 || parsed > owned) return false;
            quantity = parsed;
            return true;
        }

        /// <summary>The half preset's math, named where the unit tests can pin it.</summary>
        public static long Half(long owned) => Math.Max(1, owned / 2);

        // ---- entry composition ------------------------------------------------------------

        private static void Bucket(Dictionary<InventoryCategory, List<InventoryEntry>> buckets,
            (InventoryCategory category, InventoryEntry entry) composed)
        {
            // Creates the category list on first use; entries keep arrival order until Compose
            // sorts them.
            if (!buckets.TryGetValue(composed.category, out var list)) buckets[composed.category] = list = new List<InventoryEntry>();
            list.Add(composed.entry);
        }

        /// <summary>
        /// Yields at most one hotbar flag: Remove when the item is already on the hotbar, else Add.
        /// Wearables are looked up by instance id in HotbarGear, consumables by definition id in
        /// HotbarConsumables; an item with an equip slot is judged as gear even if it also has a
        /// consumable effect. A null input, no hotbar, or neither kind gives None.
        /// </summary>
        private static EntryActions HotbarFlags(InventoryInput input, string equipSlot, string consumableEffect,
            string definitionId, string instanceId)
        {
            if (input == null || !input.HotbarAvailable) return EntryActions.None;
            if (!string.IsNullOrEmpty(equipSlot))
                return (input.HotbarGear != null && input.HotbarGear.Contains(instanceId ?? ""))
                    ? EntryActions.HotbarRemove : EntryActions.HotbarAdd;
            if (!string.IsNullOrEmpty(consumableEffect))
                return (input.HotbarConsumables != null && input.HotbarConsumables.Contains(definitionId ?? ""))
                    ? EntryActions.HotbarRemove : EntryActions.HotbarAdd;
            return EntryActions.None;
        }

        private static (InventoryCategory, InventoryEntry) ComposeGear(GearInput gear, InventoryInput input,
            int count = 1, string groupId = null)
        {
            var facts = gear.Facts;
            // A null or unknown facts category maps to Other.
            var category = MapCategory(facts?.Category);
            bool equipped = !string.IsNullOrEmpty(gear.EquippedSlot);
            // Missing rarity reads as common for the facts line, sorting and drop confirmation.
            string rarity = string.IsNullOrEmpty(facts?.Rarity) ? "common" : facts.Rarity;
            string equipSlot = !string.IsNullOrEmpty(gear.EquipSlot) ? gear.EquipSlot : facts?.EquipSlot;

            var actions = EntryActions.None;
            // Anything wearable gets exactly one of Equip or Unequip, chosen by whether it sits in
            // a slot now.
            if (!string.IsNullOrEmpty(equipSlot)) actions |= equipped ? EntryActions.Unequip : EntryActions.Equip;
            if (category == InventoryCategory.Deployables) actions |= EntryActions.Deploy;
            // Already-at-max gear advertises no refinement (Enhanceable=false plus a zero cost).
            if (gear.NextEnhanceCostWood > 0 && (gear.Facts?.Enhanceable ?? true))
            {
                actions |= EntryActions.Enhance;
                // Sealed trials appear only together with Enhance and only while the caller owns a
                // seal.
                if (input.OwnsSeal) actions |= EntryActions.EnhanceSealed;
            }
            if (gear.Droppable)
            {
                actions |= EntryActions.Drop;
                // Bury likewise needs both a droppable item and a shovel.
                if (input.OwnsShovel) actions |= EntryActions.Bury;
            }
            if (!string.IsNullOrEmpty(facts?.ConsumableEffect)) actions |= EntryActions.Use;
            // The == true comparison makes a null SourceRef count as no map.
            if (gear.SourceRef?.StartsWith("map:", StringComparison.Ordinal) == true) actions |= EntryActions.ViewMap;
            actions |= HotbarFlags(input, equipSlot, facts?.ConsumableEffect, gear.DefinitionId, gear.ItemInstanceId);
            if (input.GuideAvailable) actions |= EntryActions.Explain;
            // Currency-category items end with no actions at all, overriding every flag set above,
            // Drop and Explain included.
            if (category == InventoryCategory.Currencies) actions = EntryActions.None;

            // Combat gating: body armor (head, chest, legs, feet) and jewelry may not change
            // during a fight; the row carries the reason instead.
            string actionNote = "";
            // Each check removes Equip and Unequip together and leaves other actions such as Drop
            // or Use in place. Slot names compare case-sensitively, so only the exact lowercase
            // names lock. The two slot sets share no names, so at most one note is set.
            if (input.InCombat && IsBodyArmorSlot(equipSlot) && (actions & (EntryActions.Equip | EntryActions.Unequip)) != 0)
            {
                actions &= ~(EntryActions.Equip | EntryActions.Unequip);
                actionNote = ArmorLockedNote;
            }
            if (input.InCombat && IsJewelrySlot(equipSlot) && (actions & (EntryActions.Equip | EntryActions.Unequip)) != 0)
            {
                actions &= ~(EntryActions.Equip | EntryActions.Unequip);
                actionNote = JewelryLockedNote;
            }

            // Missing facts weigh 0. The cast makes the row total a long product: a group of 3 at
            // 250 g gives 750.
            int unitWeight = facts?.WeightGrams ?? 0;
            // Gear adds the equipped case to rare-or-better drop confirmation; server AffixLines
            // replace derived detail lines only when non-empty; the tier suffix is hidden only
            // when facts mark the item not enhanceable; the enhance currency defaults to wood
            // here.
            return (category, new InventoryEntry
            {
                Kind = EntryKind.Gear,
                Id = groupId ?? gear.ItemInstanceId,
                Name = FirstNonEmpty(gear.DisplayName, facts?.DisplayName, gear.DefinitionId),
                Description = facts?.Description ?? "",
                Rarity = rarity,
                TierSuffix = (facts?.Enhanceable ?? true) ? (gear.DisplayTier ?? "") : "",
                FactsLine = ComposeFactsLine(rarity, facts),
                Equipped = equipped,
                Quantity = count,
                UnitWeightGrams = unitWeight,
                TotalWeightGrams = (long)unitWeight * count,
                ArtHash = facts?.ArtHash ?? "",
                DefinitionId = gear.DefinitionId,
                ItemInstanceId = gear.ItemInstanceId,
                EquipSlot = equipSlot ?? "",
                EquippedInSlot = gear.EquippedSlot ?? "",
                Actions = actions,
                EnhancementStep = gear.EnhancementStep,
                EnhanceCostWood = gear.NextEnhanceCostWood,
                EnhanceChancePercent = gear.NextEnhanceChancePercent,
                EnhanceCurrency = string.IsNullOrEmpty(gear.NextEnhanceCurrency) ? "wood" : gear.NextEnhanceCurrency,
                NeedsDropConfirm = RarityRank(rarity) >= 2 || equipped,
                DetailLines = (gear.AffixLines != null && gear.AffixLines.Length > 0)
                    ? new List<string>(gear.AffixLines) : ComposeDetailLines(facts, gear.EnhancementStep, input.VestTrained),
                ActionNote = actionNote,
                Charges = gear.Charges,
            });
        }

        /// <summary>Head, chest, legs and feet — the body-armor slots — stay put for a fight's
        /// duration.</summary>
        public static bool IsBodyArmorSlot(string equipSlot) =>
            equipSlot == "head" || equipSlot == "chest" || equipSlot == "legs" || equipSlot == "feet";

        /// <summary>The ring and amulet slots stay put for a fight's duration.</summary>
        public static bool IsJewelrySlot(string equipSlot) => equipSlot == "ring" || equipSlot == "amulet";

        /// <summary>
        /// Mirrors ComposeGear for stacks, without grouping, equipping or combat gating; behaviors
        /// such as Plant, Polish, Learn and the survey flags come from the definition's facts.
        /// </summary>
        private static (InventoryCategory, InventoryEntry) ComposeStack(StackInput stack, InventoryInput input)
        {
            var facts = stack.Facts;
            var category = MapCategory(facts?.Category);
            string rarity = string.IsNullOrEmpty(facts?.Rarity) ? "common" : facts.Rarity;

            var actions = EntryActions.None;
            if (!string.IsNullOrEmpty(facts?.ConsumableEffect)) actions |= EntryActions.Use;
            if (!string.IsNullOrEmpty(facts?.PlantsNodeCode)) actions |= EntryActions.Plant;
            if (facts?.BehaviorType == "unpolished_jewelry") actions |= EntryActions.Polish;
            if (facts?.BehaviorType == "blueprint") actions |= EntryActions.Learn;
            // A kit offers Survey when no survey is live, and both Finish and Cancel while one is.
            if (facts?.BehaviorType == "cartography_kit") actions |= input.SurveyActive
                ? (EntryActions.SurveyFinish | EntryActions.SurveyCancel) : EntryActions.Survey;
            if (input.GuideAvailable) actions |= EntryActions.Explain;
            if (stack.Droppable)
            {
                actions |= EntryActions.Drop;
                if (input.OwnsShovel) actions |= EntryActions.Bury;
            }
            // Unlike gear, enhanceability comes from the stack's own flag, not the facts.
            if (stack.NextEnhanceCostWood > 0 && stack.Enhanceable)
            {
                actions |= EntryActions.Enhance;
                if (input.OwnsSeal) actions |= EntryActions.EnhanceSealed;
            }
            // A null slot means a stack is only ever judged as a consumable for the hotbar.
            actions |= HotbarFlags(input, null, facts?.ConsumableEffect, stack.DefinitionId, null);
            // As with gear, a currency stack loses every action set above.
            if (category == InventoryCategory.Currencies) actions = EntryActions.None;

            // Names prefer the definition's display name over the stack's; unit weight prefers the
            // stack's own positive value; total weight is taken as supplied, not multiplied;
            // enhance currency defaults to crowns. Example id: definition 'ess' at step 2 gives
            // 'ess#2'.
            return (category, new InventoryEntry
            {
                Kind = EntryKind.Stack,
                // Graded copies of a stack (+2 arcane essence) must not sum as one owned item.
                Id = stack.EnhancementStep > 0 ? $"{stack.DefinitionId}#{stack.EnhancementStep}" : stack.DefinitionId,
                Name = FirstNonEmpty(facts?.DisplayName, stack.DisplayName, stack.DefinitionId),
                Description = facts?.Description ?? "",
                Rarity = rarity,
                TierSuffix = stack.EnhancementStep > 0 ? (stack.DisplayTier ?? "") : "",
                FactsLine = ComposeFactsLine(rarity, facts),
                Equipped = false,
                Quantity = stack.Quantity,
                UnitWeightGrams = stack.WeightGrams > 0 ? stack.WeightGrams : (facts?.WeightGrams ?? 0),
                TotalWeightGrams = stack.TotalWeightGrams,
                ArtHash = facts?.ArtHash ?? "",
                DefinitionId = stack.DefinitionId,
                ItemInstanceId = "",
                Actions = actions,
                EnhancementStep = stack.EnhancementStep,
                EnhanceCostWood = stack.NextEnhanceCostWood,
                EnhanceChancePercent = stack.NextEnhanceChancePercent,
                EnhanceCurrency = string.IsNullOrEmpty(stack.NextEnhanceCurrency) ? "crowns" : stack.NextEnhanceCurrency,
                NeedsDropConfirm = RarityRank(rarity) >= 2,
                DetailLines = ComposeDetailLines(facts, stack.EnhancementStep, input.VestTrained),
            });
        }

        /// <summary>
        /// Order: equipped rows first, then higher rarity rank, then name ignoring case, then Id
        /// ordinally. The Id tiebreak fixes the order of rows with equal names, since List.Sort is
        /// not stable.
        /// </summary>
        private static int CompareEntries(InventoryEntry a, InventoryEntry b)
        {
            if (a.Equipped != b.Equipped) return a.Equipped ? -1 : 1;
            int byRarity = RarityRank(b.Rarity).CompareTo(RarityRank(a.Rarity));
            if (byRarity != 0) return byRarity;
            int byName = string.Compare(a.Name, b.Name, StringComparison.OrdinalIgnoreCase);
            return byName != 0 ? byName : string.Compare(a.Id, b.Id, StringComparison.Ordinal);
        }

        // ---- weight bar -------------------------------------------------------------------

        private static WeightView ComposeWeight(long carried, long capacity)
        {
            // A capacity of 0 or less gives no fraction, so the bar reports Unknown with Fraction
            // 0 and the raw numbers.
            if (capacity <= 0) return new WeightView { CarriedGrams = carried, CapacityGrams = capacity, Fraction = 0, State = WeightState.Unknown };
            // Example with capacity 10,000 g: 8,499 is Normal, 8,500 Near, 10,000 and above Full;
            // Fraction is capped at 1, so 12,000 g shows 1.0.
            var state = carried >= capacity ? WeightState.Full
                : carried >= NearWeightFraction * capacity ? WeightState.Near : WeightState.Normal;
            return new WeightView
            {
                CarriedGrams = carried, CapacityGrams = capacity,
                Fraction = Math.Min(1.0, carried / (double)capacity), State = state,
            };
        }

        // ---- detail facts lines -----------------------------------------------------------
        //
        // The fact fields may be absent; conditionals omit a line when its data isn't present.
        // Numbers are rendered invariant.

        /// <summary>Weapon lines when the facts carry power, armor lines when they carry an armor
        /// family or an armor value.</summary>
        public static List<string> ComposeDetailLines(ItemFacts facts, int enhancementStep, bool vestTrained)
        {
            var lines = new List<string>();
            if (facts == null) return lines;

            // A positive BasePower wins, so an item with both power and armor shows only weapon
            // lines. Without power, armor lines need an armor family, or the armor category (any
            // case) with a positive Armor value.
            if (facts.BasePower > 0)
                ComposeWeaponLines(lines, facts, enhancementStep);
            else if (!string.IsNullOrEmpty(facts.ArmorFamily)
                     || (string.Equals(facts.Category, "armor", StringComparison.OrdinalIgnoreCase) && facts.Armor > 0))
                ComposeArmorLines(lines, facts, vestTrained);

            return lines;
        }

        private static void ComposeWeaponLines(List<string> lines, ItemFacts facts, int enhancementStep)
        {
            string combatClass = (facts.CombatClass ?? "").ToLowerInvariant();
            if (combatClass.Length > 0) lines.Add("Family: " + DisplayWords(combatClass));

            // Negative steps count as 0. Example: BasePower 20, PowerPerStep 2, step 3 gives power
            // 26 and 2/20 = 10%, so the line reads 'Power: 26 (20 base, +10%/step)'; at step 0 it
            // reads 'Power: 20 (+10%/step)'.
            int step = Math.Max(0, enhancementStep);
            double power = facts.BasePower + step * facts.PowerPerStep;
            double perStepPercent = facts.PowerPerStep > 0 ? facts.PowerPerStep / facts.BasePower * 100.0 : 0;
            if (step > 0 && facts.PowerPerStep > 0)
                lines.Add("Power: " + N(power) + " (" + N(facts.BasePower) + " base, +" + N(perStepPercent) + "%/step)");
            else if (perStepPercent > 0)
                lines.Add("Power: " + N(facts.BasePower) + " (+" + N(perStepPercent) + "%/step)");
            else
                lines.Add("Power: " + N(facts.BasePower));

            // The roll prints only when a maximum multiplier is set; the minimum is shown as
            // given, even 0.
            if (facts.MaxDamageMultiplier > 0)
                lines.Add("Damage roll: " + N2(facts.MinDamageMultiplier) + "–" + N2(facts.MaxDamageMultiplier) + "×");

            // DPS uses the enhanced power over windup plus recovery: 26 power over 400 + 600 ms =
            // 1 s gives 'DPS: 26'.
            int cycleMs = facts.WindupMs + facts.RecoveryMs;
            if (cycleMs > 0)
            {
                double cycleSeconds = cycleMs / 1000.0;
                lines.Add("Attack cycle: " + N2(cycleSeconds) + " s");
                lines.Add("DPS: " + N(power / cycleSeconds));
            }
            if (facts.AttackRangeMeters > 0) lines.Add("Range: " + N(facts.AttackRangeMeters) + " m");
            if (facts.ArmorPenetration > 0) lines.Add("Armor penetration: " + N(facts.ArmorPenetration));

            if (combatClass.Length > 0)
            {
                var strong = new List<string>();
                var weak = new List<string>();
                // A negative matrix value for a family lists it under Strong vs for this weapon
                // class, a positive one under Weak vs; zero lists nothing.
                foreach (var family in CombatBalanceMirror.ArmorFamilyOrder)
                {
                    double modifier = CombatBalanceMirror.ArmorMatrixModifier(family, combatClass);
                    if (modifier < 0) strong.Add(DisplayWords(family));
                    else if (modifier > 0) weak.Add(DisplayWords(family));
                }
                if (strong.Count > 0) lines.Add("Strong vs: " + string.Join(", ", strong));
                if (weak.Count > 0) lines.Add("Weak vs: " + string.Join(", ", weak));
            }
        }

        private static void ComposeArmorLines(List<string> lines, ItemFacts facts, bool vestTrained)
        {
            string family = (facts.ArmorFamily ?? "").ToLowerInvariant();
            // Heavy comes from the family or from a heavy_armor combat class; it picks the
            // fallback class text and the movement line's training hint.
            bool heavy = CombatBalanceMirror.IsHeavyFamily(family)
                         || string.Equals(facts.CombatClass, "heavy_armor", StringComparison.OrdinalIgnoreCase);

            // An explicit combat class wins over the family-derived Heavy or Light text.
            if (!string.IsNullOrEmpty(facts.CombatClass))
                lines.Add("Class: " + DisplayWords(facts.CombatClass));
            else if (family.Length > 0)
                lines.Add("Class: " + (heavy ? "Heavy Armor" : "Light Armor"));

            if (facts.Armor > 0)
            {
                if (family == "vest" && !vestTrained)
                {
                    // An untrained vest shows both figures; the adjusted value is clamped at 0.
                    double untrained = Math.Max(0, facts.Armor + CombatBalanceMirror.VestUntrainedDefenseAdjust);
                    lines.Add("Defense: " + N(facts.Armor) + " (" + N(untrained) + " untrained)");
                }
                else
                    lines.Add("Defense: " + N(facts.Armor));
            }
            if (facts.EvasionBonus > 0) lines.Add("Evasion: +" + N(facts.EvasionBonus));

            if (facts.WeightGrams > 0) lines.Add("Weight: " + N2(facts.WeightGrams / 1000.0) + " kg");
            // The penalty is asked for even at weight 0; the line appears only when the returned
            // percent is positive.
            double penalty = CombatBalanceMirror.ArmorMovePenaltyPercent(facts.WeightGrams);
            if (penalty > 0)
            {
                string note = "Movement: −" + N(penalty) + "%";
                if (heavy) note += " (×1.5 without heavy-armor training)";
                lines.Add(note);
            }

            if (family.Length > 0)
            {
                var strong = new List<string>();
                var weak = new List<string>();
                foreach (var weapon in CombatBalanceMirror.WeaponClassOrder)
                {
                    // The sign reads opposite to the weapon side: a positive value lists the
                    // weapon class under Strong vs, a negative one under Weak vs.
                    double modifier = CombatBalanceMirror.ArmorMatrixModifier(family, weapon);
                    if (modifier > 0) strong.Add(DisplayWords(weapon));
                    else if (modifier < 0) weak.Add(DisplayWords(weapon));
                }
                if (strong.Count > 0) lines.Add("Strong vs: " + string.Join(", ", strong));
                if (weak.Count > 0) lines.Add("Weak vs: " + string.Join(", ", weak));
            }
        }

        /// <summary>
        /// Invariant culture with at most one (N) or two (N2) decimals and no trailing zeros: 12.0
        /// prints '12', 2.75 prints '2.75' under N2.
        /// </summary>
        private static string N(double value) => value.ToString("0.#", CultureInfo.InvariantCulture);
        private static string N2(double value) => value.ToString("0.##", CultureInfo.InvariantCulture);

        /// <summary>"heavy_weapon" → "Heavy Weapon": underscores to spaces, each word capitalized.</summary>
        private static string DisplayWords(string code)
        {
            // Double underscores leave empty words, which are kept as they are; 'sword_shield'
            // becomes 'Sword Shield'.
            var words = code.Replace('_', ' ').Split(' ');
            for (int i = 0; i < words.Length; ++i)
                if (words[i].Length > 0)
                    words[i] = char.ToUpperInvariant(words[i][0]) + words[i].Substring(1);
            return string.Join(" ", words);
        }

        private static string ComposeFactsLine(string rarity, ItemFacts facts)
        {
            // Example: rarity 'rare', category 'weapon', power 12.5, damage type 'slash', level 5
            // give 'rare · weapon · 12.5 power (slash) · lv 5+'.
            string line = rarity;
            if (!string.IsNullOrEmpty(facts?.Category)) line += " · " + facts.Category;
            if (facts != null && facts.BasePower > 0)
                line += " · " + facts.BasePower.ToString("0.#", CultureInfo.InvariantCulture) + " power (" + facts.DamageType + ")";
            if (facts != null && facts.RequiredLevel > 0) line += " · lv " + facts.RequiredLevel + "+";
            return line;
        }

        private static bool Matches(InventoryEntry entry, string search)
            => Contains(entry.Name, search) || Contains(entry.Description, search);

        private static bool Contains(string text, string search)
            => !string.IsNullOrEmpty(text) && text.IndexOf(search, StringComparison.OrdinalIgnoreCase) >= 0;

        private static string FirstNonEmpty(params string[] values)
        {
            // Returns the first value that is neither null nor empty, or '' when none is.
            foreach (var value in values) if (!string.IsNullOrEmpty(value)) return value;
            return "";
        }
    }
}
