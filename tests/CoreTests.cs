/*
 * Round-trips each serializer call the save uses through one shared routine, then checks Number's
 * arithmetic, ordering and text, and the time texts shown on screen. Pass makes the same calls
 * against a SerialWriter and then a SerialReader, so the reader takes the bytes in the order the
 * writer produced them. The fields hold the values written, and a second instance receives the
 * values read.
 */
using System;
using System.IO;
using Xunit;

/// <summary>The core types the save and the screens rest on: the serializer, Number and time texts.</summary>
public class CoreTests
{
	/// <summary>
	/// Values sit near type limits and signs: ui is above int.MaxValue, text has a non-ASCII
	/// letter, none is null, and lqb is above what one byte holds.
	/// </summary>
	byte b = 200; short s = -1234; ushort us = 65000; int i = -123456789; uint ui = 4000000000u;
	float f = 1.25f; string text = "Hôtel"; string none = null; int lqb = 300;
	DateTime when = new DateTime(2024, 5, 6, 7, 8, 9, DateTimeKind.Utc);
	TimeSpan span = TimeSpan.FromSeconds(5400);
	/// <summary>
	/// huge is 3 times 10^400, far past double's range, so it comes back equal only if Number keeps
	/// magnitudes beyond double.
	/// </summary>
	Number small = new Number(-1.5), huge = Number.Pow10(400) * 3;

	/// <summary>The save's routine: one pass both writes and reads, as Game.Serialize does.</summary>
	void Pass(Serializer sz)
	{
		sz.Serialize(ref b); sz.Serialize(ref s); sz.Serialize(ref us); sz.Serialize(ref i); sz.Serialize(ref ui);
		sz.Serialize(ref f); sz.Serialize(ref text); sz.Serialize(ref none);
		b = sz.SerializeInline(b); s = sz.SerializeInline(s); us = sz.SerializeInline(us); f = sz.SerializeInline(f);
		sz.SerializeLQ(ref when); sz.SerializeLQ(ref span); sz.SerializeLQB(ref lqb);
		Number.Serialize(sz, ref small); Number.Serialize(sz, ref huge);
	}

	[Fact]
	public void SerializerReadsBackWhatItWroteAndThrowsOnTruncatedData()
	{
		var stream = new MemoryStream();
		Pass(new SerialWriter(stream));
		var data = stream.ToArray();

		// Every field starts different from what was written, text and none included, so each
		// equality below shows the reader overwrote it, null included.
		var read = new CoreTests { b = 0, s = 0, us = 0, i = 0, ui = 0, f = 0, text = "x", none = "y", lqb = 0,
			when = default(DateTime), span = TimeSpan.Zero, small = Number.Zero, huge = Number.Zero };
		read.Pass(new SerialReader(new MemoryStream(data)));
		Assert.Equal((b, s, us, i, ui, f, text, none), (read.b, read.s, read.us, read.i, read.ui, read.f, read.text, read.none));
		Assert.Equal(when, read.when);
		Assert.Equal(span, read.span);
		Assert.Equal(255, read.lqb); // one byte, clamped
		Assert.True(read.small == small && read.huge == huge);

		// The same bytes less the last one: the reader runs out on the final field and must throw
		// rather than return a partial value.
		var cut = new MemoryStream(data, 0, data.Length - 1);
		Assert.Throws<EndOfStreamException>(() => new CoreTests().Pass(new SerialReader(cut)));
	}

	[Fact]
	public void NumberArithmeticComparisonAndFormattingAcrossMagnitudes()
	{
		Number big = Number.Pow10(400);
		Assert.True((Number)2 + 3 == 5 && (Number)10 - 4 == Number.Six && (Number)6 * 7 == 42 && (Number)1 / 4 == 0.25);
		Assert.True(-Number.One == Number.NegativeOne && Number.Abs(-big) == big && Number.Floor(2.7) == Number.Two);
		// big + 1 == big because adding 1 to 10^400 is lost at that magnitude, and big's ValueD is
		// infinite because 10^400 exceeds double.
		Assert.True(big * big == Number.Pow10(800) && big / Number.Pow10(399) == Number.Ten && big + 1 == big);
		Assert.True(Number.Pow(2, 10) == 1024 && Number.Pow(10, 500) == Number.Pow10(500));
		Assert.True(double.IsPositiveInfinity(big.ValueD));

		// The array runs from -10^400 up through zero and double.MaxValue to 2 times 10^400. Each
		// neighbouring pair is checked with <, > and != so that comparisons agree where double
		// overflows.
		Number[] ascending = { -big, Number.NegativeOne, default(Number), Number.Half, Number.OneQuintillion, double.MaxValue, big, big * 2 };
		for (int k = 1; k < ascending.Length; k++)
			Assert.True(ascending[k - 1] < ascending[k] && ascending[k] > ascending[k - 1] && ascending[k - 1] != ascending[k], "at " + k);
		Assert.True(Number.Max(big, Number.One) == big && Number.Min(-big, Number.Zero) == -big);

		Assert.Equal("1234", new Number(1234).ToString(4));
		Assert.Equal("2.3", new Number(2.345).ToString(2, true));
		// At 4 digits, 1234567 rounds to 1.235e6. StringifyValue below writes millions with a
		// suffix but writes 1.23456e18 with an exponent.
		Assert.Equal("1.235e6", new Number(1234567).ToString(4, false));
		Assert.Equal("3e400", huge.ToString(4, false));
		Assert.Equal("-1.5", small.ToString());
		Assert.Equal("1.23m", UIGame.StringifyValue(new Number(1234567)));
		Assert.Equal("1.235e18", UIGame.StringifyValue(new Number(1.23456e18)));
	}

	[Fact]
	public void StringifyTimeShowsTheLargestUnits()
	{
		Assert.Equal("0s", UIGame.StringifyTime(TimeSpan.Zero));
		Assert.Equal("7s", UIGame.StringifyTime(TimeSpan.FromSeconds(7)));
		Assert.Equal("5m 03s", UIGame.StringifyTime(TimeSpan.FromSeconds(303)));
		Assert.Equal("3h 05m", UIGame.StringifyTime(new TimeSpan(3, 5, 7)));
		Assert.Equal("2d 3h", UIGame.StringifyTime(new TimeSpan(2, 3, 0, 0)));
		// With NormalSecondsPlus the units are written out in full, and hours, minutes and seconds
		// all show.
		Assert.Equal("1 hours 02 minutes 03 seconds", UIGame.StringifyTime(new TimeSpan(1, 2, 3), UIGame.TimeFormat.NormalSecondsPlus));
		Assert.Equal("--", UIGame.StringifyTime(TimeSpan.MaxValue));
	}
}
