/*
 * Makes YAML reading and writing independent of the machine's culture for float, double, decimal
 * and int values, and reloads the portal and piece configs when a new game session first spawns
 * the player. YamlHelper builds serializers and deserializers with all four converters, so text
 * written by one reads back through the other. The Reload patch also starts a delay, after which
 * PlayerHasSpawned turns true for other code to read.
 */
using System.Collections;
using HarmonyLib;
using YamlDotNet.Core;
using YamlDotNet.Core.Events;
using YamlDotNet.Serialization;
using System.Globalization;
using System;
using JetBrains.Annotations;
using UnityEngine;

namespace PortalPlane.YAML.Utils;

/// <summary>
/// Each converter reads an empty scalar as null for the nullable type and as zero otherwise, and
/// writes null as an empty plain scalar, so a nullable value round-trips as null.
/// </summary>
public class InvariantFloatConverter : IYamlTypeConverter
{
	public bool Accepts(Type type) => type == typeof(float) || type == typeof(float?);

	public object ReadYaml(IParser parser, Type type, ObjectDeserializer rootDeserializer)
	{
		Scalar? scalar = parser.Consume<Scalar>();
		if (string.IsNullOrEmpty(scalar.Value)) return type == typeof(float?) ? null : 0f;
		if (float.TryParse(scalar.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out float result))
			return result;

		// NumberStyles.Float allows no thousands separator, so "1,5" fails the first parse;
		// swapping the comma gives "1.5", which reads as 1.5.
		string normalized = scalar.Value.Replace(',', '.');
		if (float.TryParse(normalized, NumberStyles.Float, CultureInfo.InvariantCulture, out result))
			return result;

		// Text that still fails, such as "abc", becomes null or zero instead of raising an error.
		if (type == typeof(float?)) return null;
		return 0f;
	}

	public void WriteYaml(IEmitter emitter, object? value, Type type, ObjectSerializer serializer)
	{
		if (value == null)
		{
			emitter.Emit(new Scalar(null, null, "", ScalarStyle.Plain, true, false));
		}
		else
		{
			var floatValue = (float)value;
			// Invariant culture always writes a dot as the decimal point, so 1.5 is written as
			// "1.5" whatever the system locale.
			emitter.Emit(new Scalar(null, null, floatValue.ToString(CultureInfo.InvariantCulture), ScalarStyle.Plain, true, false));
		}
	}
}

/// <summary>
/// Works like the float converter, comma fallback included, for double and double?.
/// </summary>
public class InvariantDoubleConverter : IYamlTypeConverter
{
	public bool Accepts(Type type) => type == typeof(double) || type == typeof(double?);

	public object ReadYaml(IParser parser, Type type, ObjectDeserializer rootDeserializer)
	{
		Scalar? scalar = parser.Consume<Scalar>();
		if (string.IsNullOrEmpty(scalar.Value)) return type == typeof(double?) ? null : 0d;
		if (double.TryParse(scalar.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out double result))
			return result;

		string normalized = scalar.Value.Replace(',', '.');
		if (double.TryParse(normalized, NumberStyles.Float, CultureInfo.InvariantCulture, out result))
			return result;

		if (type == typeof(double?)) return null;
		return 0d;
	}

	public void WriteYaml(IEmitter emitter, object? value, Type type, ObjectSerializer serializer)
	{
		if (value == null)
		{
			emitter.Emit(new Scalar(null, null, "", ScalarStyle.Plain, true, false));
		}
		else
		{
			var doubleValue = (double)value;
			emitter.Emit(new Scalar(null, null, doubleValue.ToString(CultureInfo.InvariantCulture), ScalarStyle.Plain, true, false));
		}
	}
}

public class InvariantDecimalConverter : IYamlTypeConverter
{
	public bool Accepts(Type type) => type == typeof(decimal) || type == typeof(decimal?);

	public object ReadYaml(IParser parser, Type type, ObjectDeserializer rootDeserializer)
	{
		Scalar? scalar = parser.Consume<Scalar>();
		if (string.IsNullOrEmpty(scalar.Value)) return type == typeof(decimal?) ? null : decimal.Zero;
		if (decimal.TryParse(scalar.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out decimal result))
			return result;

		string normalized = scalar.Value.Replace(',', '.');
		if (decimal.TryParse(normalized, NumberStyles.Float, CultureInfo.InvariantCulture, out result))
			return result;

		if (type == typeof(decimal?)) return null;
		return decimal.Zero;
	}

	public void WriteYaml(IEmitter emitter, object? value, Type type, ObjectSerializer serializer)
	{
		if (value == null)
		{
			emitter.Emit(new Scalar(null, null, "", ScalarStyle.Plain, true, false));
		}
		else
		{
			var decimalValue = (decimal)value;
			emitter.Emit(new Scalar(null, null, decimalValue.ToString(CultureInfo.InvariantCulture), ScalarStyle.Plain, true, false));
		}
	}
}

public class InvariantIntConverter : IYamlTypeConverter
{
	public bool Accepts(Type type) => type == typeof(int) || type == typeof(int?);

	public object ReadYaml(IParser parser, Type type, ObjectDeserializer rootDeserializer)
	{
		Scalar? scalar = parser.Consume<Scalar>();
		if (string.IsNullOrEmpty(scalar.Value)) return type == typeof(int?) ? null : 0;
		if (int.TryParse(scalar.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out int result))
			return result;

		// Text that is not a plain integer goes through float, and the cast truncates toward zero:
		// "2,7" becomes 2.7 and then 2, and "-2.5" becomes -2.
		string normalized = scalar.Value.Replace(',', '.');
		if (float.TryParse(normalized, NumberStyles.Float, CultureInfo.InvariantCulture, out float floatResult))
			return (int)floatResult;

		if (type == typeof(int?)) return null;
		return 0;
	}

	public void WriteYaml(IEmitter emitter, object? value, Type type, ObjectSerializer serializer)
	{
		if (value == null)
		{
			emitter.Emit(new Scalar(null, null, "", ScalarStyle.Plain, true, false));
		}
		else
		{
			var intValue = (int)value;
			emitter.Emit(new Scalar(null, null, intValue.ToString(CultureInfo.InvariantCulture), ScalarStyle.Plain, true, false));
		}
	}
}

public static class YamlHelper
{
	/// <summary>
	/// Callers that build their own serializer or deserializer without these converters lose the
	/// culture-independent number handling.
	/// </summary>
	public static SerializerBuilder CreateSerializerBuilder() =>
		new SerializerBuilder()
			.WithTypeConverter(new InvariantFloatConverter())
			.WithTypeConverter(new InvariantDoubleConverter())
			.WithTypeConverter(new InvariantDecimalConverter())
			.WithTypeConverter(new InvariantIntConverter());

	public static DeserializerBuilder CreateDeserializerBuilder() =>
		new DeserializerBuilder()
			.WithTypeConverter(new InvariantFloatConverter())
			.WithTypeConverter(new InvariantDoubleConverter())
			.WithTypeConverter(new InvariantDecimalConverter())
			.WithTypeConverter(new InvariantIntConverter());

	/// <summary>
	/// A free-text value as a single-quoted scalar, so "#", ": " and quotes in it read back as
	/// written; null stays empty.
	/// </summary>
	public static string Quote(string value) => value == null ? "" : "'" + value.Replace("'", "''") + "'";
}

/// <summary>
/// Harmony postfix on Game.RequestRespawn; VeryLow priority places it after higher-priority
/// postfixes on the same method.
/// </summary>
[HarmonyPatch(typeof(Game), nameof(Game.RequestRespawn))]
[HarmonyPriority(Priority.VeryLow)]
public static class Reload
{
	/// <summary>
	/// False at startup, and false again from each first spawn until DelayedEnableMessages
	/// finishes.
	/// </summary>
	public static bool PlayerHasSpawned { get; private set; } = false;
	
	[UsedImplicitly]
	private static void Postfix(bool ___m_firstSpawn)
	{
		if (___m_firstSpawn)
		{
			// A new session waits its own five seconds, so the flag of the last one is cleared.
			PlayerHasSpawned = false;
			// Deferred configs for Portal and Piece are applied before either ReloadAndApply call,
			// and in both steps Portal comes before Piece.
			Portal.ApplyDeferredConfigs();
			Piece.ApplyDeferredConfigs();
		
			Portal.ReloadAndApply(); 
			Piece.ReloadAndApply();
			
			// The coroutine runs on Game.instance, so if that object is destroyed or deactivated
			// before the delay ends, the flag stays false.
			Game.instance.StartCoroutine(DelayedEnableMessages());
		}
	}
	
	private static IEnumerator DelayedEnableMessages()
	{
		yield return new WaitForSeconds(5f);
		PlayerHasSpawned = true;
	}
}
