/*
 * Places tagged pp_plane_vertical planes under settings written through Host.WithPortalSettings
 * and steps the game loop until they link or report errors. Errors are read from the
 * PortalPlane_Errors string on each plane's ZDO, empty when there is none, and Move shifts a plane
 * between connect passes.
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

/// <summary>Planes link by tag in the game's connect loop while their Portals.yml checks pass (issue 4).</summary>
public class LinkTests
{
	private static PortalConfig Vertical => Portal.GetPortalConfig("pp_plane_vertical");

	private static void WithSettings(Func<bool> loaded, string[] settings, Action test) => Host.WithPortalSettings("pp_plane_vertical", loaded, settings, test);

	private static string Errors(TeleportWorld portal) => portal.m_nview.GetZDO().GetString("PortalPlane_Errors");

	/// <summary>
	/// Sets both the transform and the ZDO's position and rotation, so the object and its synced
	/// data agree on the new place and yaw.
	/// </summary>
	private static void Move(TeleportWorld portal, Vector3 position, float yaw)
	{
		portal.transform.position = position;
		portal.transform.rotation = Quaternion.Euler(0f, yaw, 0f);
		portal.m_nview.GetZDO().SetPosition(position);
		portal.m_nview.GetZDO().SetRotation(portal.transform.rotation);
	}

	[Fact]
	public void TaggedPlanesLinkAndUnlinkWithTheDistanceAndFacingErrorShown()
	{
		WithSettings(() => Vertical?.PortalDistanceEnabled == true, new[] {
			"portal_distance_enabled: true", "min_portal_distance: 5", "max_portal_distance: 50", "facing_enabled: true",
			"facing_angle_tolerance: 30", "facing_mode: FrontToFront", "error_messages_enabled: true" }, () =>
		{
			using var world = new GameWorld();
			// a faces +z at the origin and b faces -z 20 away, front to front and between the 5
			// and 50 limits, so they link.
			TeleportWorld a = world.Place("pp_plane_vertical", Vector3.zero, 0f, "link");
			TeleportWorld b = world.Place("pp_plane_vertical", new Vector3(0, 0, 20), 180f, "link");
			Assert.True(Loop.RunUntil(() => GameWorld.Linked(a, b), 10f));

			// 80 away exceeds max_portal_distance, so the link breaks and both planes carry the
			// distance error, shown in the hover text and as a centre message.
			Move(b, new Vector3(0, 0, 80), 180f);
			Assert.True(Loop.RunUntil(() => Errors(a) != "", 1f));
			Assert.False(a.TargetFound() || b.TargetFound());
			Assert.Equal("Portals are too far apart!", Errors(a));
			Assert.Equal("Portals are too far apart!", Errors(b));
			Assert.EndsWith("\n<color=red>⚠ Portals are too far apart!</color>", b.GetHoverText());
			Assert.Contains((MessageHud.MessageType.Center, "<color=red>Portals are too far apart!</color>"), MessageHud.instance.m_shown);

			// Yaw 0 points b's front away from a, 180 degrees off against a tolerance of 30.
			Move(b, new Vector3(0, 0, 20), 0f);
			Assert.True(Loop.RunUntil(() => Errors(b) == "Portals must face each other", 6f));
			Assert.False(GameWorld.Linked(a, b));

			Move(b, new Vector3(0, 0, 20), 180f);
			Assert.True(Loop.RunUntil(() => GameWorld.Linked(a, b), 6f));
			Assert.Equal("", Errors(a) + Errors(b));
			Assert.DoesNotContain("<color=red>", a.GetHoverText());
		});
	}

	[Fact]
	public void GroundTooFarBelowAndAWallInFrontKeepBothUnlinked()
	{
		// The box's top is at -10, ten below the planes at height 0 and beyond the allowed 3.
		var ground = new GameObject("Ground", typeof(BoxCollider)) { layer = LayerMask.NameToLayer("terrain") };
		ground.transform.position = new Vector3(0, -10.5f, 10);
		ground.GetComponent<BoxCollider>().size = new Vector3(100, 1, 100);
		// A thin wall 1 ahead of a, across its front and within the obstruction check distance of
		// 2; b is 19 away from it.
		var wall = new GameObject("Wall", typeof(BoxCollider)) { layer = LayerMask.NameToLayer("piece") };
		wall.transform.position = new Vector3(0, 1, 1);
		wall.GetComponent<BoxCollider>().size = new Vector3(4, 3, 0.2f);
		try
		{
			WithSettings(() => Vertical?.ObstructionEnabled == true, new[] {
				"terrain_distance_enabled: true", "max_vertical_terrain_distance: 3", "obstruction_enabled: true", "obstruction_check_distance: 2" }, () =>
			{
				using var world = new GameWorld();
				TeleportWorld a = world.Place("pp_plane_vertical", Vector3.zero, 0f, "ground");
				TeleportWorld b = world.Place("pp_plane_vertical", new Vector3(0, 0, 20), 180f, "ground");
				Assert.True(Loop.RunUntil(() => Errors(b) != "", 10f));
				// Each pass pairs a with b, then b with a, whose list is the one both keep: a's wall is the target's.
				const string expected = "Portal too high above ground (vertical)|Target: Portal too high above ground (vertical)|Target: Portal front is obstructed";
				Assert.Equal(expected, Errors(a));
				Assert.Equal(expected, Errors(b));
				Assert.False(a.TargetFound() || b.TargetFound());
			});
		}
		finally
		{
			Object.Destroy(ground);
			Object.Destroy(wall);
		}
	}

	[Fact]
	public void TheConnectLoopRunsAtTheReconnectIntervalAndSkipsUntaggedPlanes()
	{
		WithSettings(() => Vertical?.ReconnectInterval == 2f, new[] { "reconnect_interval: 2" }, () =>
		{
			using var world = new GameWorld();
			TeleportWorld a = world.Place("pp_plane_vertical", Vector3.zero, 0f, "one");
			// Different tags keep a and b apart; c and d have no tag at all.
			TeleportWorld b = world.Place("pp_plane_vertical", new Vector3(0, 0, 20), 180f, "two");
			TeleportWorld c = world.Place("pp_plane_vertical", new Vector3(30, 0, 0), 0f, "");
			TeleportWorld d = world.Place("pp_plane_vertical", new Vector3(30, 0, 20), 180f, "");
			// The first pass found no portals and waited the default 5 s; the passes after it wait 2 s.
			Loop.Run(5.5f);
			// Giving b a's tag must link them within one 2 s reconnect interval.
			b.SetText("one");
			Assert.True(Loop.RunUntil(() => GameWorld.Linked(a, b), 2f));
			// Ten more seconds of passes still leave the untagged planes unlinked.
			Loop.Run(10f);
			Assert.False(c.TargetFound() || d.TargetFound());
		});
	}
}
