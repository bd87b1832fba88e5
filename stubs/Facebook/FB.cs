// Stand-in for the Facebook SDK for Unity (Facebook.Unity), a sign-in and social service that is
// not rebuilt: Init marks it initialized; FeedShare prints the post, hides and shows the game, and
// answers with a result built from that post. Nobody logs in here.
using System;
using System.Text.Json;

namespace Facebook.Unity {
	public interface IResult {
		bool Cancelled { get; }
		string Error { get; }
		string RawResult { get; }
	}

	class ShareResult : IResult {
		public bool Cancelled { get; set; }
		public string Error { get; set; }
		public string RawResult { get; set; }
	}

	public static class FB {
		static Action<bool> hideUnity;
		public static bool IsInitialized { get; private set; }
		public static bool IsLoggedIn => false;

		public static void Init(Action onInitComplete, Action<bool> onHideUnity, string authResponse) {
			IsInitialized = true;
			hideUnity = onHideUnity;
			onInitComplete();
		}

		public static void FeedShare(string toId, Uri link, string linkName, string linkCaption, string linkDescription, Uri picture, string mediaSource, Action<IResult> callback) {
			string post = JsonSerializer.Serialize(new { link, name = linkName, caption = linkCaption, description = linkDescription, picture });
			Console.WriteLine("facebook: share " + post);
			hideUnity(false);
			hideUnity(true);
			callback(new ShareResult { RawResult = post });
		}
	}
}
