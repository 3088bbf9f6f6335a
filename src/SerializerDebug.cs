using System;

/// <summary>
/// Names a section of the save while it is serialized; errors from the stream mention it.
/// </summary>
public struct SerializerDebug : IDisposable
{
	private readonly Serializer serializer;
	private readonly string previous;

	public SerializerDebug(Serializer serializer, string name)
	{
		this.serializer = serializer;
		previous = serializer.Scope;
		serializer.Scope = previous != null ? previous + "/" + name : name;
	}

	public void Dispose()
	{
		if (serializer != null)
			serializer.Scope = previous;
	}
}
