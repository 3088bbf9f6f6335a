/// <summary>
/// A triangular bump registered on a Water heightmap: peak Amplitude at Position, reaching zero
/// Spread samples away (Water.CreateObstruction).
/// </summary>
public struct WaterObstruction
{
	public Water Water;
	public float Amplitude;
	public float Position;
	public float Spread;
}
