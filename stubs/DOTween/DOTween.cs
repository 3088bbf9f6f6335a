// Stand-in for the DOTween tweening plug-in: src/ only imports its namespaces (DG.Tweening,
// DG.Tweening.Core, DG.Tweening.Plugins.Core.PathCore) and calls nothing, so each holds one
// placeholder type whose name no src file uses.
namespace DG.Tweening
{
	internal static class DOTweenNamespace
	{
	}
}

namespace DG.Tweening.Core
{
	internal static class DOTweenCoreNamespace
	{
	}
}

namespace DG.Tweening.Plugins.Core.PathCore
{
	internal static class DOTweenPathCoreNamespace
	{
	}
}
