/*
 * Writes the feedback settings through Host.WithPortalSettings, which waits until Wood reports
 * sound feedback on, then places tagged portals and steps the game loop, counting spawned clones
 * and reading the rune material's colours.
 */
using System;
using System.IO;
using System.Linq;
using PortalPlane.Example;
using PortalPlane.YAML;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace PortalPlane.Tests;

/// <summary>Colour, sound and effect feedback on the game's own portals, set in Portals.yml (issue 9).</summary>
public class FeedbackTests
{
	/// <summary>
	/// Null until the wood portal's config is loaded, hence the null-conditional checks.
	/// </summary>
	private static PortalConfig Wood => Portal.GetPortalConfig("portal_wood");

	private static readonly string[] Settings =
	{
		"color_feedback_enabled: true", "color_update_interval: 1", "portal_color_connected: \"0,1,0\"", "portal_color_failed: \"1,0,0\"",
		"sfx_feedback_enabled: true", "sfx_interval: 1.2", "portal_sfx_success: sfx_pp_wood_build",
		"vfx_feedback_enabled: true", "vfx_interval: 2.7", "portal_vfx_success: fx_pp_portal_connected_vanilla",
		"portal_distance_enabled: true", "max_portal_distance: 50",
	};

	private static Material Runes(TeleportWorld portal) => portal.GetComponentInChildren<MeshRenderer>().sharedMaterial;

	/// <summary>
	/// Counts clones named after the prefab standing exactly height above the portal; Unity's
	/// Vector3 equality allows only a tiny tolerance, so effects spawned elsewhere are not counted.
	/// </summary>
	private static int SpawnedAbove(TeleportWorld portal, string prefab, float height) => Object.FindObjectsByType<GameObject>(FindObjectsSortMode.None)
		.Count(g => g.name == prefab + "(Clone)" && g.transform.position == portal.transform.position + Vector3.up * height);

	[Fact]
	public void WoodPortalsGlowAndSpawnTheirEffectsAtTheirIntervals()
	{
		Host.WithPortalSettings("portal_wood", () => Wood?.SFXFeedbackEnabled == true, Settings, () =>
		{
			Assert.Equal(("sfx_pp_wood_build", true, 2.7f, "fx_pp_portal_connected_vanilla"), (Wood.PortalSFXSuccess, Wood.VFXFeedbackEnabled, Wood.VFXInterval, Wood.PortalVFXSuccess));

			using var world = new GameWorld();
			TeleportWorld a = world.Place("portal_wood", Vector3.zero, 0f, "wood");
			TeleportWorld b = world.Place("portal_wood", new Vector3(0, 0, 20), 180f, "wood");
			// c and d share a tag but stand 80 apart, beyond max_portal_distance 50, so they stay
			// unlinked and show the failed colour; the stone portal has no such settings.
			TeleportWorld c = world.Place("portal_wood", new Vector3(30, 0, 0), 0f, "far");
			TeleportWorld d = world.Place("portal_wood", new Vector3(30, 0, 80), 180f, "far");
			TeleportWorld stone = world.Place("portal_stone", new Vector3(-30, 0, 0), 0f, "stone");

			// UpdatePortal runs every 0.5 s: sounds at 0.5 and 2.0 s, effects at 0.5 s (then 3.5 s).
			Loop.Run(3.2f);
			Assert.Equal(2, SpawnedAbove(a, "sfx_pp_wood_build", 1.8f));
			Assert.Equal(1, SpawnedAbove(a, "fx_pp_portal_connected_vanilla", 1.8f));

			Assert.True(Loop.RunUntil(() => GameWorld.Linked(a, b), 5f));
			Assert.Equal(new Color(0, 1, 0), Runes(a).GetColor("_EmissionColor"));
			Assert.Equal(new Color(0, 1, 0), Runes(a).GetColor("_Color"));
			Assert.Equal(Color.clear, Runes(stone).GetColor("_Color"));

			Assert.True(Loop.RunUntil(() => Runes(c).GetColor("_Color").g == 0f, 2f));
			Assert.Equal("Portals are too far apart!", c.m_nview.GetZDO().GetString("PortalPlane_Errors"));
			// The failed glow pulses as red times 0.5 + sin(3t) * 0.5, between black and full red,
			// so it is compared at the current Time.time.
			Assert.Equal(new Color(1, 0, 0) * (0.5f + Mathf.Sin(Time.time * 3f) * 0.5f), Runes(c).GetColor("_EmissionColor"));

			Assert.NotNull(world.Scene.GetPrefab("fx_pp_wood_hit"));
			// Although the prefab exists, calling the RPC for it directly spawns nothing above a.
			a.m_nview.InvokeRPC(ZNetView.Everybody, "PortalPlane_SpawnVFX", "fx_pp_wood_hit");
			Assert.Equal(0, SpawnedAbove(a, "fx_pp_wood_hit", 1.8f));
			foreach (GameObject effect in Object.FindObjectsByType<GameObject>(FindObjectsSortMode.None).Where(g => g.name.Contains("_pp_")))
				Object.Destroy(effect);
		});
	}
}
