// Stand-in for Unity's UnityEngine.Social: the active social platform's local user. Until a platform
// is activated (PlayGamesPlatform.Activate) it is a local user that never signs in.
using UnityEngine.SocialPlatforms;

namespace UnityEngine
{
	public static class Social
	{
		static readonly ILocalUser noPlatformUser = new SignedOutUser();

		internal static ILocalUser activeLocalUser;

		public static ILocalUser localUser
		{
			get { return activeLocalUser ?? noPlatformUser; }
		}

		class SignedOutUser : ILocalUser
		{
			public bool authenticated { get { return false; } }
			public string userName { get { return string.Empty; } }
		}
	}
}
