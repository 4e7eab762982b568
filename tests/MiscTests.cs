/*
 * Checks four separate behaviours of the loaded plug-in. The placement ghost of the fire plane
 * keeps its particle systems on layer 0, active and playing, while its View is hidden. Open
 * screens wipe the player's controls, and the inventory wipes only the combat ones. An AudioMan
 * that wakes routes bundled sounds to the first "SFX" mixer group, and the log sink drops lines
 * naming a platform user id. Each test calls Host.Start first, and tests that build a GameWorld
 * dispose it through using.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PortalPlane.Example;
using UnityEngine;
using UnityEngine.Audio;
using Xunit;

namespace PortalPlane.Tests;

/// <summary>Placement ghost effects, input blocking behind open screens, sound routing and the log filter.</summary>
public class MiscTests
{
	/// <summary>
	/// Parents the new object without keeping its world position (false), so it sits at the
	/// parent's local origin.
	/// </summary>
	private static GameObject Child(GameObject parent, string name, params Type[] components)
	{
		var child = new GameObject(name, components);
		child.transform.SetParent(parent.transform, false);
		return child;
	}

	[Fact]
	public void PlaneGhostShowsItsParticlesHidesItsViewAndStaysActive()
	{
		Host.Start();
		using var world = new GameWorld();
		PieceTable hammer = world.Db.GetItemPrefab("Hammer").GetComponent<ItemDrop>().m_itemData.m_shared.m_buildPieces;
		GameObject prefab = hammer.m_pieces.First(p => p.name == "pp_plane_fire_vfx");
		// The bundle's art is missing: the piece gets a View, its Camera and two particle systems, one inactive on layer 8.
		if (global::Utils.FindChild(prefab.transform, "View") == null)
		{
			// The nested call builds View with a MeshRenderer and a Camera child beneath it, which
			// matches the lookups at the end of the test.
			Child(Child(prefab, "View", typeof(MeshRenderer)), "Camera", typeof(Camera));
			Child(prefab, "Sparks", typeof(ParticleSystem));
			GameObject smoke = Child(prefab, "Smoke", typeof(ParticleSystem));
			// The smoke system starts on layer 8 and inactive, so the ghost must reset both before
			// the layer-0 and activeSelf checks below can pass.
			smoke.layer = 8;
			smoke.SetActive(false);
		}
		// Selecting the prefab by index makes SetPlaceMode build the ghost from it.
		hammer.m_selectedPiece = hammer.m_pieces.IndexOf(prefab);
		world.Player.SetPlaceMode(hammer);

		GameObject ghost = world.Player.m_placementGhost;
		// includeInactive is true, so a system left inactive is still counted and fails the
		// Assert.All instead of being skipped.
		ParticleSystem[] systems = ghost.GetComponentsInChildren<ParticleSystem>(true);
		Assert.Equal(2, systems.Length);
		Assert.All(systems, s => Assert.True(s.gameObject.layer == 0 && s.gameObject.activeSelf && s.emission.enabled && s.isPlaying));
		Transform view = global::Utils.FindChild(ghost.transform, "View");
		Assert.False(view.GetComponent<MeshRenderer>().enabled);
		Assert.False(view.Find("Camera").gameObject.activeSelf);

		// Deactivating the ghost has no effect, because activeSelf stays true. A freshly added
		// child still deactivates, so only the ghost itself is held active.
		ghost.SetActive(false);
		Assert.True(ghost.activeSelf);
		GameObject other = Child(ghost, "Other");
		other.SetActive(false);
		Assert.False(other.activeSelf);
	}

	[Fact]
	public void OpenScreensTakeMovementAndActionsButTheInventoryOnlyActions()
	{
		Host.Start();
		using var world = new GameWorld();
		Player player = world.Player;
		// Sends forward movement with the run, jump, attack, block and crouch flags set, so the
		// asserts after it show which inputs survived.
		void Controls() => player.SetControls(Vector3.forward, true, true, true, false, true, true, true, true, true, true);
		var blocking = new Action<bool>[]
		{
			v => global::Console.instance.m_visible = v, v => Chat.instance.m_focused = v, v => Menu.instance.m_visible = v,
			v => TextInput.instance.m_visible = v, v => StoreGui.instance.m_visible = v, v => Minimap.instance.m_largeOpen = v,
		};
		// Each screen is opened, controls are sent, and the screen is closed before asserting. The
		// zeroed state therefore comes from input recorded while it was open, and the next
		// iteration starts with no screen open.
		foreach (Action<bool> open in blocking)
		{
			open(true);
			Controls();
			open(false);
			Assert.Equal(Vector3.zero, player.m_moveDir);
			Assert.False(player.m_run || player.m_autoRun || player.m_jump);
			Assert.False(player.m_attack || player.m_attackHold || player.m_secondaryAttack || player.m_blocking || player.m_blockHold || player.m_crouch);
		}

		// The inventory is the exception: movement, run, autorun and jump get through, while
		// attack, block and crouch are cleared.
		InventoryGui.instance.m_visible = true;
		Controls();
		Assert.Equal(Vector3.forward, player.m_moveDir);
		Assert.True(player.m_run && player.m_autoRun && player.m_jump);
		Assert.False(player.m_attack || player.m_attackHold || player.m_secondaryAttack || player.m_blocking || player.m_blockHold || player.m_crouch);

		// With the inventory closed, attack and crouch come back, so the clearing above came from
		// the inventory being open.
		InventoryGui.instance.m_visible = false;
		Controls();
		Assert.True(player.m_attack && player.m_crouch);
	}

	[Fact]
	public void BundleSoundsGoToTheFirstSfxGroupWhenAudioManWakes()
	{
		Host.Start();
		// Reuses the effect's AudioSource or adds one, then clears its group, so any group found
		// later was set by a wake.
		AudioSource source = Registration.Effect.BuildWoodSFX.GetComponent<AudioSource>() ?? Registration.Effect.BuildWoodSFX.AddComponent<AudioSource>();
		source.outputAudioMixerGroup = null;

		// The object is built inactive, so m_masterMixer is assigned before AudioMan's Awake runs
		// on SetActive(true). Destroying it afterwards keeps two AudioMan objects from lingering
		// between calls.
		void Wake(AudioMixer mixer)
		{
			var go = new GameObject("_AudioMan");
			go.SetActive(false);
			go.AddComponent<AudioMan>().m_masterMixer = mixer;
			go.SetActive(true);
			UnityEngine.Object.Destroy(go);
		}

		Wake(new AudioMixer("Master", "Music", "GUI"));
		Assert.Null(source.outputAudioMixerGroup);

		// Two groups start with "SFX", and the source must get element 0 of FindMatchingGroups,
		// the plain "SFX" group.
		var withSfx = new AudioMixer("Master", "Music", "SFX", "SFX_Ambient");
		Wake(withSfx);
		Assert.Same(withSfx.FindMatchingGroups("SFX")[0], source.outputAudioMixerGroup);
		Assert.Equal("SFX", source.outputAudioMixerGroup.name);
	}

	[Fact]
	public void LogDropsPlatformUserIdLines()
	{
		Host.Start();
		var lines = new List<string>();
		// The previous sink is saved and put back in finally, so later tests keep logging even if
		// Log throws.
		Action<string> sink = Debug.Sink;
		Debug.Sink = lines.Add;
		try
		{
			Debug.Log("PlatformUserID 42");
			Debug.Log("hello");
		}
		finally
		{
			Debug.Sink = sink;
		}
		Assert.Equal(new[] { "hello" }, lines);
	}
}
