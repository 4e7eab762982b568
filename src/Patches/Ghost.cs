/*
 * Keeps build-placement ghosts of objects whose names start with "pp_plane" showing their particle
 * effects. After the player sets up a placement ghost, the postfix hides the ghost's "View" mesh
 * and its "Camera" child, then wakes every particle system under the ghost. A separate prefix on
 * GameObject.SetActive refuses any deactivation of an object with such a name.
 */
using HarmonyLib;
using JetBrains.Annotations;
using UnityEngine;

namespace PortalPlane.Patches;

[HarmonyPatch(typeof(Player))]
public static class Ghost
{
	[UsedImplicitly]
	[HarmonyPostfix]
	[HarmonyPatch(nameof(Player.SetupPlacementGhost))]
	static void EnablePortalParticlesOnSetup(Player __instance)
	{
		EnablePortalParticles(__instance);
	}

	[UsedImplicitly]
	[HarmonyPrefix]
    [HarmonyPatch(typeof(GameObject), nameof(GameObject.SetActive))]
    static bool PreventPortalGhostDeactivation(GameObject __instance, bool value)
    {
        // Returning false skips the original SetActive, so only SetActive(false) on a matching
        // name is blocked; activating and every other object pass through.
        if (!value && __instance != null && __instance.name.StartsWith("pp_plane"))
        {
            return false;
        }
        return true;
    }

    static void EnablePortalParticles(Player player)
    {
        if (player.m_placementGhost == null)
            return;

        if (!player.m_placementGhost.name.StartsWith("pp_plane"))
            return;

        // Only the View renderer and its Camera child are hidden, so the particle systems stay the
        // visible part of the ghost.
        Transform viewMesh = global::Utils.FindChild(player.m_placementGhost.transform, "View");
        if (viewMesh != null)
        {
            MeshRenderer meshRenderer = viewMesh.GetComponent<MeshRenderer>();
            if (meshRenderer != null)
            {
                meshRenderer.enabled = false;
            }

            Transform cameraVisuals = global::Utils.FindChild(viewMesh, "Camera");
            if (cameraVisuals != null)
            {
                cameraVisuals.gameObject.SetActive(false);
            }
        }

        // includeInactive is needed so systems on disabled children are found and switched back
        // on.
        foreach (ParticleSystem particleSystem in player.m_placementGhost.GetComponentsInChildren<ParticleSystem>(includeInactive: true))
        {
            if (particleSystem.gameObject.layer != 0)
                particleSystem.gameObject.layer = 0;

            if (!particleSystem.gameObject.activeSelf)
                particleSystem.gameObject.SetActive(true);

            ParticleSystem.EmissionModule emission = particleSystem.emission;
            emission.enabled = true;

            if (!particleSystem.isPlaying)
                particleSystem.Play();
        }
    }
}
