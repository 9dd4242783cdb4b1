using System.Collections.Generic;

namespace WalkingSkeleton.Inventory
{
    /// <summary>
    /// Gear rows come from GearInput, one per instance or per folded group. Stack rows come from
    /// StackInput, one per definition and enhancement step.
    /// </summary>
    public enum EntryKind { Gear, Stack }

    /// <summary>
    /// Declaration order is not render order; the composer's CategoryOrder decides the sections.
    /// Any unrecognised server category lands in Other.
    /// </summary>
    public enum InventoryCategory
    {
        Weapons, Armor, Jewelry, Consumables, Deployables, Tools, Materials, Gems, Currencies, Other
    }

    /// <summary>
    /// Unknown is used when capacity is zero or negative, because no fraction can be computed then.
    /// </summary>
    public enum WeightState { Normal, Near, Full, Unknown }

    /// <summary>The actions an entry offers; composed purely, with same-tick gates baked in.</summary>
    [System.Flags]
    public enum EntryActions
    {
        /// <summary>
        /// Each action is its own bit, so a row can offer several at once. With None the row shows
        /// no buttons and may show ActionNote instead.
        /// </summary>
        None           = 0,
        Equip          = 1 << 0,
        Unequip        = 1 << 1,
        Use            = 1 << 2,
        Drop           = 1 << 3,
        Deploy         = 1 << 4,
        Enhance        = 1 << 5,
        HotbarAdd      = 1 << 6,
        HotbarRemove   = 1 << 7,
        Polish         = 1 << 8,
        Learn          = 1 << 9,
        Bury           = 1 << 10,
        EnhanceSealed  = 1 << 11,   // preview-only: seal-trial buttons + odds
        // The cartography kit's cast flow, the finish / cancel buttons of a live survey,
        // and the map ask straight from the menu.
        Survey         = 1 << 12,
        SurveyFinish   = 1 << 13,
        SurveyCancel   = 1 << 14,
        ViewMap        = 1 << 15,
        // Gameplay guide: mechanics help. Composed only while the caller's guide is available —
        // the one capability-gated flag.
        Explain        = 1 << 16,
        /// <summary>
        /// Set only on stacks whose facts name a node code; gear never gets it.
        /// </summary>
        Plant          = 1 << 17,
    }

    /// <summary>
    /// One snapshot per Compose call. Null Wallets, Stacks or Items lists are read as empty.
    /// </summary>
    public sealed class InventoryInput
    {
        public long CarriedGrams;
        public long CapacityGrams;
        public bool InCombat;
        public bool VestTrained;
        public bool HotbarAvailable;             // the build has a hotbar (HUD capability)
        /// <summary>
        /// Consumables are matched by definition id, because one hotbar slot covers every copy.
        /// Gear is matched by instance id in HotbarGear.
        /// </summary>
        public HashSet<string> HotbarConsumables = new HashSet<string>();
        public HashSet<string> HotbarGear = new HashSet<string>();
        public bool OwnsShovel;                  // owning gates Bury on every droppable entry
        public bool OwnsSeal;                    // owning gates the seal-trial preview buttons
        public bool SurveyActive;                // a live survey in flight (gates the panel's cast)
        public bool GuideAvailable;              // the guide capability gate: adds the Explain flag
        public List<WalletInput> Wallets = new List<WalletInput>();
        public List<StackInput> Stacks = new List<StackInput>();
        public List<GearInput> Items = new List<GearInput>();
    }

    public sealed class WalletInput
    {
        public string Currency;                  // stable machine key
        public string DisplayName;
        public long Balance;
        public bool Droppable;
    }

    public sealed class StackInput
    {
        public string DefinitionId;
        public string DisplayName;
        /// <summary>
        /// Copied straight to the row; grouping never sums stack quantities.
        /// </summary>
        public long Quantity;
        public int WeightGrams;
        /// <summary>
        /// Used as the row total as given, without recomputing quantity × unit weight.
        /// </summary>
        public long TotalWeightGrams;
        public bool Droppable;
        public int EnhancementStep;
        public string DisplayTier;               // "+2", or "" at 0
        public bool Enhanceable;
        /// <summary>
        /// Despite the name, a stack's refinement currency defaults to crowns when
        /// NextEnhanceCurrency is empty.
        /// </summary>
        public int NextEnhanceCostWood;          // ≤ 0 = no refinement offer
        public int NextEnhanceChancePercent;
        public string NextEnhanceCurrency;       // "" = crowns
        public ItemFacts Facts;
    }

    public sealed class GearInput
    {
        public string ItemInstanceId;
        public string DefinitionId;
        public string DisplayName;
        public string DisplayTier;               // "" for unenhanced uniques
        /// <summary>
        /// Entries with a non-empty EquippedSlot always get their own row, keyed by instance id,
        /// and are sorted first.
        /// </summary>
        public string EquippedSlot;              // non-empty = equipped
        public string EquipSlot;                 // effective body slot (row-over-facts); "" = not wearable
        public int EnhancementStep;
        public int NextEnhanceCostWood;
        public int NextEnhanceChancePercent;
        public string NextEnhanceCurrency;       // "" = wood
        public bool Droppable;
        public ItemFacts Facts;
        /// <summary>
        /// When non-null and non-empty, these lines replace the derived weapon or armor lines
        /// entirely.
        /// </summary>
        public string[] AffixLines;              // pre-composed by the server; null = derive from Facts
        public long Charges = -1L;               // key charges (-1 = not a key)
        /// <summary>
        /// Null reads as no source. The "map:" prefix adds ViewMap, and a city key with a
        /// non-empty SourceRef keeps a row per source.
        /// </summary>
        public string SourceRef = "";            // "map:{kind}:{x}:{y}" on survey-minted maps
    }

    /// <summary>The shared item-definition card, parsed once and passed in.</summary>
    public sealed class ItemFacts
    {
        public string DisplayName;
        public string Description;
        public string Category;                  // server values: weapon, armor, consumable, material, ...
        public string Rarity;                    // common (default when unset upstream)
        public string EquipSlot;                 // hands or "" when unwearable
        public string ArtHash;
        public string ConsumableEffect;          // "" = not consumable
        public int WeightGrams;
        public int StackLimit;
        /// <summary>
        /// When false, the tier suffix is hidden and Enhance is withheld even if a cost is offered.
        /// </summary>
        public bool Enhanceable = true;
        public string BehaviorType;
        public string PlantsNodeCode;

        // Combat facts for the inspect panel.
        // Zero / empty = nothing graded (a material); the facts lines omit what a row lacks.
        public double BasePower;                 // weapon_stats.base_power
        public double PowerPerStep;
        public double MinDamageMultiplier;
        public double MaxDamageMultiplier;
        public int WindupMs;
        public int RecoveryMs;
        public double AttackRangeMeters;
        public double ArmorPenetration;
        public double CritChanceBonus;
        public string DamageType;
        public double Armor;                     // armor_stats.armor
        public double EvasionBonus;
        public string ArmorFamily;               // stealthy | vest | heavy
        public string CombatClass;               // unarmed | sword_shield | heavy_weapon | bow |
                                                 // light_armor | heavy_armor
        public int EffectMagnitude;              // potions: heal / stamina amounts
        public int RequiredLevel;
        public int MaxEnhancementStep;
    }

    public sealed class InventoryFilter
    {
        /// <summary>
        /// The search is trimmed and matched case-insensitively against name and description.
        /// </summary>
        public string SearchText;                // null/empty = no filter
        public InventoryCategory? Category;      // null = all
    }
}
