/*
 * Tests the special plane's two views. In the image view, linked planes capture angle-indexed
 * snapshots, write them gzip-compressed to a cache file keyed by world seed and by the plane's ZDO
 * position and rotation, and show the partner's snapshot for the viewer's angle while the player
 * is close. In the live view, the partner's camera renders into a RenderTexture while in range and
 * its ZDO and zone are kept loaded. Each test runs under WithSpecial at its own x, so planes from
 * different tests never share a cache file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using PortalPlane.Example;
using PortalPlane.YAML;
using UnityEngine;
using Xunit;

namespace PortalPlane.Tests;

/// <summary>The special plane's image view with its disk cache, and its live view.</summary>
public class ViewTests
{
	private static GameObject View(TeleportWorld p) => global::Utils.FindChild(p.transform, "View").gameObject;
	private static Texture Shown(TeleportWorld p) => View(p).GetComponent<MeshRenderer>().material.mainTexture;
	/// <summary>
	/// Convert.ToHexString gives uppercase hex of the UTF-8 bytes' MD5.
	/// </summary>
	private static string Md5(string s) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(s)));

	/// <summary>The plane's cache file: Cache/&lt;md5 of seed&gt;/&lt;md5 of position|rotation&gt;.bin.</summary>
	private static string CacheFile(TeleportWorld p)
	{
		Vector3 pos = p.m_nview.GetZDO().m_position, rot = p.m_nview.GetZDO().m_rotation;
		// Invariant F3 formatting keeps the key independent of culture. For example, position
		// (100, 0, 0) with rotation 0 gives "100.000,0.000,0.000|0.000,0.000,0.000".
		string key = FormattableString.Invariant($"{pos.x:F3},{pos.y:F3},{pos.z:F3}|{rot.x:F3},{rot.y:F3},{rot.z:F3}");
		return Path.Combine(Host.ConfigFolder, "Cache", Md5(ZNet.m_world.m_seedName), Md5(key) + ".bin");
	}

	/// <summary>How many JPEGs the finished file holds; -1 while it is missing or being written.</summary>
	private static int Jpegs(string file)
	{
		try
		{
			// Expected layout inside the gzip: an int count, then for each image an int length
			// followed by that many bytes.
			using var reader = new BinaryReader(new GZipStream(File.OpenRead(file), CompressionMode.Decompress));
			int count = reader.ReadInt32();
			for (int i = 0; i < count; i++)
			{
				byte[] jpeg = reader.ReadBytes(reader.ReadInt32());
				// Every image must start with the bytes FF D8. Any other start, or a read failure
				// on a half-written file, returns -1 so polling keeps waiting.
				if (jpeg.Length < 2 || jpeg[0] != 0xFF || jpeg[1] != 0xD8) return -1;
			}
			return count;
		}
		catch (Exception) { return -1; }
	}

	/// <summary>Stands the player (and the main camera) at a distance from the plane, the angle round to its right.</summary>
	private static void Stand(GameWorld world, TeleportWorld p, float distance, float angle)
	{
		// The plane's rotation is applied, then angle about y, so angle 0 puts the player straight
		// in front of the plane at the given distance.
		Vector3 at = p.transform.position + p.transform.rotation * Quaternion.Euler(0f, angle, 0f) * Vector3.forward * distance;
		world.Player.transform.position = at;
		world.MainCamera.transform.position = at;
	}

	/// <summary>Runs the test with the special plane's settings changed, restoring them after.</summary>
	private static void WithSpecial(Action<PortalConfig> change, Action test) => Host.WithPortalConfig("pp_plane_special", change, test);

	private static int Warnings()
	{
		// Counts under the list's lock, so an append during the count cannot break the
		// enumeration.
		lock (BepInEx.Logging.Logger.Lines) return BepInEx.Logging.Logger.Lines.Count(l => l.Contains("Failed to load portal images from cache"));
	}

	/// <summary>
	/// Null until the plane has snapshots.
	/// </summary>
	private static List<Texture2D> Snapshots(TeleportWorld p) => Core.Cache.GetPortalImage(ZNet.m_world, p.m_nview.GetZDO());

	[Fact]
	public void LinkedPlanesCacheSnapshotsAndShowThePartnersByAngle() => WithSpecial(c => c.ImagePortalResolution = 64, () =>
	{
		using var world = new GameWorld();
		TeleportWorld a = world.Place("pp_plane_special", new Vector3(100, 0, 0), 0f, "image");
		TeleportWorld b = world.Place("pp_plane_special", new Vector3(100, 0, 30), 180f, "image");
		Stand(world, a, 5f, 10f);

		Assert.True(Loop.RunUntil(() => Snapshots(a) != null && Snapshots(b) != null, 30f));
		Assert.True(Host.Until(() => Jpegs(CacheFile(a)) == 61 && Jpegs(CacheFile(b)) == 61));
		// The shown texture must be the same Texture2D object held in b's list.
		Assert.True(Loop.RunUntil(() => Shown(a) == Snapshots(b)[35], 2f));
		Assert.True(View(a).activeSelf);
		// Snapshot 35 was taken turned 10 degrees from b's facing (180): the picture's red is that heading.
		Assert.Equal((byte)(190f / 360f * 255f), ((Texture2D)Shown(a)).GetPixels32()[0].r);

		// At 20 units the view is switched off within one step.
		Stand(world, a, 20f, 10f);
		Loop.Step();
		Assert.False(View(a).activeSelf);
	});

	[Fact]
	public void CacheIsReadBackAfterARestartAndReloadedPerInterval() => WithSpecial(c =>
	{
		c.ImagePortalResolution = 64;
		c.ImagePortalMaxAngle = 30f;
		c.ImagePortalAngleStep = 5f;
		c.ImagePortalUpdateInterval = 3f;
	}, () =>
	{
		using var world = new GameWorld();
		TeleportWorld a = world.Place("pp_plane_special", new Vector3(200, 0, 0), 0f, "restart");
		TeleportWorld b = world.Place("pp_plane_special", new Vector3(200, 0, 30), 180f, "restart");
		Stand(world, a, 5f, 10f);
		Assert.True(Loop.RunUntil(() => Snapshots(b) != null, 30f));
		// 13 = (30 + 30) / 5 + 1 angles, from -30 to +30 in steps of 5.
		Assert.True(Host.Until(() => Jpegs(CacheFile(a)) == 13 && Jpegs(CacheFile(b)) == 13));
		// (10 + 30) / 5 = 8
		Assert.True(Loop.RunUntil(() => Shown(a) == Snapshots(b)[8], 4f));

		Texture captured = Shown(a);
		// Re-initialising the cache makes the plane load from disk. The shown texture becomes a
		// new object that is again b's snapshot 8, still 64×64.
		Core.Cache.Initialize();
		Assert.True(Host.Until(() => Shown(a) != captured));
		float firstReload = Time.time;
		Assert.Same(Snapshots(b)[8], Shown(a));
		Assert.Equal((64, 64), (Shown(a).width, Shown(a).height));

		Texture loaded = Shown(a);
		// After the second re-initialisation b's list is replaced quickly, but a's texture changes
		// only at the next update, about 3 seconds after the first reload, checked to one decimal
		// place.
		Core.Cache.Initialize();
		Assert.True(Host.Until(() => Snapshots(b)[8] != loaded));
		Assert.True(Loop.RunUntil(() => Shown(a) != loaded, 4f));
		Assert.Equal(3.0, Time.time - firstReload, 1);
	});

	[Fact]
	public void LiveViewShowsThePartnersCameraAndLoadsItsZoneWhileInRange() => WithSpecial(c =>
	{
		c.EnableImagePortal = false;
		c.EnableLivePortal = true;
		c.LivePortalResolution = 64;
	}, () =>
	{
		using var world = new GameWorld();
		TeleportWorld a = world.Place("pp_plane_special", new Vector3(300, 0, 0), 0f, "live");
		TeleportWorld b = world.Place("pp_plane_special", new Vector3(300, 0, 1000), 180f, "live");
		Stand(world, a, 5f, 0f);
		var texture = Assert.IsType<RenderTexture>(Shown(a));
		Camera camera = View(b).GetComponentInChildren<Camera>(true);

		Assert.True(Loop.RunUntil(() => camera.targetTexture == texture && View(a).activeSelf, 10f));
		// Each step renders once, so ten steps add exactly 10 to updateCount.
		uint frames = texture.updateCount;
		for (int i = 0; i < 10; i++) Loop.Step();
		Assert.Equal(frames + 10, texture.updateCount);
		Assert.Equal(64, texture.width);
		// While in range, b's ZDO is held in m_tempCurrentObjects and its zone is loaded, even
		// though b is 1000 units away.
		Assert.Contains(b.m_nview.GetZDO(), world.Scene.m_tempCurrentObjects);
		Assert.True(ZoneSystem.instance.IsZoneLoaded(ZoneSystem.GetZone(b.transform.position)));

		// At 20 units, after 1.1 s rendering stops, with no updates in the next 0.5 s, and b's ZDO
		// is released.
		Stand(world, a, 20f, 0f);
		Loop.Run(1.1f);
		frames = texture.updateCount;
		Loop.Run(0.5f);
		Assert.Equal(frames, texture.updateCount);
		Assert.DoesNotContain(b.m_nview.GetZDO(), world.Scene.m_tempCurrentObjects);

		// Back at 4 units, rendering resumes at one frame per step.
		Stand(world, a, 4f, 0f);
		Loop.Run(1.1f);
		frames = texture.updateCount;
		for (int i = 0; i < 20; i++) Loop.Step();
		Assert.Equal(frames + 20, texture.updateCount);

		// Relinked to another plane, the view binds that plane's camera and switches the old one off.
		TeleportWorld c = world.Place("pp_plane_special", new Vector3(300, 0, 2000), 180f, "live");
		// Relinks by hand: b loses its connection, and a and c point at each other.
		b.m_nview.GetZDO().SetConnection(ZDOExtraData.ConnectionType.Portal, ZDOID.None);
		a.m_nview.GetZDO().SetConnection(ZDOExtraData.ConnectionType.Portal, c.m_nview.GetZDO().m_uid);
		c.m_nview.GetZDO().SetConnection(ZDOExtraData.ConnectionType.Portal, a.m_nview.GetZDO().m_uid);
		Loop.Run(1.1f);
		Assert.Same(texture, View(c).GetComponentInChildren<Camera>(true).targetTexture);
		// The old camera is disabled, so only c's camera draws into a's texture.
		Assert.False(camera.enabled);
	});

	[Fact]
	public void ACaptureHandsTheCameraBackToTheLiveViewItDrawsInto() => WithSpecial(c =>
	{
		c.EnableLivePortal = true;
		c.LivePortalResolution = 64;
		c.ImagePortalResolution = 64;
	}, () =>
	{
		using var world = new GameWorld();
		TeleportWorld a = world.Place("pp_plane_special", new Vector3(500, 0, 0), 0f, "both");
		TeleportWorld b = world.Place("pp_plane_special", new Vector3(500, 0, 1000), 180f, "both");
		Stand(world, a, 5f, 0f);
		var texture = Assert.IsType<RenderTexture>(Shown(a));
		// With both modes on, the link starts b's capture; then the image view is turned off, so a's live view binds b's camera.
		Assert.True(Loop.RunUntil(() => GameWorld.Linked(a, b), 10f));
		// One step after linking lets b's capture begin before the image view is turned off.
		Loop.Step();
		Portal.GetPortalConfig("pp_plane_special").EnableImagePortal = false;
		// After the capture finishes, the live view must again gain one frame per step, showing
		// that the capture handed the camera back.
		Assert.True(Loop.RunUntil(() => Snapshots(b) != null, 30f));
		uint frames = texture.updateCount;
		for (int i = 0; i < 10; i++) Loop.Step();
		Assert.Equal(frames + 10, texture.updateCount);
	});

	[Fact]
	public void AnUnlinkedPlaneCapturesAndShowsNothingAndABrokenCacheIsReported() => WithSpecial(c => c.ImagePortalResolution = 64, () =>
	{
		using (var world = new GameWorld())
		{
			TeleportWorld alone = world.Place("pp_plane_special", new Vector3(400, 0, 0), 0f, "alone");
			Stand(world, alone, 5f, 0f);
			// After 15 seconds with no partner there are no snapshots, no cache file and no
			// visible view.
			Loop.Run(15f);
			Assert.Null(Snapshots(alone));
			Assert.False(File.Exists(CacheFile(alone)));
			Assert.False(View(alone).activeSelf);
		}

		string broken = Path.Combine(Host.ConfigFolder, "Cache", "Broken");
		Directory.CreateDirectory(broken);
		// A .bin file that is not gzip, inside Cache, must make Initialize log the load warning.
		// The folder is deleted in finally so later initialisations never read it.
		File.WriteAllText(Path.Combine(broken, "x.bin"), "not gzip");
		try
		{
			int before = Warnings();
			Core.Cache.Initialize();
			Assert.True(Host.Until(() => Warnings() > before));
		}
		finally
		{
			Directory.Delete(broken, true);
		}
	});
}
