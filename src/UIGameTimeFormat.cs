using System;
using System.Text;

/// <summary>
/// The time-formatting half of UIGame: which units StringifyTime prints and how each is written.
/// </summary>
public partial class UIGame
{
	/// <summary>
	/// Takes this unit's whole count out of remainder (except for Never, whose time is left to the
	/// smaller units) and says whether the unit is printed: Always; Optional when the count is not
	/// zero; OptionalPlus also once a larger unit is printed. firstBig records the first printed
	/// index.
	/// </summary>
	static bool ShouldShow(UIGame.TimeFormat.ItemVis vis, ref TimeSpan remainder, long unitTicks, int index, ref int firstBig)
	{
		if (vis == UIGame.TimeFormat.ItemVis.Never)
			return false;

		long count = remainder.Ticks / unitTicks;
		remainder = new TimeSpan(remainder.Ticks - count * unitTicks);

		bool show;
		switch (vis)
		{
			case UIGame.TimeFormat.ItemVis.Always: show = true; break;
			case UIGame.TimeFormat.ItemVis.OptionalPlus: show = count != 0 || firstBig >= 0; break;
			default: show = count != 0; break;
		}
		if (show && firstBig < 0)
			firstBig = index;
		return show;
	}

	/// <summary>
	/// Appends this unit's whole count of time (taking it out of time) and its label, after the
	/// separator when something was printed before. The digit format (e.g. "00") pads only units
	/// that follow a larger one, so "1h 05m" but "5m 03s" and "7s".
	/// </summary>
	static void StringifyTime_Item(StringBuilder b, ref TimeSpan time, long unitTicks, UIGame.TimeFormat format, int index)
	{
		long count = time.Ticks / unitTicks;
		time = new TimeSpan(time.Ticks - count * unitTicks);

		UIGame.TimeFormat.StringFormat sf = UIGame.TimeFormat.StringFormats[index];
		if (b.Length > 0)
			b.Append(format.Separator);
		b.Append(b.Length > 0 ? count.ToString(sf.DigitFmt) : count.ToString());
		switch (format.LabelFormat)
		{
			case UIGame.TimeFormat.LabelFormats.Tiny: b.Append(sf.Tiny); break;
			case UIGame.TimeFormat.LabelFormats.Small: b.Append(sf.Short); break;
			default: b.Append(sf.Normal); break;
		}
	}
}
