/*
 * Shows a full-screen loading overlay with a random image or video while the local player makes a
 * distant teleport. The TeleportTo postfix reads the nearest portal's config and, unless its mode
 * is "Vanilla", builds the overlay once and runs ShowLoadingScreen as a coroutine on the player.
 * That coroutine loads media, fades the overlay in, waits for the teleport to end and any minimum
 * duration, then fades out and stops video. The overlay, its parts and the last chosen file are
 * static and shared across teleports.
 */
using System;
using System.Collections;
using System.Linq;
using System.IO;
using System.Reflection;
using BepInEx;
using HarmonyLib;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

namespace PortalPlane.Patches;

[HarmonyPatch(typeof(Player))]
public static class Loading
{
    private static GameObject? _overlay;
    private static CanvasGroup? _canvasGroup;
    private static RawImage? _mediaImage;
    private static VideoPlayer? _videoPlayer;
    /// <summary>
    /// Full path of the file shown last time, so the next pick avoids repeating it when there is a
    /// choice.
    /// </summary>
    private static string? _lastMedia;
    /// <summary>
    /// Cached after the first lookup; stays null if the type can't be resolved, and images are then
    /// skipped.
    /// </summary>
    private static MethodInfo? _loadImageMethod;
	private static Coroutine? _activeCoroutine;

	private static readonly string[] ImageFormats = { ".png", ".jpg", ".jpeg" };
	private static readonly string[] VideoFormats = { ".mp4", ".webm", ".mov", ".avi" };

    private static string BaseFolder => Path.Combine(Paths.ConfigPath, "WelriDor", "PortalPlane", "Media");
    private static string ImageFolder => Path.Combine(BaseFolder, "Images");
    private static string VideoFolder => Path.Combine(BaseFolder, "Videos");

	[UsedImplicitly]
	[HarmonyPostfix]
    [HarmonyPatch(nameof(Player.TeleportTo))]
    static void OnTeleportStart(Player __instance, Vector3 pos, Quaternion rot, bool distantTeleport)
    {
        // Only the local player's long-range teleports get an overlay; short hops return before
        // any config lookup.
        if (__instance != Player.m_localPlayer) return;
        if (!distantTeleport) return;

        string portalName = GetNearestPortalName(__instance);
        var config = YAML.Portal.GetPortalConfig(portalName);
        
        // A missing config means "Vanilla" with no minimum, which returns just below and leaves
        // the game's own screen.
        string mode = config?.LoadingScreenMode ?? "Vanilla";
		float minDuration = config?.LoadingScreenMinDuration ?? 0f;

		if (mode == "Vanilla") return;

		EnsureOverlay();

		// Stop any existing coroutine if we're re-teleporting fast (unlikely but safe)
		if (_activeCoroutine != null)
		{
			__instance.StopCoroutine(_activeCoroutine);
		}
		
		// The coroutine runs on the player component, so it ends if that player object is
		// destroyed.
		_activeCoroutine = __instance.StartCoroutine(ShowLoadingScreen(__instance, mode, minDuration));
    }

    private static IEnumerator ShowLoadingScreen(Player player, string mode, float minDuration)
	{
		LoadMedia(mode);
		
		// Fade In
		yield return FadeIn(0.5f);

		// The clock starts after the fade-in, so the half-second fade does not count toward
		// minDuration.
		float startTime = Time.time;

		// Wait for teleport to actually complete
		while (player.IsTeleporting())
		{
			yield return null;
		}

		// Minimum Duration Logic
		if (minDuration > 0f)
		{
			// Example: minDuration 3 and a teleport that ends 1.2 s after the fade-in gives a
			// further realtime wait of 1.8 s.
			float elapsed = Time.time - startTime;
			if (elapsed < minDuration)
			{
				yield return new WaitForSecondsRealtime(minDuration - elapsed);
			}
		}

		yield return FadeOut(0.5f);
		_activeCoroutine = null;
    }

    private static IEnumerator FadeIn(float duration)
    {
        if (_canvasGroup == null) yield break;
        _canvasGroup.alpha = 0f;
        
        float t = 0f;
        while (t < duration)
        {
            // Unscaled time keeps the fade moving even when the game's time scale is zero or
            // slowed.
            t += Time.unscaledDeltaTime;
            // SmoothStep clamps t/duration to 0..1, and the alpha is pinned to exactly 1 after the
            // loop.
            _canvasGroup.alpha = Mathf.SmoothStep(0f, 1f, t / duration);
            yield return null;
        }
        _canvasGroup.alpha = 1f;
    }

    private static IEnumerator FadeOut(float duration)
    {
        if (_canvasGroup == null) yield break;
        
        float t = 0f;
        // Starting from the current alpha avoids a jump if the fade-in was cut short.
        float startAlpha = _canvasGroup.alpha; // Should be 1.0 usually
        
        while (t < duration)
        {
            t += Time.unscaledDeltaTime;
            _canvasGroup.alpha = Mathf.SmoothStep(startAlpha, 0f, t / duration);
            yield return null;
        }
        _canvasGroup.alpha = 0f;
        
        // Cleanup
        StopMedia();
    }

    private static void EnsureOverlay()
    {
        // Built once and reused; DontDestroyOnLoad keeps it across scene loads.
        if (_overlay != null) return;

        _overlay = new GameObject("PortalPlane_LoadingOverlay");
        UnityEngine.Object.DontDestroyOnLoad(_overlay);
        
        var canvas = _overlay.AddComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        // The high sorting order draws it above screen-space canvases with lower orders.
        canvas.sortingOrder = 32000;

        _overlay.AddComponent<CanvasScaler>();
        _overlay.AddComponent<GraphicRaycaster>();
        
        _canvasGroup = _overlay.AddComponent<CanvasGroup>();
        _canvasGroup.alpha = 0f;
        // Raycasts pass through, so the overlay never takes mouse input.
        _canvasGroup.blocksRaycasts = false;
        _canvasGroup.interactable = false;

        var imgBgObj = new GameObject("Background");
        imgBgObj.transform.SetParent(_overlay.transform, false);
        var bgImg = imgBgObj.AddComponent<Image>();
        bgImg.color = Color.black;
        var bgRt = imgBgObj.GetComponent<RectTransform>();
        bgRt.anchorMin = Vector2.zero; bgRt.anchorMax = Vector2.one;
        // Stretch anchors with zero offsets make the layer fill the whole screen.
        bgRt.offsetMin = Vector2.zero; bgRt.offsetMax = Vector2.zero;

        var mediaObj = new GameObject("Media");
        mediaObj.transform.SetParent(_overlay.transform, false);
        _mediaImage = mediaObj.AddComponent<RawImage>();
        // Fully transparent until media loads, so only the black background shows.
        _mediaImage.color = new Color(1, 1, 1, 0);
        var mediaRt = mediaObj.GetComponent<RectTransform>();
        mediaRt.anchorMin = Vector2.zero; mediaRt.anchorMax = Vector2.one;
        mediaRt.offsetMin = Vector2.zero; mediaRt.offsetMax = Vector2.zero;

        _videoPlayer = _overlay.AddComponent<VideoPlayer>();
        _videoPlayer.playOnAwake = false;
        _videoPlayer.isLooping = true;
        // APIOnly renders to the player's own texture, which OnVideoPrepared puts on the RawImage.
        _videoPlayer.renderMode = VideoRenderMode.APIOnly;
        _videoPlayer.audioOutputMode = VideoAudioOutputMode.None;
        // Prepare is asynchronous; playback and display wait for this callback.
        _videoPlayer.prepareCompleted += OnVideoPrepared;
    }

    private static void OnVideoPrepared(VideoPlayer source)
    {
        source.Play();
        if (_mediaImage != null && source.texture != null)
        {
            _mediaImage.texture = source.texture;
            _mediaImage.color = Color.white;
        }
    }

    private static void LoadMedia(string mode)
    {
        // Any mode other than "Videos" reads the Images folder.
        string folder = mode == "Videos" ? VideoFolder : ImageFolder;
		string[] allowedFormats = mode == "Videos" ? VideoFormats : ImageFormats;

        if (!Directory.Exists(folder))
        {
            // A missing folder is created, and this teleport shows only the black background.
            Directory.CreateDirectory(folder);
            ClearMedia();
            return;
        }

		string[] files = Directory.GetFiles(folder)
			.Where(f => allowedFormats.Contains(Path.GetExtension(f).ToLower()))
			.ToArray();

        if (files.Length == 0)
        {
            ClearMedia();
            return;
        }

        string selectedFile;

        if (files.Length == 1)
        {
            selectedFile = files[0];
        }
        else
        {
            // Example: with files a, b and c and b shown last, the pick is between a and c; the
            // fallback covers a pool left empty.
            string[] pool = files.Where(f => f != _lastMedia).ToArray();
			if (pool.Length == 0) pool = files;

            selectedFile = pool[UnityEngine.Random.Range(0, pool.Length)];
        }

        _lastMedia = selectedFile;
        string ext = Path.GetExtension(selectedFile).ToLower();

        if (VideoFormats.Contains(ext))
        {
            if (_videoPlayer == null) return;
            _videoPlayer.Stop();
            _videoPlayer.url = "file:///" + selectedFile.Replace("\\", "/");
            _videoPlayer.Prepare();
        }
        else if (ImageFormats.Contains(ext))
        {
            // Stops a video from an earlier load so it does not keep playing behind the image.
            StopMedia();
            if (_mediaImage == null) return;

            if (_loadImageMethod == null)
            {
                // Resolved by assembly-qualified name; if that module is not loaded the type is
                // null and images are skipped.
                var type = Type.GetType("UnityEngine.ImageConversion, UnityEngine.ImageConversionModule");
                _loadImageMethod = type?.GetMethod("LoadImage",
                    new Type[] { typeof(Texture2D), typeof(byte[]) });
            }

            if (_loadImageMethod == null) return;

            byte[] fileData = File.ReadAllBytes(selectedFile);
            // The 2x2 size is only initial; LoadImage resizes the texture to the decoded image.
            var tex = new Texture2D(2, 2);
            _loadImageMethod.Invoke(null, new object[] { tex, fileData });
            
            // The image loaded for the last teleport is destroyed, so decoded textures don't pile up.
            if (_mediaImage.texture is Texture2D previous) UnityEngine.Object.Destroy(previous);
            _mediaImage.texture = tex;
            _mediaImage.color = Color.white;
        }
    }

    private static void StopMedia()
    {
        if (_videoPlayer != null && _videoPlayer.isPlaying)
        {
            _videoPlayer.Stop();
        }
    }

    private static void ClearMedia()
    {
        // Clears and hides the media layer, leaving just the black background.
        StopMedia();
        if (_mediaImage != null)
        {
            _mediaImage.texture = null;
            _mediaImage.color = new Color(1,1,1,0);
        }
    }

    private static string GetNearestPortalName(Player player)
    {
        // Scans every portal in the scene at teleport start; with none found the name falls back
        // to "portal_wood".
        var portals = UnityEngine.Object.FindObjectsByType<TeleportWorld>(FindObjectsSortMode.None);
        TeleportWorld? closest = null;
        float minDst = float.MaxValue;

        foreach (var p in portals)
        {
            float d = Vector3.Distance(player.transform.position, p.transform.position);
            if (d < minDst)
            {
                minDst = d;
                closest = p;
            }
        }
        // The object's name is returned as it stands.
        return closest?.gameObject.name ?? "portal_wood";
    }
}
