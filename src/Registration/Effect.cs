/*
 * Loads the plugin's sound and visual effect prefabs from an asset bundle and keeps each returned
 * GameObject in a static property for other code to read. RegisterAll loads the sounds first and
 * the visuals second, passing the same bundle name to every PiecePrefabManager.RegisterPrefab
 * call. Until RegisterAll has run, every property still holds null despite its non-nullable type,
 * so readers must come after registration.
 */
using UnityEngine;

namespace PortalPlane.Registration;

public static class Effect
{
	/// <summary>
	/// Sounds come per material: wood, stone and metal each have build, hit and destroyed variants,
	/// while the cultivator has only a build sound.
	/// </summary>
	public static GameObject BuildCultivatorSFX { get; private set; } = null!;
	public static GameObject BuildWoodSFX { get; private set; } = null!;
	public static GameObject WoodHitSFX { get; private set; } = null!;
	public static GameObject WoodDestroyedSFX { get; private set; } = null!;
	public static GameObject BuildStoneSFX { get; private set; } = null!;
	public static GameObject StoneHitSFX { get; private set; } = null!;
	public static GameObject StoneDestroyedSFX { get; private set; } = null!;
	public static GameObject BuildMetalSFX { get; private set; } = null!;
	public static GameObject MetalHitSFX { get; private set; } = null!;
	public static GameObject MetalDestroyedSFX { get; private set; } = null!;
	
	/// <summary>
	/// Visuals cover only hit and destroyed per material, so there is no build visual to pair with
	/// the build sounds.
	/// </summary>
	public static GameObject WoodHitVFX { get; private set; } = null!;
	public static GameObject WoodDestroyedVFX { get; private set; } = null!;
	public static GameObject StoneHitVFX { get; private set; } = null!;
	public static GameObject StoneDestroyedVFX { get; private set; } = null!;
	public static GameObject MetalHitVFX { get; private set; } = null!;
	public static GameObject MetalDestroyedVFX { get; private set; } = null!;
	/// <summary>
	/// The two portal-connected effects are separate prefabs, loaded from the same bundle as the
	/// rest.
	/// </summary>
	public static GameObject PortalPlaneConnectedCustomFX { get; private set; } = null!;
	public static GameObject PortalPlaneConnectedVanillaFX { get; private set; } = null!;

	public static void RegisterAll(string bundleName)
	{
		RegisterSFX(bundleName);
		RegisterVFX(bundleName);
	}
	
	private static void RegisterSFX(string bundleName)
	{
		// Sound asset names follow the pattern sfx_pp_ plus material plus event, so a renamed
		// asset in the bundle needs its string changed here.
		BuildCultivatorSFX = PieceManager.PiecePrefabManager.RegisterPrefab(bundleName, "sfx_pp_cultivator_build");
		BuildWoodSFX = PieceManager.PiecePrefabManager.RegisterPrefab(bundleName, "sfx_pp_wood_build");
		WoodHitSFX = PieceManager.PiecePrefabManager.RegisterPrefab(bundleName, "sfx_pp_wood_hit");
		WoodDestroyedSFX = PieceManager.PiecePrefabManager.RegisterPrefab(bundleName, "sfx_pp_wood_destroyed");
		
		BuildStoneSFX = PieceManager.PiecePrefabManager.RegisterPrefab(bundleName, "sfx_pp_stone_build");
		StoneHitSFX = PieceManager.PiecePrefabManager.RegisterPrefab(bundleName, "sfx_pp_stone_hit");
		StoneDestroyedSFX = PieceManager.PiecePrefabManager.RegisterPrefab(bundleName, "sfx_pp_stone_destroyed");
		
		BuildMetalSFX = PieceManager.PiecePrefabManager.RegisterPrefab(bundleName, "sfx_pp_metal_build");
		MetalHitSFX = PieceManager.PiecePrefabManager.RegisterPrefab(bundleName, "sfx_pp_metal_hit");
		MetalDestroyedSFX = PieceManager.PiecePrefabManager.RegisterPrefab(bundleName, "sfx_pp_metal_destroyed");
	}
	
	private static void RegisterVFX(string bundleName)
	{
		// Visual asset names use the fx_pp_ prefix instead of sfx_pp_, with the same material and
		// event order.
		WoodHitVFX = PieceManager.PiecePrefabManager.RegisterPrefab(bundleName, "fx_pp_wood_hit");
		WoodDestroyedVFX = PieceManager.PiecePrefabManager.RegisterPrefab(bundleName, "fx_pp_wood_destroyed");
		StoneHitVFX = PieceManager.PiecePrefabManager.RegisterPrefab(bundleName, "fx_pp_stone_hit");
		StoneDestroyedVFX = PieceManager.PiecePrefabManager.RegisterPrefab(bundleName, "fx_pp_stone_destroyed");
		MetalHitVFX = PieceManager.PiecePrefabManager.RegisterPrefab(bundleName, "fx_pp_metal_hit");
		MetalDestroyedVFX = PieceManager.PiecePrefabManager.RegisterPrefab(bundleName, "fx_pp_metal_destroyed");
		
		PortalPlaneConnectedCustomFX = PieceManager.PiecePrefabManager.RegisterPrefab(bundleName, "fx_pp_portal_connected_custom");
		PortalPlaneConnectedVanillaFX = PieceManager.PiecePrefabManager.RegisterPrefab(bundleName, "fx_pp_portal_connected_vanilla");
	}
}
