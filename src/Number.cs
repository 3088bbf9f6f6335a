using System;
using System.Globalization;
using UnityEngine;

/// <summary>
/// Signed big number: a double mantissa times a power of ten. Below 1e300 the exponent stays 0
/// and the mantissa is the plain value (exact double arithmetic); from 1e300 up the mantissa is
/// normalised to [1, 10) and the exponent carries the magnitude. default(Number) is zero.
/// </summary>
[Serializable]
public struct Number
{
	const double PlainLimit = 1e300;
	const int PlainExponent = 300;

	[SerializeField] private double mantissa;
	[SerializeField] private int exponent;

	#region Constants
	public static readonly Number Zero = new Number(0);
	public static readonly Number One = new Number(1);
	public static readonly Number Two = new Number(2);
	public static readonly Number Six = new Number(6);
	public static readonly Number Ten = new Number(10);
	public static readonly Number Twenty = new Number(20);
	public static readonly Number TwentyFive = new Number(25);
	public static readonly Number Fifty = new Number(50);
	public static readonly Number Sixty = new Number(60);
	public static readonly Number OneHundred = new Number(100);
	public static readonly Number OneThousand = new Number(1000);
	public static readonly Number Half = new Number(0.5);
	public static readonly Number OneAndHalf = new Number(1.5);
	public static readonly Number OneP5 = new Number(1.05);
	public static readonly Number NegativeOne = new Number(-1);
	public static readonly Number OneQuintillion = new Number(1e18);
	#endregion

	public Number(double value)
	{
		this = Make(value, 0);
	}

	/// <summary>
	/// Approximation as a double; infinite past double's range.
	/// </summary>
	public double ValueD
	{
		get { return exponent == 0 ? mantissa : mantissa * Math.Pow(10, exponent); }
	}

	public bool IsZero()
	{
		return mantissa == 0;
	}

	#region Normalisation
	static double Pow10D(long e)
	{
		if (e < -400) return 0;
		if (e > 400) return double.PositiveInfinity;
		return Math.Pow(10, e);
	}

	/// <summary>
	/// Splits a finite non-zero value into a mantissa in [1, 10) and a power of ten.
	/// </summary>
	static void Split(double v, out double m, out long e)
	{
		e = (long)Math.Floor(Math.Log10(Math.Abs(v)));
		m = e < -290 ? (v * 1e100) / Math.Pow(10, e + 100) : v / Math.Pow(10, e);
		if (Math.Abs(m) >= 10) { m /= 10; e++; }
		else if (Math.Abs(m) < 1) { m *= 10; e--; }
	}

	/// <summary>
	/// Builds the canonical form of m * 10^e.
	/// </summary>
	static Number Make(double m, long e)
	{
		Number n;
		if (m == 0 || double.IsNaN(m) || double.IsInfinity(m))
		{
			// Zero is always +0 with exponent 0; NaN and infinity behave as in double.
			n.mantissa = m == 0 ? 0 : m;
			n.exponent = 0;
			return n;
		}
		if (e == 0 && Math.Abs(m) < PlainLimit)
		{
			n.mantissa = m;
			n.exponent = 0;
			return n;
		}
		double sm;
		long se;
		Split(m, out sm, out se);
		se += e;
		if (se < PlainExponent)
		{
			n.mantissa = sm * Pow10D(se);
			n.exponent = 0;
			return n;
		}
		if (se > int.MaxValue)
		{
			n.mantissa = m > 0 ? double.PositiveInfinity : double.NegativeInfinity;
			n.exponent = 0;
			return n;
		}
		n.mantissa = sm;
		n.exponent = (int)se;
		return n;
	}

	/// <summary>
	/// Mantissa in [1, 10) and power of ten of a finite non-zero number.
	/// </summary>
	void Normalised(out double m, out long e)
	{
		if (exponent != 0)
		{
			m = mantissa;
			e = exponent;
		}
		else
			Split(mantissa, out m, out e);
	}

	bool IsSpecial
	{
		get { return mantissa == 0 || double.IsNaN(mantissa) || double.IsInfinity(mantissa); }
	}
	#endregion

	#region Conversions
	public static implicit operator Number(int value) { return new Number(value); }
	public static implicit operator Number(float value) { return new Number(value); }
	public static implicit operator Number(double value) { return new Number(value); }
	public static explicit operator Number(long value) { return new Number(value); }
	#endregion

	#region Arithmetic
	public static Number operator -(Number a)
	{
		a.mantissa = a.mantissa == 0 ? 0 : -a.mantissa;
		return a;
	}

	public static Number operator +(Number a, Number b)
	{
		if (a.exponent == 0 && b.exponent == 0)
			return Make(a.mantissa + b.mantissa, 0);
		// Aligns both to the larger power of ten; the smaller part may vanish below precision.
		long e = Math.Max(a.exponent, b.exponent);
		return Make(a.mantissa * Pow10D(a.exponent - e) + b.mantissa * Pow10D(b.exponent - e), e);
	}

	public static Number operator -(Number a, Number b)
	{
		return a + (-b);
	}

	public static Number operator *(Number a, Number b)
	{
		if (a.exponent == 0 && b.exponent == 0)
		{
			double r = a.mantissa * b.mantissa;
			if (Math.Abs(r) < PlainLimit || a.IsSpecial || b.IsSpecial)
				return Make(r, 0);
		}
		if (a.mantissa == 0 || b.mantissa == 0)
			return Zero;
		double ma, mb;
		long ea, eb;
		a.Normalised(out ma, out ea);
		b.Normalised(out mb, out eb);
		return Make(ma * mb, ea + eb);
	}

	public static Number operator /(Number a, Number b)
	{
		if (a.exponent == 0 && b.exponent == 0)
		{
			double r = a.mantissa / b.mantissa;
			if (Math.Abs(r) < PlainLimit || a.IsSpecial || b.IsSpecial)
				return Make(r, 0);
		}
		if (b.IsSpecial || a.IsSpecial)
			return Make(a.ValueD / b.ValueD, 0);
		double ma, mb;
		long ea, eb;
		a.Normalised(out ma, out ea);
		b.Normalised(out mb, out eb);
		return Make(ma / mb, ea - eb);
	}
	#endregion

	#region Comparison
	static int Compare(Number a, Number b)
	{
		if (a.exponent == 0 && b.exponent == 0)
			return a.mantissa.CompareTo(b.mantissa);
		int sa = Math.Sign(a.mantissa), sb = Math.Sign(b.mantissa);
		if (sa != sb)
			return sa.CompareTo(sb);
		// Same sign, at least one past 1e300: the larger exponent has the larger magnitude.
		int mag = a.exponent != b.exponent ? a.exponent.CompareTo(b.exponent) : Math.Abs(a.mantissa).CompareTo(Math.Abs(b.mantissa));
		return sa * mag;
	}

	public static bool operator <(Number a, Number b)
	{
		if (a.exponent == 0 && b.exponent == 0) return a.mantissa < b.mantissa;
		return Compare(a, b) < 0;
	}

	public static bool operator >(Number a, Number b)
	{
		if (a.exponent == 0 && b.exponent == 0) return a.mantissa > b.mantissa;
		return Compare(a, b) > 0;
	}

	public static bool operator <=(Number a, Number b)
	{
		if (a.exponent == 0 && b.exponent == 0) return a.mantissa <= b.mantissa;
		return Compare(a, b) <= 0;
	}

	public static bool operator >=(Number a, Number b)
	{
		if (a.exponent == 0 && b.exponent == 0) return a.mantissa >= b.mantissa;
		return Compare(a, b) >= 0;
	}

	public static bool operator ==(Number a, Number b)
	{
		return a.exponent == b.exponent && a.mantissa == b.mantissa;
	}

	public static bool operator !=(Number a, Number b)
	{
		return !(a == b);
	}

	public override bool Equals(object obj)
	{
		return obj is Number && this == (Number)obj;
	}

	public override int GetHashCode()
	{
		return mantissa.GetHashCode() ^ (exponent * 397);
	}
	#endregion

	#region Functions
	public static Number Abs(Number n)
	{
		n.mantissa = Math.Abs(n.mantissa);
		return n;
	}

	public static Number Floor(Number n)
	{
		// Past 1e300 the mantissa's precision is far above the units, so the value is whole.
		if (n.exponent == 0)
			n.mantissa = Math.Floor(n.mantissa);
		return n;
	}

	public static Number Max(Number a, Number b)
	{
		return a >= b ? a : b;
	}

	public static Number Min(Number a, Number b)
	{
		return a <= b ? a : b;
	}

	public static Number Clamp01(Number n)
	{
		return n < Zero ? Zero : n > One ? One : n;
	}

	public static float Clamp01F(Number n)
	{
		return (float)Clamp01(n).mantissa;
	}

	public float Clamp01F()
	{
		return Clamp01F(this);
	}

	/// <summary>
	/// Linear interpolation with t clamped to [0, 1], as Mathf.Lerp.
	/// </summary>
	public static Number Lerp(Number a, Number b, float t)
	{
		return a + (b - a) * Mathf.Clamp01(t);
	}

	public static Number Pow(Number x, Number y)
	{
		double p = y.ValueD;
		if (x.exponent == 0)
		{
			double r = Math.Pow(x.mantissa, p);
			if (Math.Abs(r) < PlainLimit || double.IsNaN(r) || x.mantissa == 0)
				return Make(r, 0);
		}
		if (x.mantissa == 0)
			return Make(Math.Pow(0, p), 0);
		if (double.IsInfinity(p) || x.IsSpecial)
			return Make(Math.Pow(x.ValueD, p), 0);
		// A negative base keeps its sign only for odd whole powers.
		double sign = 1;
		if (x.mantissa < 0)
		{
			if (Math.Floor(p) != p) return Make(double.NaN, 0);
			sign = Math.IEEERemainder(p, 2) != 0 ? -1 : 1;
		}
		double m;
		long e;
		x.Normalised(out m, out e);
		double log = p * (Math.Log10(Math.Abs(m)) + e);
		if (log > int.MaxValue) return Make(sign * double.PositiveInfinity, 0);
		if (log < -400) return Zero;
		double le = Math.Floor(log);
		return Make(sign * Math.Pow(10, log - le), (long)le);
	}

	public static Number Pow10(int power)
	{
		return Make(1, power);
	}
	#endregion

	#region Formatting
	public override string ToString()
	{
		return ToString(4, true);
	}

	public string ToString(int digits)
	{
		return ToString(digits, false);
	}

	/// <summary>
	/// Below a million: the plain value, whole or (with fraction) to the given significant digits.
	/// From a million up: mantissa to the given significant digits and exponent, e.g. 1.234e18.
	/// </summary>
	public string ToString(int digits, bool fraction)
	{
		if (double.IsNaN(mantissa) || double.IsInfinity(mantissa))
			return mantissa.ToString(CultureInfo.InvariantCulture);
		if (mantissa == 0)
			return "0";
		digits = Math.Max(1, digits);
		if (exponent == 0 && Math.Abs(mantissa) < 1e6)
		{
			double v = mantissa;
			if (!fraction)
				return v.ToString("0", CultureInfo.InvariantCulture);
			int whole = (int)Math.Floor(Math.Log10(Math.Abs(v))) + 1;
			int decimals = Math.Min(15, Math.Max(0, digits - whole));
			return v.ToString(decimals > 0 ? "0." + new string('#', decimals) : "0", CultureInfo.InvariantCulture);
		}
		double m;
		long e;
		Normalised(out m, out e);
		m = Math.Round(m, digits - 1);
		if (Math.Abs(m) >= 10)
		{
			m /= 10;
			e++;
		}
		string fmt = digits > 1 ? "0." + new string('#', digits - 1) : "0";
		return m.ToString(fmt, CultureInfo.InvariantCulture) + "e" + e;
	}
	#endregion

	#region Serialization
	/// <summary>
	/// Stored as the mantissa (double) and the power of ten (int).
	/// </summary>
	public static void Serialize(Serializer serializer, ref Number value)
	{
		double m = value.mantissa;
		int e = value.exponent;
		serializer.Serialize(ref m);
		serializer.Serialize(ref e);
		if (serializer.IsReading)
			value = Make(m, e);
	}
	#endregion
}
