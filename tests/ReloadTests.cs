/*
 * Checks the number converters of YamlHelper's builders. When reading, a comma counts as the
 * decimal separator, ints truncate, and empty or unreadable scalars give null for nullable types
 * and 0 for plain ones. When writing, numbers use invariant formatting under a German culture and
 * a null round-trips as null.
 */
using System;
using PortalPlane.YAML.Utils;
using Xunit;
using YamlDotNet.Serialization;

namespace PortalPlane.Tests;

/// <summary>The invariant number converters of YAML/Utils/Reload.cs.</summary>
public class ReloadTests
{
	/// <summary>
	/// Nullable and plain properties sit side by side, so the same bad input shows both outcomes.
	/// </summary>
	private class Numbers
	{
		public float? F { get; set; }
		public float G { get; set; }
		public double? D { get; set; }
		public decimal? M { get; set; }
		public int? I { get; set; }
		public int J { get; set; }
	}

	private static Numbers Read(string yaml) => YamlHelper.CreateDeserializerBuilder().Build().Deserialize<Numbers>(yaml);

	[Fact]
	public void CommaDecimalsReadAsDecimalsAndIntsTruncate()
	{
		// J uses a dot and a minus: -2.7 truncates toward zero to -2, not -3. I's "2,7" gives 2.
		Numbers n = Read("F: 1,5\nD: 2,25\nM: 3,75\nI: 2,7\nJ: -2.7\n");
		Assert.Equal(1.5f, n.F);
		Assert.Equal(2.25, n.D);
		Assert.Equal(3.75m, n.M);
		Assert.Equal(2, n.I);
		Assert.Equal(-2, n.J);
	}

	[Fact]
	public void EmptyAndUnreadableScalarsGiveNullOrZero()
	{
		Numbers n = Read("F: ''\nG: abc\nD: x\nM: ''\nI: nope\nJ: ''\n");
		Assert.Null(n.F);
		Assert.Equal(0f, n.G);
		Assert.Null(n.D);
		Assert.Null(n.M);
		Assert.Null(n.I);
		Assert.Equal(0, n.J);
	}

	[Fact]
	public void WritesInvariantAndNullAsEmpty()
	{
		var previous = System.Globalization.CultureInfo.CurrentCulture;
		// de-DE would write 2.5 as "2,5", so finding "2.5" shows the writer ignores the current
		// culture. The culture is restored in finally for other tests.
		System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
		try
		{
			string yaml = YamlHelper.CreateSerializerBuilder().Build().Serialize(new Numbers { F = 2.5f, G = 0.25f, D = null, M = 1.5m, I = 3 });
			Assert.Contains("F: 2.5", yaml);
			Assert.Contains("G: 0.25", yaml);
			Assert.Contains("M: 1.5", yaml);
			Numbers back = Read(yaml);
			Assert.Equal(2.5f, back.F);
			Assert.Null(back.D);
		}
		finally
		{
			System.Globalization.CultureInfo.CurrentCulture = previous;
		}
	}
}
