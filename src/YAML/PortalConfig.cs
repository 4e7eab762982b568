/*
 * Holds one portal's optional settings as a plain data object that YamlDotNet fills from YAML,
 * with no logic of its own. Value-type settings are nullable so that a key left out of the YAML
 * stays distinguishable from an explicit zero or false; strings and lists are reference types and
 * are already null when absent. Nothing in this class checks the ranges or applies the defaults
 * listed in the property comments, so a reader of these values must clamp them and fall back to
 * defaults itself. Most properties are mapped by the deserializer's naming convention, while the
 * SFX and VFX properties use explicit snake_case aliases through YamlMember, so renaming those C#
 * properties does not change their YAML keys.
 */
using System.Collections.Generic;
using YamlDotNet.Serialization;

namespace PortalPlane.YAML
{
    /// <summary>
    /// Configuration properties that can be set per-portal.
    /// All fields are nullable - null means "use server default".
    /// </summary>
    public class PortalConfig
    {
        // === CORE GAMEPLAY ===
        
        /// <summary>
        /// ActivationRange: 0-1000, Default: 5
        /// Distance (m) within which portal is considered "active" and synchronized.
        /// Defines the range where full functionality is available.
        /// </summary>
        public float? ActivationRange { get; set; }
        
        /// <summary>
        /// ExitDistance: 0-1000, Default: 10
        /// Distance (m) from portal center within which the player needs to stay 
        /// without inventory changes to be able to be transported away.
        /// </summary>
        public float? ExitDistance { get; set; }
        
        /// <summary>
        /// ReconnectInterval: 0.5-30, Default: 5
        /// Seconds between attempts to reconnect with paired portal 
        /// when connection was lost.
        /// </summary>
        public float? ReconnectInterval { get; set; }
        
        /// <summary>
        /// RequiresFuel: true/false, Default: false
        /// Whether portal must have fuel to function.
        /// When true, portal checks FuelItem presence in fireplace slot.
        /// </summary>
        public bool? RequiresFuel { get; set; }
        
        /// <summary>
        /// Fuel item that is consumed on each transport.
        /// Manages INTERNAL fuel buffer (adds to Fuel, destroys items).
        /// Empty means no fuel consumption feature.
        /// </summary>
        public string FuelItem { get; set; }

        /// <summary>
        /// FuelConsumptionRate: 0-1, Default: 0
        /// Probability (0.0-1.0) to consume 1 fuel on each succesful passthrough.
        /// When 0, fuel consumption feature is disabled.
        /// When 1, guaranteed fuel consumption on each passthrough.
        /// </summary>
        public float? FuelConsumptionRate { get; set; }

        /// <summary>
        /// FuelConsumptionInterval: 1-60, Default: 10
        /// Seconds between fuel consumption checks.
        /// Fuel is checked every this interval and consumed according to FuelConsumptionRate.
        /// </summary>
        public float? FuelConsumptionInterval { get; set; }

        /// <summary>
        /// FuelCapacity: 1-20, Default: 10
        /// Maximum number of FuelItem the portal can hold in its internal buffer.
        /// </summary>
        public int? FuelCapacity { get; set; }
        
        /// <summary>
        /// AllowTames: true/false, Default: true
        /// Enables transport of tamed creatures through the portal.
        /// </summary>
        public bool? AllowTames { get; set; }
        
        /// <summary>
        /// TameTransportRadius: 1-20, Default: 6
        /// Defines radius (m) around the portal within which tames are transported.
        /// </summary>
        public float? TameTransportRadius { get; set; }

        /// <summary>
        /// TameWhitelist: List of alphanumeric prefab names, Default: [] (empty = all allowed)
        /// Restricts which creatures can be transported via tame transport.
        /// Uses fuzzy matching - entry "wolf" matches both "Wolf" and "Wolfpup".
        /// </summary>
        public List<string> TameWhitelist { get; set; }

        /// <summary>
        /// TameBlacklist: List of alphanumeric prefab names, Default: [] (empty = disabled)
        /// Blocks transport of specific creatures via tame transport.
        /// Uses fuzzy matching - entry "trolf" matches "Trollwolf".
        /// Blacklist takes priority over whitelist.
        /// </summary>
        public List<string> TameBlacklist { get; set; }

        /// <summary>
        /// TameFuelCostItem: Alphanumeric item prefab name, Default: "" (disabled)
        /// Item to consume from internal fuel buffer per tame on each tame transport.
        /// Works only in combination with RequiresFuel and AllowTames.
        /// </summary>
        public string TameFuelCostItem { get; set; }

        /// <summary>
        /// TameFuelCostAmount: 0-1000, Default: 0 (free)
        /// Amount of TameFuelCostItem to consume per tame on each tame transport.
        /// Only works when TameFuelCostItem is set.
        /// </summary>
        public int? TameFuelCostAmount { get; set; }

        /// <summary>
        /// AllowAllItems: true/false, Default: true
        /// Whether all items can be transported after successful portal check.
        /// When true, ItemWhitelist/ItemBlacklist are ignored.
        /// When false, only items matching whitelist AND not matching blacklist 
        /// can be transported (fuzzy matching applies).
        /// Gear of player is excluded from checks and always transported.
        /// blacklist takes higher priority, followed by whitelist.
        /// </summary>
        public bool? AllowAllItems { get; set; }
        
        /// <summary>
        /// ItemWhitelist: List of alphanumeric prefab names, Default: [] (empty = all allowed)
        /// Restricts which items can be transported.
        /// Uses fuzzy matching - entry "bronze" matches ["Bronze", "Bronzeore", "BronzeNails"].
        /// Ignored when AllowAllItems is true.
        /// </summary>
        public List<string> ItemWhitelist { get; set; }
        
        /// <summary>
        /// ItemBlacklist: List of alphanumeric prefab names, Default: [] (empty = disabled)
        /// Blocks transport of items causing bugs, unwanted effects and server load.
        /// Uses fuzzy matching - entry "wish" matches ["Wish", "WishboneOffhand", "WishingBones"].
        /// Ignored when AllowAllItems is true.
        /// </summary>
        public List<string> ItemBlacklist { get; set; }
        
        // === CHECKS ===
        
        /// <summary>
        /// TerrainDistanceEnabled: true/false, Default: true
        /// When true, performs terrain distance checks (horizontal and vertical).
        /// </summary>
        public bool? TerrainDistanceEnabled { get; set; }
        
        /// <summary>
        /// MinHorizontalTerrainDistance: 0.1-10, Default: 3.0
        /// Minimum horizontal distance (m) horizontal edges of bounds to terrain.
        /// Prevents items/players from getting stuck in walls.
        /// </summary>
        public float? MinHorizontalTerrainDistance { get; set; }
        
        /// <summary>
        /// MaxHorizontalTerrainDistance: 0-10, Default: 2.0
        /// Maximum horizontal distance from portal model to terrain.
        /// If terrain is further away, exit locations would be unsafe.
        /// </summary>
        public float? MaxHorizontalTerrainDistance { get; set; }
        
        /// <summary>
        /// MinVerticalTerrainDistance: 0.1-10, Default: 2.0
        /// Minimum vertical distance (m) below bounds to terrain.
        /// Prevents landing items in voids.
        /// </summary>
        public float? MinVerticalTerrainDistance { get; set; }
        
        /// <summary>
        /// MaxVerticalTerrainDistance: 0.1-20, Default: 12.0
        /// Maximum vertical distance (m) below bounds to terrain.
        /// Prevents ground projection too far away.
        /// </summary>
        public float? MaxVerticalTerrainDistance { get; set; }
        
        /// <summary>
        /// PortalDistanceEnabled: true/false, Default: true
        /// Activation/deactivation of distance checks to the paired portal.
        /// </summary>
        public bool? PortalDistanceEnabled { get; set; }

        /// <summary>
        /// MinPortalDistance: 0-100, Default: 1.0
        /// Minimum distance (m) between this portal and paired exit portal.
        /// </summary>
        public float? MinPortalDistance { get; set; }
        
        /// <summary>
        /// MaxPortalDistance: 0.1-300, Default: 300.0
        /// Maximum distance (m) between this portal and paired exit portal.
        /// </summary>
        public float? MaxPortalDistance { get; set; }
        
        /// <summary>
        /// FacingEnabled: true/false, Default: true
        /// Facing direction checks.
        /// Exit pointing vectors (normals) must be aligned with portal's forward vector.
        /// Allows well-defined teleport directions (which direction arrives).
        /// </summary>
        public bool? FacingEnabled { get; set; }

        /// <summary>
        /// FacingAngleTolerance: 1-90, Default: 30
        /// Maximum angle (degrees) between exit normal and portal forward vector.
        /// Smaller values = stricter alignment required.
        /// </summary>
        public float? FacingAngleTolerance { get; set; }
        
        /// <summary>
        /// FacingMode: "Strict" or "Loose", Default: "Loose"
        /// "Strict": Space in front of exit portal, just behind exit plane, must be free.
        /// "Loose": Ensures no close bounds collider behind exit plane.
        /// </summary>
        public string FacingMode { get; set; }
        
        /// <summary>
        /// ObstructionEnabled: true/false, Default: true
        /// Final collision detection for movable objects and player models around
        /// their position to ensure target space is free for transport.
        /// </summary>
        public bool? ObstructionEnabled { get; set; }

        /// <summary>
        /// ObstructionCheckDistance: 0.1-10, Default: 1.0
        /// Distance to draw sphere around rigidbody to detect obstructions.
        /// </summary>
        public float? ObstructionCheckDistance { get; set; }
        
        // === FEEDBACK ===
        
        /// <summary>
        /// ErrorMessagesEnabled: true/false, Default: true
        /// Enables error message display for portal check failures.
        /// When true, shows "Portal Failure" with reason when transport fails.
        /// </summary>
        public bool? ErrorMessagesEnabled { get; set; }

        /// <summary>
        /// ErrorMessageInterval: 0.1-10, Default: 0.5
        /// Interval in seconds between error message updates in players' chat.
        /// Prevents spam while ensuring timely feedback.
        /// </summary>
        public float? ErrorMessageInterval { get; set; }
        
        /// <summary>
        /// ColorFeedbackEnabled: true/false, Default: true
        /// Light source color changes for connection state feedback.
        /// When true, portal plane color reflects connection state (blue=active, red=failed).
        /// </summary>
        public bool? ColorFeedbackEnabled { get; set; }

        /// <summary>
        /// ColorUpdateInterval: 0.1-10, Default: 0.5
        /// Interval in seconds between updates to light color and portal color.
        /// Prevents continuous per-frame shader updates.
        /// </summary>
        public float? ColorUpdateInterval { get; set; }
        
        /// <summary>
        /// PortalColorConnected: Hex color string (e.g. "#66bef9"), Default: "" (empty = use shared config)
        /// Portal plane color when connection state is active.
        /// </summary>
        public string PortalColorConnected { get; set; }

        /// <summary>
        /// PortalColorFailed: Hex color string (e.g. "#f96666"), Default: "" (empty = use shared config)
        /// Portal plane color when connection state is failed.
        /// </summary>
        public string PortalColorFailed { get; set; }
        
        /// <summary>
        /// SFXFeedbackEnabled: true/false, Default: true
        /// Sound playback at portal for state changes.
        /// When true, sound feedback is played for transport success/failure conditions.
        /// </summary>
        [YamlMember(Alias = "sfx_feedback_enabled")]
        public bool? SFXFeedbackEnabled { get; set; }

        /// <summary>
        /// SFXInterval: 0.5-30, Default: 5.0
        /// Cooldown in seconds between repeated failure SFX notifications.
        /// Prevents sound spam while ensuring timely feedback for repeated failures.
        /// </summary>
        [YamlMember(Alias = "sfx_interval")]
        public float? SFXInterval { get; set; }

        /// <summary>
        /// PortalSFXSuccess: Sound event ID (e.g. "sfx_open_portal"), Default: "" (empty = use shared config)
        /// Sound effect when attempting successful transportation of items.
        /// </summary>
        [YamlMember(Alias = "portal_sfx_success")]
        public string PortalSFXSuccess { get; set; }

        /// <summary>
        /// PortalSFXFailed: Sound event ID (e.g. "sfx_closed_portal"), Default: "" (empty = use shared config)
        /// Sound effect when unable to transport items.
        /// </summary>
        [YamlMember(Alias = "portal_sfx_failed")]
        public string PortalSFXFailed { get; set; }
        
        /// <summary>
        /// VFXFeedbackEnabled: true/false, Default: true
        /// Particle effect spawning for state changes.
        /// When true, VFX feedback is displayed for transport success/failure conditions.
        /// </summary>
        [YamlMember(Alias = "vfx_feedback_enabled")]
        public bool? VFXFeedbackEnabled { get; set; }

        /// <summary>
        /// VFXInterval: 0.5-10, Default: 5.0
        /// Cooldown in seconds between repeated failure VFX notifications.
        /// Prevents visual spam while ensuring timely feedback for repeated failures.
        /// </summary>
        [YamlMember(Alias = "vfx_interval")]
        public float? VFXInterval { get; set; }

        /// <summary>
        /// PortalVFXSuccess: VFX prefab name (e.g. "vfx_Place_stone_floor"), Default: "" (empty = use shared config)
        /// Visual effect when attempting successful transportation of items.
        /// </summary>
        [YamlMember(Alias = "portal_vfx_success")]
        public string PortalVFXSuccess { get; set; }

        /// <summary>
        /// PortalVFXFailed: VFX prefab name (e.g. "vfx_HitSparks"), Default: "" (empty = use shared config)
        /// Visual effect when unable to transport items.
        /// </summary>
        [YamlMember(Alias = "portal_vfx_failed")]
        public string PortalVFXFailed { get; set; }

        /// <summary>
        /// EnableImagePortal: true/false, Default: true
        /// Enables rendering of the view through the portal as an image.
        /// </summary>
        public bool? EnableImagePortal { get; set; }

        /// <summary>
        /// ImagePortalDistance: 1-10.0, Default: 4.0
        /// Distance from exit plane at which the portal image is rendered.
        /// </summary>
        public float? ImagePortalDistance { get; set; }

        /// <summary>
        /// ImagePortalUpdateInterval: 0.1-1.0, Default: 0.2
        /// Interval in seconds between rendering passes of the portal image.
        /// </summary>
        public float? ImagePortalUpdateInterval { get; set; }

        /// <summary>
        /// ImagePortalResolution: 64-1024, Default: 512
        /// Resolution of the portal image.
        /// </summary>
        public int? ImagePortalResolution { get; set; }

        /// <summary>
        /// ImagePortalMaxAngle: 30-90, Default: 80
        /// Maximum angle from exit plane at which the portal image is rendered.
        /// </summary>
        public float? ImagePortalMaxAngle { get; set; }

        /// <summary>
        /// ImagePortalAngleStep: 5-15, Default: 10
        /// Angle step (degrees) between portal image renderings.
        /// </summary>
        public float? ImagePortalAngleStep { get; set; }

        /// <summary>
        /// EnableLivePortal: true/false, Default: true
        /// Enables live rendering of the view through the portal.
        /// </summary>
        public bool? EnableLivePortal { get; set; }

        /// <summary>
        /// LivePortalDistance: 5-100.0, Default: 12.0
        /// Distance from exit plane within which the live portal view is rendered.
        /// </summary>
        public float? LivePortalDistance { get; set; }

        /// <summary>
        /// LivePortalUpdateRate: 10-30, Default: 20
        /// Frames per second at which the live portal view is rendered. 
        /// </summary>
        public float? LivePortalUpdateRate { get; set; }

        /// <summary>
        /// LivePortalResolution: 64-1024, Default: 256
        /// Resolution of image of live portal cams. 
        /// </summary>
        public int? LivePortalResolution { get; set; }

        // === ADVANCED INTEGRATIONS ===

        /// <summary>
        /// LoadingScreenMode: "Static" or "DataBind", Default: "Static"
        /// Mode for displaying loading screens during transitions.
        /// </summary>
        public string LoadingScreenMode { get; set; }

        /// <summary>
        /// LoadingScreenMinDuration: 0-10, Default: 2.0
        /// Duration (seconds) to show loading screen after teleportation.
        /// </summary>
        public float? LoadingScreenMinDuration { get; set; }
        
        /// <summary>
        /// The empty public parameterless constructor lets the deserializer create an instance
        /// before it sets properties. It leaves every property null, including the four lists, so a
        /// new instance means "all defaults" and an omitted list stays null, not empty. Code that
        /// reads the whitelists or blacklists must therefore treat null and an empty list the same
        /// way.
        /// </summary>
        public PortalConfig()
        {
        }
    }
}
