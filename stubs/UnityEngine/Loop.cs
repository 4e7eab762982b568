// Stand-in for the Unity engine (UnityEngine): MonoBehaviour messages, coroutines, Time and the
// frame loop. The engine owns the loop; a host (the example, the tests) advances it with
// Loop.Step or Loop.Run.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class YieldInstruction { }

	public class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;
		public WaitForSeconds(float seconds) => this.seconds = seconds;
	}

	public class WaitForSecondsRealtime : YieldInstruction
	{
		internal readonly float seconds;
		public WaitForSecondsRealtime(float time) => seconds = time;
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal readonly MonoBehaviour owner;
		internal readonly Stack<IEnumerator> stack = new();
		internal Func<bool> waitUntil;
		internal bool finished;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine)
		{
			this.owner = owner;
			stack.Push(routine);
		}

		/// <summary>Runs the routine until its next yield that has to wait.</summary>
		internal void Advance()
		{
			while (!finished)
			{
				if (waitUntil != null)
				{
					if (!waitUntil()) return;
					waitUntil = null;
				}
				IEnumerator top = stack.Peek();
				if (!top.MoveNext())
				{
					stack.Pop();
					if (stack.Count == 0) finished = true;
					continue;
				}
				switch (top.Current)
				{
					case null:
						waitUntil = NextFrame();
						return;
					case WaitForSeconds w:
						float until = Time.time + w.seconds;
						waitUntil = () => Time.time >= until;
						return;
					case WaitForSecondsRealtime w:
						float realUntil = Time.realtimeSinceStartup + w.seconds;
						waitUntil = () => Time.realtimeSinceStartup >= realUntil;
						return;
					case Coroutine other:
						waitUntil = () => other.finished;
						break;
					case IEnumerator nested:
						stack.Push(nested);
						break;
					default:
						waitUntil = NextFrame();
						return;
				}
			}
		}

		private static Func<bool> NextFrame()
		{
			int frame = Time.frameCount;
			return () => Time.frameCount > frame;
		}
	}

	public class MonoBehaviour : Behaviour
	{
		internal static readonly List<MonoBehaviour> Live = new();
		private static readonly Dictionary<(Type, string), MethodInfo> messages = new();
		internal readonly List<Coroutine> coroutines = new();
		private readonly List<(string method, float next, float repeat)> invokes = new();
		private bool awoken;

		internal override void Wake()
		{
			if (awoken) return;
			awoken = true;
			Live.Add(this);
			SendMessage("Awake");
		}

		internal override void Dispose()
		{
			if (awoken) SendMessage("OnDestroy");
			Live.Remove(this);
			coroutines.Clear();
			base.Dispose();
		}

		internal void SendMessage(string method)
		{
			MethodInfo info = Find(GetType(), method);
			if (info == null) return;
			try { info.Invoke(this, null); }
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
		}

		private static MethodInfo Find(Type type, string method)
		{
			if (messages.TryGetValue((type, method), out MethodInfo info)) return info;
			for (Type t = type; t != null && info == null; t = t.BaseType)
				info = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
			return messages[(type, method)] = info;
		}

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			var coroutine = new Coroutine(this, routine);
			coroutines.Add(coroutine);
			coroutine.Advance();
			return coroutine;
		}

		public void StopCoroutine(Coroutine routine)
		{
			if (routine == null) return;
			routine.finished = true;
			coroutines.Remove(routine);
		}

		public void InvokeRepeating(string methodName, float time, float repeatRate) => invokes.Add((methodName, Time.time + time, repeatRate));

		internal void RunInvokes()
		{
			for (int i = 0; i < invokes.Count; i++)
			{
				var (method, next, repeat) = invokes[i];
				if (Time.time < next) continue;
				invokes[i] = (method, next + Math.Max(repeat, 0.0001f), repeat);
				SendMessage(method);
				if (destroyed) return;
			}
		}

		internal void RunCoroutines()
		{
			foreach (Coroutine c in coroutines.ToArray())
			{
				if (c.finished) { coroutines.Remove(c); continue; }
				c.Advance();
				if (c.finished) coroutines.Remove(c);
			}
		}

	}

	public static class Time
	{
		public static float time { get; internal set; }
		public static float deltaTime { get; internal set; } = 0.02f;
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static float unscaledDeltaTime { get; internal set; } = 0.02f;
		public static float unscaledTime { get; internal set; }
		public static float realtimeSinceStartup { get; internal set; }
		public static float timeScale { get; set; } = 1f;
		public static int frameCount { get; internal set; }
	}

	/// <summary>
	/// The engine's frame loop. Each step runs FixedUpdate, Update, invokes and coroutines, then
	/// LateUpdate, on every awake behaviour that is active and enabled, and then renders every
	/// enabled camera on an active object that has a target texture.
	/// </summary>
	public static class Loop
	{
		public static void Step(float deltaTime = 0.02f)
		{
			Time.unscaledDeltaTime = deltaTime;
			Time.deltaTime = deltaTime * Time.timeScale;
			// FixedUpdate runs exactly once per step here, and fixedDeltaTime is overwritten with
			// the frame's delta. Unity runs FixedUpdate zero or more times per frame at its fixed
			// rate and does not change fixedDeltaTime.
			Time.fixedDeltaTime = Time.deltaTime;
			Time.time += Time.deltaTime;
			Time.unscaledTime += deltaTime;
			// realtimeSinceStartup advances by the step's delta, not by the wall clock as in
			// Unity. WaitForSecondsRealtime therefore follows the stepped time.
			Time.realtimeSinceStartup += deltaTime;
			Time.frameCount++;

			Each(b => b.SendMessage("FixedUpdate"));
			Each(b => b.SendMessage("Update"));
			Each(b => b.RunInvokes());
			Video.VideoPlayer.TickAll();
			// Coroutines of an inactive object are skipped here and resume when it becomes active
			// again. Unity stops them when the GameObject is deactivated. They still run while
			// only the behaviour is disabled, as in Unity.
			foreach (MonoBehaviour b in MonoBehaviour.Live.ToArray())
				if (!b.destroyed && b.gameObject.activeInHierarchy) b.RunCoroutines();
			Each(b => b.SendMessage("LateUpdate"));
			foreach (Camera c in Camera.All.ToArray())
				if (c && c.isActiveAndEnabled && c.targetTexture != null) c.Render();
			Input.EndFrame();
		}

		/// <summary>Runs frames until the given seconds of game time have passed.</summary>
		public static void Run(float seconds, float deltaTime = 0.02f)
		{
			float end = Time.time + seconds;
			while (Time.time < end - deltaTime * 0.5f) Step(deltaTime);
		}

		/// <summary>Runs frames until the condition holds or the seconds run out; says whether it held.</summary>
		public static bool RunUntil(Func<bool> condition, float seconds, float deltaTime = 0.02f)
		{
			float end = Time.time + seconds;
			while (!condition())
			{
				if (Time.time >= end) return false;
				Step(deltaTime);
			}
			return true;
		}

		private static void Each(Action<MonoBehaviour> action)
		{
			foreach (MonoBehaviour b in MonoBehaviour.Live.ToArray())
				if (!b.destroyed && b.isActiveAndEnabled) action(b);
		}
	}
}
