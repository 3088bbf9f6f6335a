using System.IO;

/// <summary>
/// Reads a save from a stream; a stream that ends early throws EndOfStreamException.
/// </summary>
public class SerialReader : Serializer
{
	private readonly Stream stream;

	public SerialReader(Stream stream)
	{
		this.stream = stream;
	}

	public override bool IsReading { get { return true; } }

	protected override void Transfer(byte[] data, int count)
	{
		int read = 0;
		while (read < count)
		{
			int n = stream.Read(data, read, count - read);
			if (n <= 0)
				throw new EndOfStreamException("Save data ended early at byte " + stream.Position + ScopeSuffix());
			read += n;
		}
	}
}
