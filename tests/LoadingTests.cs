/*
 * Drives the loading overlay shown during a teleport between two linked planes in Images, Videos
 * and Vanilla modes. Each test writes whatever media files it needs, teleports the player through
 * a plane and watches the overlay's CanvasGroup alpha fade in, hold and fade out while the loop
 * steps, reading the picture and background it shows.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PortalPlane.Example;
using PortalPlane.YAML;
using StbImageWriteSharp;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using Xunit;

namespace PortalPlane.Tests;

/// <summary>The loading screen shown while a portal teleport runs.</summary>
public class LoadingTests
{
	private static readonly string Media = Path.Combine(Host.ConfigFolder, "Media");
	private static GameObject Overlay => GameObject.Find("PortalPlane_LoadingOverlay");
	private static CanvasGroup Group => Overlay.GetComponent<CanvasGroup>();
	private static RawImage Picture => Overlay.transform.Find("Media").GetComponent<RawImage>();

	/// <summary>Runs the test with pp_plane_vertical's loading screen set (min duration 3), two planes linked and no Media folder; restores the settings.</summary>
	private static void WithLoading(string mode, Action<GameWorld, TeleportWorld, TeleportWorld> test)
	{
		if (Directory.Exists(Media)) Directory.Delete(Media, true);
		Host.WithPortalConfig("pp_plane_vertical", c => (c.LoadingScreenMode, c.LoadingScreenMinDuration) = (mode, 3f), () =>
		{
			using var world = new GameWorld();
			TeleportWorld a = world.Place("pp_plane_vertical", new Vector3(0, 0, 500), 0f, "loading");
			TeleportWorld b = world.Place("pp_plane_vertical", new Vector3(0, 0, 520), 180f, "loading");
			Assert.True(Loop.RunUntil(() => GameWorld.Linked(a, b), 10f));
			test(world, a, b);
		});
	}

	private static void Use(GameWorld world, TeleportWorld portal)
	{
		world.Player.transform.position = portal.transform.position;
		portal.Teleport(world.Player);
		Assert.True(world.Player.IsTeleporting());
	}

	[Fact]
	public void ImagesShowOneFileThenTheOtherForAtLeastTheMinimumDuration() => WithLoading("Images", (world, a, b) =>
	{
		string folder = Path.Combine(Media, "Images");
		Directory.CreateDirectory(folder);
		using (var png = File.Create(Path.Combine(folder, "wide.png")))
			new ImageWriter().WritePng(new byte[64 * 32 * 3], 64, 32, ColorComponents.RedGreenBlue, png);
		using (var jpg = File.Create(Path.Combine(folder, "small.jpg")))
			new ImageWriter().WriteJpg(new byte[16 * 16 * 3], 16, 16, ColorComponents.RedGreenBlue, jpg, 90);

		var sizes = new List<(int, int)>();
		var textures = new List<Texture>();
		foreach (TeleportWorld portal in new[] { a, b })
		{
			Use(world, portal);
			// Fading in must take no more than 0.55 s; then the picture must stay fully shown for
			// at least the 3 s minimum.
			Assert.True(Loop.RunUntil(() => Group.alpha == 1f, 0.55f));
			float shown = Time.time;
			textures.Add(Picture.texture);
			sizes.Add((Picture.texture.width, Picture.texture.height));
			Assert.True(Loop.RunUntil(() => Group.alpha < 1f, 10f));
			Assert.True(Time.time - shown >= 3f, $"shown {Time.time - shown} s");
			Assert.True(Loop.RunUntil(() => Group.alpha == 0f, 0.55f));
		}
		// Sorting by width makes the check independent of which file came first; seeing both sizes
		// means each teleport showed a different file.
		Assert.Equal(new[] { (16, 16), (64, 32) }, sizes.OrderBy(s => s.Item1));
		// The first teleport's image is destroyed once the second one's is shown.
		Assert.False(textures[0]);
		Assert.True(textures[1]);
	});

	[Fact]
	public void VideosPlayTheClipIntoThePicture() => WithLoading("Videos", (world, a, b) =>
	{
		string clip = Path.Combine(Media, "Videos", "clip.mp4");
		Directory.CreateDirectory(Path.GetDirectoryName(clip));
		// Sixteen zero bytes are enough here: the checks cover the URL, the playing state and that
		// the player's texture is the picture's.
		File.WriteAllBytes(clip, new byte[16]);

		Use(world, a);
		VideoPlayer video = Overlay.GetComponent<VideoPlayer>();
		Assert.True(Loop.RunUntil(() => video.isPlaying, 0.5f));
		Assert.True(video.url.StartsWith("file:///") && video.url.EndsWith("/Media/Videos/clip.mp4"), video.url);
		Assert.True(video.isPrepared);
		Assert.Same(video.texture, Picture.texture);
		Assert.True(Loop.RunUntil(() => Group.alpha == 0f, 10f));
		// One more frame after the fade-out lets the video stop.
		Loop.Step();
		Assert.False(video.isPlaying);
	});

	[Fact]
	public void WithoutMediaTheOverlayIsBlackAndVanillaShowsNone()
	{
		WithLoading("Images", (world, a, b) =>
		{
			Use(world, a);
			Assert.True(Loop.RunUntil(() => Group.alpha == 1f, 0.55f));
			// Images mode creates the missing Images folder and, finding no file, shows a
			// transparent picture on a black background.
			Assert.True(Directory.Exists(Path.Combine(Media, "Images")));
			Assert.Null(Picture.texture);
			Assert.Equal(0f, Picture.color.a);
			Assert.Equal(Color.black, Overlay.transform.Find("Background").GetComponent<UnityEngine.UI.Image>().color);
			Assert.True(Loop.RunUntil(() => Group.alpha == 0f, 10f));
		});
		WithLoading("Vanilla", (world, a, b) =>
		{
			Use(world, a);
			float most = 0f;
			// Steps until the teleport ends, keeping the highest alpha seen; Vanilla mode must
			// never raise it above 0.
			while (world.Player.IsTeleporting())
			{
				Loop.Step();
				most = Math.Max(most, Group.alpha);
			}
			Assert.Equal(0f, most);
		});
	}
}
