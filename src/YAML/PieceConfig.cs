using System.Collections.Generic;

namespace PortalPlane.YAML
{
    /// <summary>
    /// Configuration properties that can be set per-piece in Pieces.yml.
    /// All fields are nullable - null means "keep the prefab's own value".
    /// </summary>
    public class PieceConfig
    {
        // === DISPLAY ===

        public string Name { get; set; }

        public string Description { get; set; }

        // === SPECIAL PROPERTIES ===

        public bool? AdminOnly { get; set; }

        public int? Comfort { get; set; }

        // === WEAR AND TEAR ===

        public float? Health { get; set; }

        /// <summary>
        /// Damage type (e.g. "Fire") to modifier name (e.g. "Resistant").
        /// </summary>
        public Dictionary<string, string> DamageModifiers { get; set; }

        public string MaterialType { get; set; }

        public bool? NoRoofWear { get; set; }

        public bool? NoSupportWear { get; set; }

        public bool? AshDamageImmune { get; set; }

        public bool? AshDamageResist { get; set; }

        public bool? Burnable { get; set; }

        public bool? Supports { get; set; }

        public int? MinToolTier { get; set; }

        // === TOOLS AND CATEGORY ===

        public string Tools { get; set; }

        public string Category { get; set; }

        public string CustomCategory { get; set; }

        // === CRAFTING ===

        public string CraftingStation { get; set; }

        public string CustomCraftingStation { get; set; }

        /// <summary>
        /// Item prefab name to amount.
        /// </summary>
        public Dictionary<string, int> RequiredItems { get; set; }

        // === STATION EXTENSION ===

        public string ExtendsStation { get; set; }

        public string CustomExtendStation { get; set; }

        public float? MaxStationDistance { get; set; }

        public PieceConfig()
        {
        }
    }
}
