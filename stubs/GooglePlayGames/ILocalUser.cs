// Stand-in for Unity's UnityEngine.SocialPlatforms.ILocalUser: the signed-in player of a social platform.
namespace UnityEngine.SocialPlatforms
{
	public interface ILocalUser
	{
		bool authenticated { get; }
		string userName { get; }
	}
}
