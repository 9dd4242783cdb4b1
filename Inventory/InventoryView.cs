using System.Collections.Generic;

namespace WalkingSkeleton.Inventory
{
    /// <summary>
    /// TotalEntries counts every gear input before folding, plus each stack. So it can exceed the
    /// number of rows: three identical loose potions count 3 but show as one row.
    /// </summary>
    public sealed class InventoryView
    {
        public WeightView Weight;
        public List<CurrencyView> Currencies = new List<CurrencyView>();
        public List<CategorySection> Sections = new List<CategorySection>();
        public int TotalEntries;
        /// <summary>
        /// Counts rows left after the category and search filters, not individual items.
        /// </summary>
        public int VisibleEntries;
    }

    public sealed class WeightView
    {
        public long CarriedGrams;
        public long CapacityGrams;
        /// <summary>
        /// Clamped to at most 1.0 even when overloaded; the State still reads Full.
        /// </summary>
        public double Fraction;
        public WeightState State;
    }

    /// <summary>Wallet value displays; premium ones read as non-droppable rows.</summary>
    public sealed class CurrencyView
    {
        public string Currency;
        public string DisplayName;
        public long Balance;
        public bool Droppable;
        public string Note;                      // "" = none; premium note when !Droppable
    }

    public sealed class CategorySection
    {
        public InventoryCategory Category;
        public string Title;
        public List<InventoryEntry> Entries = new List<InventoryEntry>();
    }

    public sealed class InventoryEntry
    {
        public EntryKind Kind;
        /// <summary>
        /// Folded gear groups use "g:" plus the group key. Per-instance gear uses the instance id.
        /// Graded stacks use "def#step".
        /// </summary>
        public string Id;                        // grouping identity (instance id, group id or type id)
        public string Name;
        public string Description;
        public string Rarity;
        public string TierSuffix;                // "+2" or ""
        public string FactsLine;
        public bool Equipped;
        /// <summary>
        /// For a folded gear group this is the member count; for a stack it is the carried
        /// quantity.
        /// </summary>
        public long Quantity;
        public int UnitWeightGrams;
        public long TotalWeightGrams;
        public string ArtHash;                   // "" = no art

        // action context for the shell's requests (same tick from the snapshot's parts)
        public string DefinitionId;
        public string ItemInstanceId;            // "" for stacks
        public string EquipSlot;                 // "" when not wearable
        public string EquippedInSlot;            // the slot string it occupies, "" when not equipped
        public EntryActions Actions;

        // refinement
        public int EnhancementStep;
        public int EnhanceCostWood;
        public int EnhanceChancePercent;
        public string EnhanceCurrency;

        /// <summary>
        /// Gear asks when rarity is rare or higher, or when the item is equipped. Stacks ask only
        /// by rarity.
        /// </summary>
        public bool NeedsDropConfirm;            // rare+ or equipped: dropping asks to confirm
        public List<string> DetailLines = new List<string>();
        public string ActionNote = "";           // shown when Actions is None
        public long Charges = -1L;               // key charges (-1 = not a key)
    }
}
