// Stand-in for the ad network's SDK, which is not rebuilt: each ad prints what it would show, and a
// rewarded video reports at once that it was watched to the end.
using System;

namespace Ads {
	public class BannerView {
		public void Show() => Console.WriteLine("ad: banner shown");
		public void Hide() => Console.WriteLine("ad: banner hidden");
	}

	public class InterstitialAd {
		public InterstitialAd() => Console.WriteLine("ad: interstitial loaded");
		public void Show() => Console.WriteLine("ad: interstitial shown");
	}

	public static class RewardedVideo {
		public static void Show(Action onFinished) {
			Console.WriteLine("ad: rewarded video shown and watched to the end");
			onFinished();
		}
	}
}
