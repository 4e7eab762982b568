// Stand-in for the Unity engine's UI, video and audio parts (UnityEngine, UnityEngine.UI,
// UnityEngine.Video, UnityEngine.Audio): the state their callers set and read back.
using System;
using System.IO;
using System.Linq;

namespace UnityEngine
{
	public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

	public class Canvas : Behaviour
	{
		public RenderMode renderMode { get; set; }
		public int sortingOrder { get; set; }
	}

	public class CanvasGroup : Behaviour
	{
		public float alpha { get; set; } = 1f;
		public bool blocksRaycasts { get; set; } = true;
		public bool interactable { get; set; } = true;
	}
}

namespace UnityEngine.UI
{
	public class CanvasScaler : MonoBehaviour { }
	public class GraphicRaycaster : MonoBehaviour { }

	public class Graphic : MonoBehaviour
	{
		public Color color { get; set; } = Color.white;
	}

	public class Image : Graphic { }

	public class RawImage : Graphic
	{
		public Texture texture { get; set; }
	}
}

namespace UnityEngine
{
	public class Sprite : Object { }
}

namespace UnityEngine.Video
{
	public enum VideoRenderMode { CameraFarPlane, CameraNearPlane, RenderTexture, MaterialOverride, APIOnly }
	public enum VideoAudioOutputMode { None, AudioSource, Direct, APIOnly }

	/// <summary>
	/// Plays a clip from a file URL. Decoding is a plain stand-in: Prepare checks the file and, on
	/// the next frame, makes the output texture and raises prepareCompleted.
	/// </summary>
	public class VideoPlayer : Behaviour
	{
		public delegate void EventHandler(VideoPlayer source);
		public event EventHandler prepareCompleted;
		private bool preparing;

		public bool playOnAwake { get; set; } = true;
		public bool isLooping { get; set; }
		public VideoRenderMode renderMode { get; set; }
		public VideoAudioOutputMode audioOutputMode { get; set; }
		public string url { get; set; } = "";
		public bool isPrepared { get; private set; }
		public bool isPlaying { get; private set; }
		public Texture texture { get; private set; }

		public void Prepare()
		{
			isPrepared = false;
			preparing = File.Exists(LocalPath());
		}

		private string LocalPath() => url.StartsWith("file:///") ? url.Substring("file:///".Length) : url;

		internal override void Attach(GameObject go)
		{
			base.Attach(go);
			Updater.Add(this);
		}

		internal override void Dispose()
		{
			Updater.Remove(this);
			base.Dispose();
		}

		internal void Tick()
		{
			if (!preparing) return;
			preparing = false;
			isPrepared = true;
			texture = new RenderTexture(640, 360, 0) { name = Path.GetFileName(LocalPath()) };
			prepareCompleted?.Invoke(this);
		}

		public void Play() => isPlaying = isPrepared || File.Exists(LocalPath());

		public void Stop()
		{
			isPlaying = false;
			isPrepared = false;
			preparing = false;
			texture = null;
		}

		private static readonly System.Collections.Generic.List<VideoPlayer> Updater = new();
		internal static void TickAll()
		{
			foreach (VideoPlayer player in Updater.ToArray())
				if (player && player.isActiveAndEnabled) player.Tick();
		}
	}
}

namespace UnityEngine.Audio
{
	public class AudioMixerGroup : Object
	{
		public AudioMixer audioMixer { get; internal set; }
	}

	public class AudioMixer : Object
	{
		private readonly AudioMixerGroup[] groups;

		/// <summary>A mixer with groups of the given names, in that order.</summary>
		public AudioMixer(string name, params string[] groupNames)
		{
			this.name = name;
			groups = groupNames.Select(n => new AudioMixerGroup { name = n, audioMixer = this }).ToArray();
		}

		/// <summary>Groups whose name contains the sub-path, in the mixer's order.</summary>
		public AudioMixerGroup[] FindMatchingGroups(string subPath) =>
			groups.Where(g => g.name.IndexOf(subPath, StringComparison.OrdinalIgnoreCase) >= 0).ToArray();
	}
}
