using System;
using System.Buffers.Binary;
using System.Text;

/// <summary>
/// One save routine both reads and writes through this: each Serialize call writes the value
/// (SerialWriter) or replaces it with the value read (SerialReader). Little-endian, fixed sizes;
/// Serialize(ref x) and SerializeInline(x) give the same bytes.
/// </summary>
public abstract class Serializer
{
	/// <summary>
	/// Format version; the save routine stores it first and a reader takes it from the data.
	/// </summary>
	public int Version { get; set; }

	public abstract bool IsReading { get; }
	public bool IsWriting { get { return !IsReading; } }

	/// <summary>
	/// Name of the innermost SerializerDebug scope, for error messages.
	/// </summary>
	internal string Scope;

	private readonly byte[] buffer = new byte[8];

	/// <summary>
	/// Writes the first count bytes of data, or fills them from the stream (throwing when it ends).
	/// </summary>
	protected abstract void Transfer(byte[] data, int count);

	#region Primitives
	public bool Serialize(ref byte value)
	{
		buffer[0] = value;
		Transfer(buffer, 1);
		value = buffer[0];
		return IsReading;
	}

	public bool Serialize(ref short value)
	{
		BinaryPrimitives.WriteInt16LittleEndian(buffer, value);
		Transfer(buffer, 2);
		value = BinaryPrimitives.ReadInt16LittleEndian(buffer);
		return IsReading;
	}

	public bool Serialize(ref ushort value)
	{
		BinaryPrimitives.WriteUInt16LittleEndian(buffer, value);
		Transfer(buffer, 2);
		value = BinaryPrimitives.ReadUInt16LittleEndian(buffer);
		return IsReading;
	}

	public bool Serialize(ref int value)
	{
		BinaryPrimitives.WriteInt32LittleEndian(buffer, value);
		Transfer(buffer, 4);
		value = BinaryPrimitives.ReadInt32LittleEndian(buffer);
		return IsReading;
	}

	public bool Serialize(ref uint value)
	{
		BinaryPrimitives.WriteUInt32LittleEndian(buffer, value);
		Transfer(buffer, 4);
		value = BinaryPrimitives.ReadUInt32LittleEndian(buffer);
		return IsReading;
	}

	public bool Serialize(ref float value)
	{
		BinaryPrimitives.WriteSingleLittleEndian(buffer, value);
		Transfer(buffer, 4);
		value = BinaryPrimitives.ReadSingleLittleEndian(buffer);
		return IsReading;
	}

	public bool Serialize(ref double value)
	{
		BinaryPrimitives.WriteDoubleLittleEndian(buffer, value);
		Transfer(buffer, 8);
		value = BinaryPrimitives.ReadDoubleLittleEndian(buffer);
		return IsReading;
	}

	/// <summary>
	/// UTF-8 bytes after a ushort holding length + 1 (0 for null).
	/// </summary>
	public bool Serialize(ref string value)
	{
		byte[] bytes = IsWriting && value != null ? Encoding.UTF8.GetBytes(value) : null;
		if (bytes != null && bytes.Length >= ushort.MaxValue)
			throw new ArgumentException("String too long to save (" + bytes.Length + " bytes)");
		ushort length = (ushort)(bytes != null ? bytes.Length + 1 : 0);
		Serialize(ref length);
		if (IsReading)
		{
			if (length == 0)
			{
				value = null;
				return true;
			}
			bytes = new byte[length - 1];
		}
		if (bytes != null)
			Transfer(bytes, bytes.Length);
		if (IsReading)
			value = Encoding.UTF8.GetString(bytes);
		return IsReading;
	}
	#endregion

	#region Inline
	public byte SerializeInline(byte value)
	{
		Serialize(ref value);
		return value;
	}

	public short SerializeInline(short value)
	{
		Serialize(ref value);
		return value;
	}

	public ushort SerializeInline(ushort value)
	{
		Serialize(ref value);
		return value;
	}

	public float SerializeInline(float value)
	{
		Serialize(ref value);
		return value;
	}
	#endregion

	#region Low quality
	static readonly DateTime LQEpoch = new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc);

	/// <summary>
	/// Whole seconds since 2000 (UTC) in an int; MinValue and MaxValue are kept as markers and
	/// dates outside 1932..2068 are clamped.
	/// </summary>
	public void SerializeLQ(ref DateTime value)
	{
		int secs = 0;
		if (IsWriting)
		{
			if (value == DateTime.MinValue) secs = int.MinValue;
			else if (value == DateTime.MaxValue) secs = int.MaxValue;
			else
			{
				double d = Math.Floor((value.ToUniversalTime() - LQEpoch).TotalSeconds);
				secs = (int)Math.Max(int.MinValue + 1, Math.Min(int.MaxValue - 1, d));
			}
		}
		Serialize(ref secs);
		if (IsReading)
			value = secs == int.MinValue ? DateTime.MinValue : secs == int.MaxValue ? DateTime.MaxValue : LQEpoch.AddSeconds(secs);
	}

	/// <summary>
	/// Seconds in a float (about 7 significant digits).
	/// </summary>
	public void SerializeLQ(ref TimeSpan value)
	{
		float secs = (float)value.TotalSeconds;
		Serialize(ref secs);
		if (IsReading)
		{
			if (float.IsNaN(secs))
				throw new FormatException("Corrupt time span in save data" + ScopeSuffix());
			value = secs >= TimeSpan.MaxValue.TotalSeconds ? TimeSpan.MaxValue :
					secs <= TimeSpan.MinValue.TotalSeconds ? TimeSpan.MinValue :
					TimeSpan.FromSeconds(secs);
		}
	}

	/// <summary>
	/// Exactly one byte: the value clamped to 0..255.
	/// </summary>
	public void SerializeLQB(ref int value)
	{
		byte b = (byte)Math.Max(0, Math.Min(255, value));
		Serialize(ref b);
		if (IsReading)
			value = b;
	}
	#endregion

	protected string ScopeSuffix()
	{
		return Scope != null ? " (in " + Scope + ")" : string.Empty;
	}
}
