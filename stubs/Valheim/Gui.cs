// Stand-in for the game Valheim: its screens (message HUD, HUD, console, chat, inventory, menu,
// text input, store, map) and its audio manager, with the visibility the host sets.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.Audio;

public class MessageHud : MonoBehaviour
{
	public enum MessageType { TopLeft = 1, Center = 2 }
	public static MessageHud instance;
	/// <summary>Every message shown, in order.</summary>
	public readonly List<(MessageType type, string text)> m_shown = new();

	private void Awake() => instance = this;
	/// <summary>
	/// Only records type and text in m_shown and ignores amount and icon; the game's MessageHud
	/// draws the message on screen.
	/// </summary>
	public void ShowMessage(MessageType type, string text, int amount = 0, Sprite icon = null) => m_shown.Add((type, text));
}

public class Hud : MonoBehaviour
{
	public static Hud instance;
	private void Awake() => instance = this;
}

public class AudioMan : MonoBehaviour
{
	public static AudioMan instance;
	public AudioMixer m_masterMixer;

	[MethodImpl(MethodImplOptions.NoInlining)]
	public void Awake() => instance = this;
}

public class Console : MonoBehaviour
{
	public static Console instance;
	public bool m_visible;
	private void Awake() => instance = this;
	public static bool IsVisible() => instance && instance.m_visible;
}

public class Chat : MonoBehaviour
{
	public static Chat instance;
	public bool m_focused;
	private void Awake() => instance = this;
	public bool HasFocus() => m_focused;
}

public class InventoryGui : MonoBehaviour
{
	public static InventoryGui instance;
	public bool m_visible;
	public Container m_currentContainer;
	private void Awake() => instance = this;
	public static bool IsVisible() => instance && instance.m_visible;

	public void Show(Container container)
	{
		m_currentContainer = container;
		m_visible = true;
	}

	public void Hide()
	{
		m_currentContainer = null;
		m_visible = false;
	}
}

public class Menu : MonoBehaviour
{
	public static Menu instance;
	public bool m_visible;
	private void Awake() => instance = this;
	public static bool IsVisible() => instance && instance.m_visible;
}

public class TextInput : MonoBehaviour
{
	public static TextInput instance;
	public bool m_visible;
	public TextReceiver m_queuedSign;
	private void Awake() => instance = this;
	public static bool IsVisible() => instance && instance.m_visible;

	/// <summary>
	/// topic and charLimit are ignored here; the game's TextInput shows the topic and caps the
	/// input at charLimit.
	/// </summary>
	public void RequestText(TextReceiver sign, string topic, int charLimit)
	{
		m_queuedSign = sign;
		m_visible = true;
	}
}

public class StoreGui : MonoBehaviour
{
	public static StoreGui instance;
	public bool m_visible;
	private void Awake() => instance = this;
	public static bool IsVisible() => instance && instance.m_visible;
}

public class Minimap : MonoBehaviour
{
	public static Minimap instance;
	public bool m_largeOpen;
	private void Awake() => instance = this;
	public static bool IsOpen() => instance && instance.m_largeOpen;
}
