using System;
using System.Collections.Generic;
using PortalPlane.YAML;
using UnityEngine;

namespace PortalPlane.Core
{
    /// <summary>
    /// Validates YAML-based portal configurations
    /// Uses per-portal config instead of hardcoded settings
    /// </summary>
    public static class Validator
    {
        /// <summary>
        /// Pairs a failed check's category with the text shown to the player; the message already
        /// carries any "Target: " prefix.
        /// </summary>
        public class ValidationError
        {
            public ValidationError(ErrorType type, string message)
            {
                Type = type;
                Message = message;
            }

            public ErrorType Type { get; set; }
            public string Message { get; set; }
        }

        /// <summary>
        /// One category per check; the terrain categories are split so vertical and horizontal
        /// errors can be gathered into separate lists.
        /// </summary>
        public enum ErrorType
        {
            TerrainDistanceVertical,
            TerrainDistanceHorizontal,
            PortalDistance,
            Facing,
            Obstruction,
            FuelRequired
        }

        /// <summary>
        /// Checks if portal is at valid distance from terrain (vertical and horizontal)
        /// </summary>
        public static bool IsValidTerrainDistance(Vector3 portalPosition, PortalConfig config, out string errorMessage)
        {
            // A missing config, or TerrainDistanceEnabled unset or false, skips every terrain
            // check and passes.
            if (config == null || !config.TerrainDistanceEnabled.GetValueOrDefault())
            {
                errorMessage = string.Empty;
                return true;
            }

            // Unset distances read as 0, and each bound below is applied only when it is above 0,
            // so 0 means no limit.
            float minHDist = config.MinHorizontalTerrainDistance.GetValueOrDefault();
            float maxHDist = config.MaxHorizontalTerrainDistance.GetValueOrDefault();
            float minVDist = config.MinVerticalTerrainDistance.GetValueOrDefault();
            float maxVDist = config.MaxVerticalTerrainDistance.GetValueOrDefault();
            int terrainMask = LayerMask.GetMask("terrain", "Default", "static_solid");

            // Ray starts 2m above pivot
            const float RayStartOffset = 2f;
            // Starting 2m higher lets the downward ray still hit ground when the pivot sits at or
            // slightly under the surface.
            Vector3 rayOrigin = portalPosition + Vector3.up * RayStartOffset;

            // Check vertical distance (ground distance)
            // Use 500m to detect terrain below caves
            if (Physics.Raycast(rayOrigin, Vector3.down, out RaycastHit hit, 500f, terrainMask))
            {
                // Subtract the 2m offset so the distance is measured from the pivot, clamped at 0
                float verticalDistance = hit.distance - RayStartOffset;
                // Example: a hit 5.5m down the ray means 3.5m of clearance; a hit 1.5m down would
                // be -0.5m and counts as 0.
                if (verticalDistance < 0f) verticalDistance = 0f;

                // These bounds run only when ground was hit; with nothing within 500m neither
                // vertical bound applies.
                if (minVDist > 0f && verticalDistance < minVDist)
                {
                    errorMessage = "Portal too close to ground (vertical)";
                    return false;
                }

                if (maxVDist > 0f && verticalDistance > maxVDist)
                {
                    errorMessage = "Portal too high above ground (vertical)";
                    return false;
                }
            }

            // Check horizontal distance (wall distance)
            // Checks at pivot height and a 2m vertical band, catching both terrain AND buildings

            int raycastCount = 16;  // Number of raycasts around portal

            // Check if too close to walls (checks distance from wall surface)
            if (minHDist > 0f)
            {
                // 16 rays 22.5 degrees apart sweep a full circle in the horizontal plane.
                for (int i = 0; i < raycastCount; i++)
                {
                    // Horizontal plane (around portal at pivot height)
                    float angle = (360f / raycastCount) * i;
                    Vector3 dir = Quaternion.Euler(0, angle, 0) * Vector3.forward;

                    // A hit at any of the three heights in any direction fails at once, so only
                    // the first blocked direction is reported.
                    if (Physics.Raycast(portalPosition, dir, minHDist, terrainMask))
                    {
                        errorMessage = "Portal too close to terrain (horizontal)";
                        return false;
                    }

                    // Also check -1m and +1m heights (2m vertical band)
                    Vector3 rayOriginUp = portalPosition + Vector3.up * 1f;    // +1m above pivot
                    Vector3 rayOriginDown = portalPosition + Vector3.down * 1f; // -1m below pivot

                    // The extra rays catch walls or overhangs that a ray at pivot height would
                    // pass under or over.
                    if (Physics.Raycast(rayOriginUp, dir, minHDist, terrainMask) ||
                        Physics.Raycast(rayOriginDown, dir, minHDist, terrainMask))
                    {
                        errorMessage = "Portal too close to terrain (horizontal)";
                        return false;
                    }
                }
            }

            // Check if too far from walls (requires a wall within range in at least one direction)
            if (maxHDist > 0f)
            {
                // Only pivot-height rays are cast here, so a wall present only at +1m or -1m does
                // not satisfy the maximum.
                bool foundWall = false;
                for (int i = 0; i < raycastCount; i++)
                {
                    float angle = (360f / raycastCount) * i;
                    Vector3 dir = Quaternion.Euler(0, angle, 0) * Vector3.forward;

                    // One hit in any of the 16 directions within maxHDist is enough; the portal
                    // need not be enclosed.
                    if (Physics.Raycast(portalPosition, dir, maxHDist, terrainMask))
                    {
                        foundWall = true;
                        break;
                    }
                }

                if (!foundWall)
                {
                    // Example with maxHDist 10: "Portal too far from terrain (max 10m)".
                    errorMessage = $"Portal too far from terrain (max {maxHDist}m)";
                    return false;
                }
            }

            errorMessage = string.Empty;
            return true;
        }

        /// <summary>
        /// Checks if portal has obstruction in specified direction
        /// </summary>
        public static bool HasObstruction(Vector3 portalPos, Quaternion portalRot, bool checkFront, PortalConfig config, out string errorMessage)
        {
            // The sense is reversed from the other checks: false means not obstructed, so a
            // missing config or disabled check reports a clear path.
            if (config == null || !config.ObstructionEnabled.GetValueOrDefault())
            {
                errorMessage = string.Empty;
                return false;
            }

            float checkDist = config.ObstructionCheckDistance.GetValueOrDefault();
            // The back is the reverse of the portal's own forward, so the side tested depends only
            // on its rotation.
            Vector3 direction = checkFront ? (portalRot * Vector3.forward) : (portalRot * Vector3.back);
            Vector3 rayOrigin = portalPos + Vector3.up * 0.5f;

            // Unlike the terrain checks, this mask also includes "Default_small" and "piece", so
            // built pieces count as obstructions.
            int checkMask = LayerMask.GetMask("Default", "static_solid", "Default_small", "piece", "terrain");

            if (Physics.Raycast(rayOrigin, direction, out RaycastHit hit, checkDist, checkMask))
            {
                // One collider anywhere within checkDist along the ray is enough to report the
                // side as blocked.
                if (hit.collider != null)
                {
                    string side = checkFront ? "front" : "back";
                    errorMessage = $"Portal {side} is obstructed";
                    return true;
                }
            }

            errorMessage = string.Empty;
            return false;
        }

        /// <summary>
        /// Checks obstructions for both portals based on facing mode
        /// </summary>
        public static void CheckObstructionsForFacingMode(Vector3 portal1Pos, Quaternion portal1Rot, Vector3 portal2Pos, Quaternion portal2Rot, PortalConfig config, List<ValidationError> errors)
        {
            if (config == null || !config.ObstructionEnabled.GetValueOrDefault())
                return;

            // A null or unrecognised FacingMode falls through to FrontToFront; mode names are
            // matched ignoring case.
            string mode = config.FacingMode ?? "FrontToFront";
            bool portal1CheckFront, portal2CheckFront;

            // Each flag picks the side the mode joins: true casts from the front, false from the
            // back.
            if (mode.Equals("FrontToBack", System.StringComparison.OrdinalIgnoreCase))
            {
                portal1CheckFront = true;  // Portal 1 front to Portal 2 back
                portal2CheckFront = false;
            }
            else if (mode.Equals("BackToBack", System.StringComparison.OrdinalIgnoreCase))
            {
                portal1CheckFront = false; // Portal 1 back to Portal 2 back
                portal2CheckFront = false;
            }
            else // FrontToFront
            {
                portal1CheckFront = true;  // Portal 1 front to Portal 2 front
                portal2CheckFront = true;
            }

            // Both portals are always checked, so up to two obstruction errors can be added; only
            // the target's error gets the "Target: " prefix.
            if (HasObstruction(portal1Pos, portal1Rot, portal1CheckFront, config, out string obs1Error))
            {
                errors.Add(new ValidationError(
                    ErrorType.Obstruction,
                    obs1Error
                ));
            }

            if (HasObstruction(portal2Pos, portal2Rot, portal2CheckFront, config, out string obs2Error))
            {
                errors.Add(new ValidationError(
                    ErrorType.Obstruction,
                    $"Target: {obs2Error}"
                ));
            }
        }

        /// <summary>
        /// Checks if portals are facing each other based on facing mode using cone overlap test
        /// </summary>
        public static bool ArePortalsFacing(Vector3 portal1Pos, Quaternion portal1Rot, Vector3 portal2Pos, Quaternion portal2Rot, PortalConfig config, out string errorMessage)
        {
            // A missing config or a disabled facing check passes.
            if (config == null || !config.FacingEnabled.GetValueOrDefault())
            {
                errorMessage = string.Empty;
                return true;
            }

            // Portal 1: Player-placed portal (reference frame)
            Vector3 portal1Forward = portal1Rot * Vector3.forward;

            // Portal 2: Target portal to validate against Portal 1
            Vector3 portal2Forward = portal2Rot * Vector3.forward;

            // Calculate direction from Portal 2 to Portal 1
            Vector3 portal2ToPortal1Direction = (portal1Pos - portal2Pos).normalized;   // Direction from Portal 2 to Portal 1
            // If both positions coincide, normalized gives a zero vector and Vector3.Angle returns
            // 0 for it, so FrontToFront then passes on direction.
            Vector3 portal1ToPortal2Direction = (portal2Pos - portal1Pos).normalized;   // Direction from Portal 1 to Portal 2

            // Vector3.Angle returns 0 to 180 degrees, so the tolerance is clamped to that range;
            // 180 accepts any orientation.
            float toleranceAngle = Mathf.Clamp(config.FacingAngleTolerance.GetValueOrDefault(), 0f, 180f);
            string mode = config.FacingMode ?? "FrontToFront";

            // Check mode first so we can give specific error messages
            // Use angle-based checks that are robust regardless of distance
            if (mode.Equals("FrontToBack", System.StringComparison.OrdinalIgnoreCase))
            {
                // Portal 1 front to Portal 2 back: portals must face same general direction
                // Portal 1 forward should align with Portal 2 forward (both pointing same way)
                float forwardAngle = Vector3.Angle(portal1Forward, portal2Forward);
                // Only the two rotations are compared in this mode; where the portals stand does
                // not matter.
                if (forwardAngle > toleranceAngle)
                {
                    errorMessage = "Portals must be aligned front-to-back";
                    return false;
                }
            }
            else if (mode.Equals("BackToBack", System.StringComparison.OrdinalIgnoreCase))
            {
                // Portal 1 back to Portal 2 back: portals must face opposite directions
                // Portal 1 forward should be opposite to Portal 2 forward (both pointing outward)
                float forwardAngle = Vector3.Angle(portal1Forward, portal2Forward);
                // Example: forwards 170 degrees apart with a tolerance of 15 gives |180 - 170| =
                // 10, which passes; 150 degrees apart gives 30 and fails.
                if (Mathf.Abs(180f - forwardAngle) > toleranceAngle)
                {
                    errorMessage = "Portals must be aligned back-to-back";
                    return false;
                }
            }
            else // FrontToFront (default) - portals must face each other
            {
                // Portal 1 should face toward Portal 2: angle between portal1Forward and direction to Portal2 should be near 0
                float portal1FacingAngle = Vector3.Angle(portal1Forward, portal1ToPortal2Direction);

                // Portal 2 should face toward Portal 1: angle between portal2Forward and direction to Portal1 should be near 0
                float portal2FacingAngle = Vector3.Angle(portal2Forward, portal2ToPortal1Direction);

                // Both portals must point at each other. Example: with a tolerance of 30, portal 1
                // aimed 20 degrees off the line and portal 2 aimed 40 degrees off fails on portal
                // 2.
                if (portal1FacingAngle > toleranceAngle || portal2FacingAngle > toleranceAngle)
                {
                    errorMessage = "Portals must face each other";
                    return false;
                }
            }

            errorMessage = string.Empty;
            return true;
        }

        /// <summary>
        /// Checks if portals are within valid distance range
        /// </summary>
        public static bool ArePortalsWithinDistance(Vector3 portal1Pos, Vector3 portal2Pos, PortalConfig config, out string errorMessage)
        {
            // A missing config or a disabled distance check passes.
            if (config == null || !config.PortalDistanceEnabled.GetValueOrDefault())
            {
                errorMessage = string.Empty;
                return true;
            }

            float distance = Vector3.Distance(portal1Pos, portal2Pos);
            // Unlike the terrain bounds, 0 is not treated as no limit here: with the check
            // enabled, both bounds always apply.
            float minDist = config.MinPortalDistance.GetValueOrDefault();
            float maxDist = config.MaxPortalDistance.GetValueOrDefault();

            // Both bounds are inclusive: a distance equal to the min or the max passes.
            if (distance < minDist)
            {
                errorMessage = "Portals too close together";
                return false;
            }

            if (distance > maxDist)
            {
                errorMessage = "Portals too far apart";
                return false;
            }

            errorMessage = string.Empty;
            return true;
        }

        /// <summary>
        /// Master validation: checks all criteria for two portals (single error)
        /// </summary>
        public static bool CanPortalsConnect(Vector3 portal1Pos, Quaternion portal1Rot, Vector3 portal2Pos, Quaternion portal2Rot, PortalConfig config, out string errorMessage)
        {
            // Runs every check but keeps only the first message, which comes from distance, then
            // facing, then obstruction.
            var errors = new List<ValidationError>();
            bool result = CanPortalsConnect(portal1Pos, portal1Rot, portal2Pos, portal2Rot, config, errors);
            errorMessage = errors.Count > 0 ? errors[0].Message : string.Empty;
            return result;
        }

        /// <summary>
        /// Master validation: collects all errors (multiple errors for full debugging)
        /// </summary>
        public static bool CanPortalsConnect(Vector3 portal1Pos, Quaternion portal1Rot, Vector3 portal2Pos, Quaternion portal2Rot, PortalConfig config, List<ValidationError> errors)
        {
            // With no config, nothing is added and the connection is allowed.
            if (config == null)
            {
                PortalPlanePlugin.PortalPlaneLogger.LogWarning("PortalConfig is NULL! Allowing connection.");
                return true;
            }

            // Checks do not stop at the first failure, so one call can add several errors. Terrain
            // distance and fuel are not checked on this path.
            if (!ArePortalsWithinDistance(portal1Pos, portal2Pos, config, out string distError))
            {
                errors.Add(new ValidationError(ErrorType.PortalDistance, distError));
            }

            if (!ArePortalsFacing(portal1Pos, portal1Rot, portal2Pos, portal2Rot, config, out string facingError))
            {
                errors.Add(new ValidationError(ErrorType.Facing, facingError));
            }

            CheckObstructionsForFacingMode(portal1Pos, portal1Rot, portal2Pos, portal2Rot, config, errors);

            // Counts every entry in the list, including any the caller added before, so pass an
            // empty list to get a result for these checks alone.
            return errors.Count == 0;
        }

        /// <summary>
        /// Collect terrain distance errors
        /// </summary>
        public static void CollectTerrainDistanceErrors(Vector3 portalPosition, PortalConfig config, List<ValidationError> verticalErrors, List<ValidationError> horizontalErrors, string prefix = "")
        {
            // Uses the same rays as IsValidTerrainDistance but collects errors instead of
            // returning early: at most one vertical error and up to two horizontal ones.
            if (config == null || !config.TerrainDistanceEnabled.GetValueOrDefault())
                return;

            float minHDist = config.MinHorizontalTerrainDistance.GetValueOrDefault();
            float maxHDist = config.MaxHorizontalTerrainDistance.GetValueOrDefault();
            float minVDist = config.MinVerticalTerrainDistance.GetValueOrDefault();
            float maxVDist = config.MaxVerticalTerrainDistance.GetValueOrDefault();
            int terrainMask = LayerMask.GetMask("terrain", "Default", "static_solid");
            const float RayStartOffset = 2f;
            // Example: prefix "Target" gives "Target: Portal too close to ground (vertical)"; an
            // empty or null prefix adds nothing.
            string errorPrefix = string.IsNullOrEmpty(prefix) ? "" : prefix + ": ";

            Vector3 rayOrigin = portalPosition + Vector3.up * RayStartOffset;

            if (Physics.Raycast(rayOrigin, Vector3.down, out RaycastHit hit, 500f, terrainMask))
            {
                float verticalDistance = hit.distance - RayStartOffset;
                if (verticalDistance < 0f) verticalDistance = 0f;

                // "Too high" is tested only when "too close" did not fire, so there is never more
                // than one vertical error.
                if (minVDist > 0f && verticalDistance < minVDist)
                {
                    verticalErrors.Add(new ValidationError(
                        ErrorType.TerrainDistanceVertical,
                        errorPrefix + "Portal too close to ground (vertical)"
                    ));
                }
                else if (maxVDist > 0f && verticalDistance > maxVDist)
                {
                    verticalErrors.Add(new ValidationError(
                        ErrorType.TerrainDistanceVertical,
                        errorPrefix + "Portal too high above ground (vertical)"
                    ));
                }
            }

            if (minHDist > 0f)
            {
                int raycastCount = 16;  // Number of raycasts around portal
                for (int i = 0; i < raycastCount; i++)
                {
                    // Horizontal plane (around portal at pivot height)
                    float angle = (360f / raycastCount) * i;
                    Vector3 dir = Quaternion.Euler(0, angle, 0) * Vector3.forward;

                    if (Physics.Raycast(portalPosition, dir, minHDist, terrainMask))
                    {
                        horizontalErrors.Add(new ValidationError(
                            ErrorType.TerrainDistanceHorizontal,
                            errorPrefix + "Portal too close to terrain (horizontal)"
                        ));
                        // Stops the sweep after the first blocked direction, so each portal adds
                        // at most one "too close" error.
                        break;
                    }

                    // Also check -1m and +1m heights (2m vertical band)
                    Vector3 rayOriginUp = portalPosition + Vector3.up * 1f;    // +1m above pivot
                    Vector3 rayOriginDown = portalPosition + Vector3.down * 1f; // -1m below pivot

                    if (Physics.Raycast(rayOriginUp, dir, minHDist, terrainMask) ||
                        Physics.Raycast(rayOriginDown, dir, minHDist, terrainMask))
                    {
                        horizontalErrors.Add(new ValidationError(
                            ErrorType.TerrainDistanceHorizontal,
                            errorPrefix + "Portal too close to terrain (horizontal)"
                        ));
                        break;
                    }
                }
            }

            // Runs even when the minimum check already failed, so one portal can report both too
            // close and too far.
            if (maxHDist > 0f)
            {
                bool foundWall = false;
                int raycastCount = 16;  // Number of raycasts around portal
                for (int i = 0; i < raycastCount; i++)
                {
                    float angle = (360f / raycastCount) * i;
                    Vector3 dir = Quaternion.Euler(0, angle, 0) * Vector3.forward;

                    if (Physics.Raycast(portalPosition, dir, maxHDist, terrainMask))
                    {
                        foundWall = true;
                        break;
                    }
                }

                if (!foundWall)
                {
                    horizontalErrors.Add(new ValidationError(
                        ErrorType.TerrainDistanceHorizontal,
                        errorPrefix + "Portal too far from terrain (horizontal)"
                    ));
                }
            }
        }

        /// <summary>
        /// Check fuel requirement (call with prefix "" for Origin, "Target" for Target)
        /// </summary>
        private static void CheckFuelRequirement(string portalPrefab, PortalConfig config, List<ValidationError> errors, string prefix = "")
        {
            // A missing config, or RequiresFuel unset or false, adds no fuel error.
            if (config == null || !config.RequiresFuel.GetValueOrDefault())
                return;

            string errorPrefix = string.IsNullOrEmpty(prefix) ? "" : prefix + ": ";

            // Whether the fuel setup is valid is decided entirely by Fuel.IsFuelSystemValid from
            // this config.
            if (!PortalPlane.Patches.Fuel.IsFuelSystemValid(config))
            {
                errors.Add(new ValidationError(
                    ErrorType.FuelRequired,
                    errorPrefix + "Fuel system misconfigured (check FuelItem, Rate, Interval, Capacity)"
                ));
            }
        }

        /// <summary>
        /// Get all validation errors for two portals in a single call
        /// Uses per-portal YAML configs instead of hardcoded settings
        /// </summary>
        public static List<ValidationError> GetAllValidationErrors(
            Vector3 portal1Pos, Quaternion portal1Rot, string portal1Prefab,
            Vector3 portal2Pos, Quaternion portal2Rot, string portal2Prefab)
        {
            var verticalErrors = new List<ValidationError>();
            var horizontalErrors = new List<ValidationError>();
            var miscErrors = new List<ValidationError>();

            // Get configs for both portals
            PortalConfig originConfig = Portal.GetPortalConfig(portal1Prefab);
            PortalConfig targetConfig = Portal.GetPortalConfig(portal2Prefab);

            // Check fuel requirements (both portals)
            CheckFuelRequirement(portal1Prefab, originConfig, miscErrors, "");
            CheckFuelRequirement(portal2Prefab, targetConfig, miscErrors, "Target");

            // Collect terrain distance errors for both portals using their own configs
            CollectTerrainDistanceErrorsYaml(portal1Pos, originConfig, verticalErrors, horizontalErrors, "");
            CollectTerrainDistanceErrorsYaml(portal2Pos, targetConfig, verticalErrors, horizontalErrors, "Target");

            // Collect facing/obstruction errors (shared between portals)
            CanPortalsConnectYaml(portal1Pos, portal1Rot, portal2Pos, portal2Rot, originConfig, miscErrors);

            // The order is fixed: vertical errors, then horizontal, then fuel, distance, facing
            // and obstruction, so a caller showing the first error sees ground clearance problems
            // first.
            var errors = new List<ValidationError>();
            errors.AddRange(verticalErrors);
            errors.AddRange(horizontalErrors);
            errors.AddRange(miscErrors);

            return errors;
        }

        /// <summary>
        /// Collect terrain distance errors using YAML config
        /// </summary>
        private static void CollectTerrainDistanceErrorsYaml(Vector3 portalPosition, PortalConfig config, List<ValidationError> verticalErrors, List<ValidationError> horizontalErrors, string prefix = "")
        {
        // Same rules as CollectTerrainDistanceErrors: 0 disables a bound, missing ground skips the
        // vertical bounds, and each portal yields at most one vertical and two horizontal errors.
        if (config == null || !config.TerrainDistanceEnabled.GetValueOrDefault())
            return;

        float minHDist = config.MinHorizontalTerrainDistance.GetValueOrDefault();
        float maxHDist = config.MaxHorizontalTerrainDistance.GetValueOrDefault();
        float minVDist = config.MinVerticalTerrainDistance.GetValueOrDefault();
        float maxVDist = config.MaxVerticalTerrainDistance.GetValueOrDefault();
        int terrainMask = LayerMask.GetMask("terrain", "Default", "static_solid");
        const float RayStartOffset = 2f;
        string errorPrefix = string.IsNullOrEmpty(prefix) ? "" : prefix + ": ";

        Vector3 rayOrigin = portalPosition + Vector3.up * RayStartOffset;

        if (Physics.Raycast(rayOrigin, Vector3.down, out RaycastHit hit, 500f, terrainMask))
        {
            float verticalDistance = hit.distance - RayStartOffset;
            if (verticalDistance < 0f) verticalDistance = 0f;

            if (minVDist > 0f && verticalDistance < minVDist)
            {
                verticalErrors.Add(new ValidationError(
                    ErrorType.TerrainDistanceVertical,
                    errorPrefix + "Portal too close to ground (vertical)"
                ));
            }
            else if (maxVDist > 0f && verticalDistance > maxVDist)
            {
                verticalErrors.Add(new ValidationError(
                    ErrorType.TerrainDistanceVertical,
                    errorPrefix + "Portal too high above ground (vertical)"
                ));
            }
        }

        if (minHDist > 0f)
        {
            int raycastCount = 16;  // Number of raycasts around portal
            for (int i = 0; i < raycastCount; i++)
            {
                // Horizontal plane (around portal at pivot height)
                float angle = (360f / raycastCount) * i;
                Vector3 dir = Quaternion.Euler(0, angle, 0) * Vector3.forward;

                if (Physics.Raycast(portalPosition, dir, minHDist, terrainMask))
                {
                    horizontalErrors.Add(new ValidationError(
                        ErrorType.TerrainDistanceHorizontal,
                        errorPrefix + "Portal too close to terrain (horizontal)"
                    ));
                    break;
                }

                // Also check -1m and +1m heights (2m vertical band)
                Vector3 rayOriginUp = portalPosition + Vector3.up * 1f;    // +1m above pivot
                Vector3 rayOriginDown = portalPosition + Vector3.down * 1f; // -1m below pivot

                if (Physics.Raycast(rayOriginUp, dir, minHDist, terrainMask) ||
                    Physics.Raycast(rayOriginDown, dir, minHDist, terrainMask))
                {
                    horizontalErrors.Add(new ValidationError(
                        ErrorType.TerrainDistanceHorizontal,
                        errorPrefix + "Portal too close to terrain (horizontal)"
                    ));
                    break;
                }
            }
        }

        if (maxHDist > 0f)
        {
            bool foundWall = false;

            int raycastCount = 16;  // Number of raycasts around portal
            for (int i = 0; i < raycastCount; i++)
            {
                float angle = (360f / raycastCount) * i;
                Vector3 dir = Quaternion.Euler(0, angle, 0) * Vector3.forward;

                if (Physics.Raycast(portalPosition, dir, maxHDist, terrainMask))
                {
                    foundWall = true;
                    break;
                }
            }

            if (!foundWall)
            {
                horizontalErrors.Add(new ValidationError(
                    ErrorType.TerrainDistanceHorizontal,
                    errorPrefix + "Portal too far from terrain (horizontal)"
                ));
            }
        }
    }

        /// <summary>
        /// Can portals connect using YAML config
        /// </summary>
        private static bool CanPortalsConnectYaml(Vector3 portal1Pos, Quaternion portal1Rot, Vector3 portal2Pos, Quaternion portal2Rot, PortalConfig config, List<ValidationError> errors)
        {
            // With no config, nothing is added and the pair is accepted.
            if (config == null)
                return true; // No validation if config is null

            // Check portal distances
            if (config.PortalDistanceEnabled.GetValueOrDefault())
            {
                float distance = Vector3.Distance(portal1Pos, portal2Pos);
                // At most one distance error is added; both bounds apply whenever the check is
                // enabled, and unset values read as 0.
                if (distance < config.MinPortalDistance.GetValueOrDefault())
                {
                    errors.Add(new ValidationError(ErrorType.PortalDistance, "Portals too close together"));
                }
                else if (distance > config.MaxPortalDistance.GetValueOrDefault())
                {
                    errors.Add(new ValidationError(ErrorType.PortalDistance, "Portals are too far apart!"));
                }
            }

            // Check portal facing
            if (config.FacingEnabled.GetValueOrDefault())
            {
                Vector3 portal1Forward = portal1Rot * Vector3.forward;
                Vector3 portal2Forward = portal2Rot * Vector3.forward;
                float toleranceAngle = Mathf.Clamp(config.FacingAngleTolerance.GetValueOrDefault(), 0f, 180f);
                string mode = config.FacingMode ?? "FrontToFront";

                // Check mode first so we can give specific error messages
                // Use angle-based checks that are robust regardless of distance
                if (mode.Equals("FrontToBack", StringComparison.OrdinalIgnoreCase))
                {
                    // Portal 1 front to Portal 2 back: portals must face same general direction
                    // Portal 1 forward should align with Portal 2 forward
                    float forwardAngle = Vector3.Angle(portal1Forward, portal2Forward);
                    if (forwardAngle > toleranceAngle)
                    {
                        errors.Add(new ValidationError(ErrorType.Facing, "Portals must be aligned front-to-back"));
                    }
                }
                else if (mode.Equals("BackToBack", StringComparison.OrdinalIgnoreCase))
                {
                    // Portal 1 back to Portal 2 back: portals must face opposite directions
                    // Portal 1 forward should be opposite to Portal 2 forward
                    float forwardAngle = Vector3.Angle(portal1Forward, portal2Forward);
                    if (Mathf.Abs(180f - forwardAngle) > toleranceAngle)
                    {
                        errors.Add(new ValidationError(ErrorType.Facing, "Portals must be aligned back-to-back"));
                    }
                }
                else // FrontToFront (default) - portals must face each other
                {
                    // Portal 1 should face toward Portal 2
                    Vector3 portal1ToTarget = (portal2Pos - portal1Pos).normalized;
                    float portal1FacingAngle = Vector3.Angle(portal1Forward, portal1ToTarget);

                    // Portal 2 should face toward Portal 1
                    Vector3 target2ToOrigin = (portal1Pos - portal2Pos).normalized;
                    float portal2FacingAngle = Vector3.Angle(portal2Forward, target2ToOrigin);

                    if (portal1FacingAngle > toleranceAngle || portal2FacingAngle > toleranceAngle)
                    {
                        errors.Add(new ValidationError(ErrorType.Facing, "Portals must face each other"));
                    }
                }
            }

            // Check obstructions
            if (config.ObstructionEnabled.GetValueOrDefault())
            {
                // The helper makes no null or enabled test of its own, so it relies on both having
                // been checked here.
                CheckObstructionsForFacingModeYaml(portal1Pos, portal1Rot, portal2Pos, portal2Rot, config, errors);
            }

            return errors.Count == 0;
        }

        /// <summary>
        /// Check obstructions using YAML config
        /// </summary>
        private static void CheckObstructionsForFacingModeYaml(Vector3 portal1Pos, Quaternion portal1Rot, Vector3 portal2Pos, Quaternion portal2Rot, PortalConfig config, List<ValidationError> errors)
        {
            string mode = config.FacingMode ?? "FrontToFront";
            // An unset distance reads as 0.
            float checkDist = config.ObstructionCheckDistance.GetValueOrDefault();
            bool portal1CheckFront, portal2CheckFront;

            if (mode.Equals("FrontToBack", StringComparison.OrdinalIgnoreCase))
            {
                portal1CheckFront = true;
                portal2CheckFront = false;
            }
            else if (mode.Equals("BackToBack", StringComparison.OrdinalIgnoreCase))
            {
                portal1CheckFront = false;
                portal2CheckFront = false;
            }
            else // FrontToFront
            {
                portal1CheckFront = true;
                portal2CheckFront = true;
            }

            int checkMask = LayerMask.GetMask("Default", "static_solid", "Default_small", "piece", "terrain");

            Vector3 checkDir1 = portal1CheckFront ? (portal1Rot * Vector3.forward) : (portal1Rot * Vector3.back);
            Vector3 rayOrigin1 = portal1Pos + Vector3.up * 0.5f;
            // Any hit counts; unlike HasObstruction, there is no separate collider test.
            if (Physics.Raycast(rayOrigin1, checkDir1, checkDist, checkMask))
            {
                string side = portal1CheckFront ? "front" : "back";
                errors.Add(new ValidationError(ErrorType.Obstruction, $"Portal {side} is obstructed"));
            }

            Vector3 checkDir2 = portal2CheckFront ? (portal2Rot * Vector3.forward) : (portal2Rot * Vector3.back);
            Vector3 rayOrigin2 = portal2Pos + Vector3.up * 0.5f;
            if (Physics.Raycast(rayOrigin2, checkDir2, checkDist, checkMask))
            {
                string side = portal2CheckFront ? "front" : "back";
                // Only the target's message carries the "Target: " prefix, matching its terrain
                // and fuel errors.
                errors.Add(new ValidationError(ErrorType.Obstruction, $"Target: Portal {side} is obstructed"));
            }
        }
    }
}
