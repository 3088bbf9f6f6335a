using System.IO;

/// <summary>
/// Writes a save straight into a stream (no buffering, so the stream is complete at once).
/// </summary>
public class SerialWriter : Serializer
{
	private readonly Stream stream;

	public SerialWriter(Stream stream)
	{
		this.stream = stream;
	}

	public override bool IsReading { get { return false; } }

	protected override void Transfer(byte[] data, int count)
	{
		stream.Write(data, 0, count);
	}
}
