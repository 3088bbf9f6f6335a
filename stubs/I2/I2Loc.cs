// Stand-in for the I2 Localization plug-in: src/ only imports its namespace I2.Loc and calls
// nothing, so it holds one placeholder type whose name no src file uses.
namespace I2.Loc
{
	internal static class I2LocNamespace
	{
	}
}
