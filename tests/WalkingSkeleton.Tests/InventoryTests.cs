/*
 * Unit tests pin down how InventoryComposer turns an InventoryInput of weight, wallets, single
 * items and stacks into a view, plus an optional InventoryFilter. The view holds a weight state,
 * currency rows, sorted category sections with per-entry action flags, and entry counts. Further
 * tests cover the weapon and armor detail-line text, quantity parsing with its half preset, and
 * the CombatBalanceMirror numbers those detail lines draw on. Every call is static and takes a
 * freshly built input, so no state is shared between tests.
 */
using System.Collections.Generic;
using System.Linq;
using WalkingSkeleton.Inventory;
using Xunit;

namespace WalkingSkeleton.Tests
{
    public class InventoryComposerTests
    {
        /// <summary>
        /// Builds a droppable consumable with a 100 g weight and a description, so folding totals
        /// and text search have something to work with; only the instance id varies.
        /// </summary>
        static GearInput Potion(string instance) => new GearInput
        {
            ItemInstanceId = instance, DefinitionId = "potion", DisplayName = "Potion", DisplayTier = "", Droppable = true,
            Facts = new ItemFacts { Category = "consumable", ConsumableEffect = "heal", WeightGrams = 100, Description = "Heals." },
        };

        /// <summary>
        /// Builds a wearable whose definition id is the lower-cased name, so two calls with the
        /// same name share a definition. An empty equippedSlot means the item is not worn.
        /// </summary>
        static GearInput Wearable(string instance, string name, string category, string slot, string equippedSlot = "", string rarity = "") =>
            new GearInput
            {
                ItemInstanceId = instance, DefinitionId = name.ToLowerInvariant(), DisplayName = name, EquipSlot = slot,
                EquippedSlot = equippedSlot, Droppable = true, Facts = new ItemFacts { Category = category, Rarity = rarity },
            };

        [Fact]
        public void ComposeBuildsWeightCurrenciesSectionsAndActions()
        {
            // The shovel, the hotbar and the potion's hotbar membership together decide which Bury
            // and Hotbar flags each entry gets.
            var input = new InventoryInput
            {
                CarriedGrams = 8500, CapacityGrams = 10000, OwnsShovel = true, HotbarAvailable = true,
                HotbarConsumables = new HashSet<string> { "potion" },
                Wallets = { new WalletInput { Currency = "crowns", Balance = 40, Droppable = true } },
                Items = { Potion("p1"), Wearable("s1", "Sword", "weapon", "hands") },
                Stacks = { new StackInput { DefinitionId = "wood", Quantity = 12, TotalWeightGrams = 1200,
                    Facts = new ItemFacts { Category = "material", DisplayName = "Wood" } } },
            };
            // The sword is the second item in Items; its step should carry through to the entry
            // unchanged, and a null SourceRef must not stop composition.
            input.Items[1].EnhancementStep = 2;
            input.Items[1].SourceRef = null;
            // A null filter shows everything, so visible and total counts match.
            var view = InventoryComposer.Compose(input, null);

            // 8500 of 10000 grams gives a fraction of 0.85, which counts as Near rather than Full.
            Assert.Equal(WeightState.Near, view.Weight.State);
            Assert.Equal(0.85, view.Weight.Fraction, 6);
            var crowns = Assert.Single(view.Currencies);
            Assert.Equal("crowns", crowns.DisplayName);
            // A droppable wallet gets an empty note, and with no DisplayName the row shows the
            // currency id.
            Assert.Equal("", crowns.Note);
            Assert.Equal(new[] { "Weapons", "Consumables", "Materials" }, view.Sections.Select(s => s.Title));
            var sword = view.Sections[0].Entries[0];
            // The sword is on neither hotbar list, so it offers HotbarAdd. The potion is in
            // HotbarConsumables, so it offers HotbarRemove instead.
            Assert.Equal(EntryActions.Equip | EntryActions.Drop | EntryActions.Bury | EntryActions.HotbarAdd, sword.Actions);
            Assert.Equal(2, sword.EnhancementStep);
            var potion = view.Sections[1].Entries[0];
            Assert.Equal(EntryActions.Use | EntryActions.Drop | EntryActions.Bury | EntryActions.HotbarRemove, potion.Actions);
            var wood = view.Sections[2].Entries[0];
            Assert.Equal(EntryKind.Stack, wood.Kind);
            Assert.Equal(12, wood.Quantity);
            // Stacks offer no actions at all, even with a shovel and the hotbar available.
            Assert.Equal(EntryActions.None, wood.Actions);
            Assert.Equal(3, view.TotalEntries);
            Assert.Equal(3, view.VisibleEntries);
        }

        [Fact]
        public void IdenticalLooseItemsFoldWhileWearablesKeepTheirOwnRows()
        {
            // Three potions share a definition and two rings share a definition, but only the
            // consumables are expected to merge.
            var input = new InventoryInput
            {
                CapacityGrams = 1000,
                Items =
                {
                    Potion("p1"), Potion("p2"), Potion("p3"),
                    Wearable("r1", "Ring", "jewelry", "ring"), Wearable("r2", "Ring", "jewelry", "ring"),
                },
            };
            var view = InventoryComposer.Compose(input, null);
            // TotalEntries counts the underlying items, 5, not the rendered rows, which number 3.
            Assert.Equal(5, view.TotalEntries);
            var potions = Assert.Single(view.Sections.Single(s => s.Category == InventoryCategory.Consumables).Entries);
            // The grouped row's id is built from the shared definition rather than any instance
            // id. Quantity 3 and weight 3 × 100 = 300 are summed across the folded items.
            Assert.Equal("g:potion|", potions.Id);
            Assert.Equal(3, potions.Quantity);
            Assert.Equal(300, potions.TotalWeightGrams);
            var rings = view.Sections.Single(s => s.Category == InventoryCategory.Jewelry).Entries;
            Assert.Equal(new[] { "r1", "r2" }, rings.Select(e => e.Id));
        }

        [Fact]
        public void EquippedComesFirstThenRarityThenName()
        {
            var input = new InventoryInput
            {
                CapacityGrams = 1000,
                Items =
                {
                    Wearable("a", "Axe", "weapon", "hands"),
                    Wearable("b", "Bow", "weapon", "hands", rarity: "epic"),
                    Wearable("c", "Club", "weapon", "hands", equippedSlot: "hands"),
                    Wearable("d", "Dagger", "weapon", "hands", rarity: "epic"),
                },
            };
            // All four items are weapons, so there is exactly one section.
            var entries = InventoryComposer.Compose(input, null).Sections.Single().Entries;
            // Club is first because it is equipped. Bow and Dagger are both epic and fall in name
            // order. Axe has no rarity, so it comes last.
            Assert.Equal(new[] { "Club", "Bow", "Dagger", "Axe" }, entries.Select(e => e.Name));
            // Both equipped and epic entries ask for confirmation before a drop; the plain Axe
            // does not.
            Assert.True(entries[0].NeedsDropConfirm);
            Assert.True(entries[1].NeedsDropConfirm);
            Assert.False(entries[3].NeedsDropConfirm);
            // With no shovel and no hotbar, a worn item offers only Unequip and Drop.
            Assert.Equal(EntryActions.Unequip | EntryActions.Drop, entries[0].Actions);
        }

        [Fact]
        public void CombatLocksArmorAndJewelryWithTheirNotes()
        {
            var input = new InventoryInput
            {
                CapacityGrams = 1000, InCombat = true,
                Items =
                {
                    Wearable("c", "Cuirass", "armor", "chest", equippedSlot: "chest"),
                    Wearable("r", "Ring", "jewelry", "ring"),
                    Wearable("s", "Sword", "weapon", "hands"),
                },
            };
            var view = InventoryComposer.Compose(input, null);
            // In combat the worn cuirass loses Unequip and keeps only Drop, and it carries the
            // armor lock note.
            var armor = view.Sections.Single(s => s.Category == InventoryCategory.Armor).Entries[0];
            Assert.Equal(EntryActions.Drop, armor.Actions);
            Assert.Equal(InventoryComposer.ArmorLockedNote, armor.ActionNote);
            var ring = view.Sections.Single(s => s.Category == InventoryCategory.Jewelry).Entries[0];
            // An unworn ring in combat also loses Equip and gets its own jewelry note.
            Assert.Equal(EntryActions.Drop, ring.Actions);
            Assert.Equal(InventoryComposer.JewelryLockedNote, ring.ActionNote);
            var sword = view.Sections.Single(s => s.Category == InventoryCategory.Weapons).Entries[0];
            // Weapons stay swappable in combat and carry no note.
            Assert.True(sword.Actions.HasFlag(EntryActions.Equip));
            Assert.Equal("", sword.ActionNote);
        }

        [Fact]
        public void PremiumCurrencyRowsAndUnknownWeightAtZeroCapacity()
        {
            var input = new InventoryInput
            {
                CarriedGrams = 500, CapacityGrams = 0,
                Wallets = { new WalletInput { Currency = "gems", DisplayName = "Gems", Balance = 7, Droppable = false } },
            };
            // With a capacity of zero the state is Unknown and the fraction is 0, so no division
            // by zero happens.
            var view = InventoryComposer.Compose(input, null);
            Assert.Equal(WeightState.Unknown, view.Weight.State);
            Assert.Equal(0, view.Weight.Fraction);
            // A wallet with Droppable false gets the premium-currency note.
            Assert.Equal("Premium currency cannot be dropped.", view.Currencies[0].Note);
            Assert.Empty(view.Sections);
            Assert.Equal(0, view.TotalEntries);

            // 12000 of 10000 grams clamps the fraction to 1.0 and the state to Full.
            var full = InventoryComposer.Compose(new InventoryInput { CarriedGrams = 12000, CapacityGrams = 10000 }, null);
            Assert.Equal(WeightState.Full, full.Weight.State);
            Assert.Equal(1.0, full.Weight.Fraction);
        }

        [Fact]
        public void SearchAndCategoryFiltersNarrowSections()
        {
            var input = new InventoryInput
            {
                CarriedGrams = 9500, CapacityGrams = 10000,
                Items = { Potion("p1"), Wearable("s", "Sword", "weapon", "hands") },
            };
            // The search is trimmed and matched without regard to case against the potion's
            // "Heals." description. Filtering narrows VisibleEntries to 1, while TotalEntries and
            // the weight state still reflect the whole inventory.
            var searched = InventoryComposer.Compose(input, new InventoryFilter { SearchText = "  HEALS " });
            Assert.Equal("Consumables", Assert.Single(searched.Sections).Title);
            Assert.Equal(1, searched.VisibleEntries);
            Assert.Equal(2, searched.TotalEntries);
            Assert.Equal(WeightState.Near, searched.Weight.State);

            var weapons = InventoryComposer.Compose(input, new InventoryFilter { Category = InventoryCategory.Weapons });
            Assert.Equal("Weapons", Assert.Single(weapons.Sections).Title);
            // A search with no match leaves no sections at all, rather than empty ones.
            Assert.Empty(InventoryComposer.Compose(input, new InventoryFilter { SearchText = "zzz" }).Sections);
        }

        [Fact]
        public void WeaponDetailLines()
        {
            var facts = new ItemFacts
            {
                BasePower = 20, PowerPerStep = 2, WindupMs = 400, RecoveryMs = 600, CombatClass = "sword",
                MinDamageMultiplier = 0.8, MaxDamageMultiplier = 1.25, AttackRangeMeters = 2.5,
            };
            // Power is 20 + 3 steps × 2 = 26, and 2/20 is shown as +10% per step. The cycle is 400
            // + 600 ms = 1 s, so DPS is 26 / 1 = 26.
            Assert.Equal(new[]
            {
                "Family: Sword", "Power: 26 (20 base, +10%/step)", "Damage roll: 0.8–1.25×", "Attack cycle: 1 s", "DPS: 26",
                "Range: 2.5 m", "Strong vs: Vest", "Weak vs: Scalemail, Breastplate",
            }, InventoryComposer.ComposeDetailLines(facts, 3, false));
            // When there is no step, no timing, no class and no range, only the power line
            // remains, and it omits the base value.
            Assert.Equal(new[] { "Power: 20 (+10%/step)" }, InventoryComposer.ComposeDetailLines(
                new ItemFacts { BasePower = 20, PowerPerStep = 2 }, 0, false));
        }

        [Fact]
        public void ArmorDetailLines()
        {
            var vest = new ItemFacts { ArmorFamily = "vest", Armor = 5, WeightGrams = 2350 };
            // The untrained defense appears in brackets only when the trained flag is false; the
            // next assert shows the bare line when it is true.
            Assert.Equal(new[]
            {
                "Class: Light Armor", "Defense: 5 (3 untrained)", "Weight: 2.35 kg", "Movement: −0.9%",
                "Weak vs: Crossbow, Axe, Sword, Spear, Revolver",
            }, InventoryComposer.ComposeDetailLines(vest, 0, false));
            Assert.Equal("Defense: 5", InventoryComposer.ComposeDetailLines(vest, 0, true)[1]);

            var plate = new ItemFacts { ArmorFamily = "breastplate", Armor = 9, WeightGrams = 5000 };
            var lines = InventoryComposer.ComposeDetailLines(plate, 0, true);
            Assert.Equal("Class: Heavy Armor", lines[0]);
            // Heavy armor adds the ×1.5 training note to its movement line. The 5000 g penalty of
            // 3.78 is rounded to −3.8%.
            Assert.Equal("Movement: −3.8% (×1.5 without heavy-armor training)", lines[3]);
            Assert.Equal("Strong vs: Axe, Sword, Shuriken, Dagger", lines[4]);
            // Facts without weapon or armor data produce no lines.
            Assert.Empty(InventoryComposer.ComposeDetailLines(new ItemFacts { Category = "material" }, 0, false));
        }

        [Fact]
        public void QuantityInputAndHalfPreset()
        {
            Assert.True(InventoryComposer.TryParseQuantity(" 7 ", 10, out var quantity));
            Assert.Equal(7, quantity);
            // Rejected inputs are empty, zero, negative, explicitly signed, grouped, decimal,
            // above the maximum of 10, non-numeric, and too large for the integer type.
            // Surrounding spaces are accepted, as " 7 " shows.
            foreach (var text in new[] { "", "0", "-3", "+3", "1,000", "2.5", "11", "abc", "99999999999999999999" })
                Assert.False(InventoryComposer.TryParseQuantity(text, 10, out _), text);
            // A maximum of 0 rejects even 1, so nothing can be picked from an empty source.
            Assert.False(InventoryComposer.TryParseQuantity("1", 0, out _));
            // Half rounds down, 7 gives 3, but never goes below 1.
            Assert.Equal(3, InventoryComposer.Half(7));
            Assert.Equal(1, InventoryComposer.Half(1));
        }
    }

    public class CombatBalanceMirrorTests
    {
        [Fact]
        public void MatrixAndMovementPenalty()
        {
            // Lookups are case-sensitive: "Breastplate" misses and yields 0, and so does a null
            // weapon.
            Assert.Equal(3.0, CombatBalanceMirror.ArmorMatrixModifier("breastplate", "axe"));
            Assert.Equal(-1.0, CombatBalanceMirror.ArmorMatrixModifier("vest", "revolver"));
            Assert.Equal(0.0, CombatBalanceMirror.ArmorMatrixModifier("Breastplate", "axe"));
            Assert.Equal(0.0, CombatBalanceMirror.ArmorMatrixModifier("leather", null));
            Assert.True(CombatBalanceMirror.IsHeavyFamily("scalemail"));
            Assert.False(CombatBalanceMirror.IsHeavyFamily("leather"));
            // The penalty grows with weight: 2500 g gives 1%, 5000 g gives about 3.78%, and 12000
            // g gives 12%. Negative weight gives 0, and 20000 g is capped at 15.
            Assert.Equal(3.78, CombatBalanceMirror.ArmorMovePenaltyPercent(5000), 2);
            Assert.Equal(1.0, CombatBalanceMirror.ArmorMovePenaltyPercent(2500), 6);
            Assert.Equal(0.0, CombatBalanceMirror.ArmorMovePenaltyPercent(-5));
            Assert.Equal(12.0, CombatBalanceMirror.ArmorMovePenaltyPercent(12000), 6);
            Assert.Equal(15.0, CombatBalanceMirror.ArmorMovePenaltyPercent(20000));
        }
    }
}
