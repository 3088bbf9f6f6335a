/// <summary>
/// Receives the resources an upgrade grants instead of them being added directly (Upgrade.Activate).
/// </summary>
public interface IUpgradeIntercept
{
	void Intercept(ResourceSet resource);
}
