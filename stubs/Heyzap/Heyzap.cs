// Stand-in for the ad service's SDK: no ads are fetched from anywhere; it prints what it would show.
// A rewarded video is ready once fetched after the service started, and is used up by showing it.
using System;

namespace Heyzap{

	public static class HeyzapAds{

		internal static bool Started;

		public static void start(){
			Started = true;
			Console.WriteLine("[ads] service started");
		}

	}

	public static class HZInterstitialAd{

		/// <summary>Not an SDK member: how many interstitials were shown.</summary>
		public static int Shown;

		public static void show(){
			Shown++;
			Console.WriteLine("[ads] interstitial ad shown");
		}

	}

	public static class HZIncentivizedAd{

		private static bool Ready;
		private static Action<bool> Listener;

		public static void fetch(){ if(HeyzapAds.Started) Ready = true; }

		public static bool isAvailable(){ return Ready; }

		/// <summary>The listener is told when the video ends: true when it was watched to the end.</summary>
		public static void setDisplayListener(Action<bool> listener){ Listener = listener; }

		public static void show(){
			bool shown = Ready;
			Ready = false;
			Console.WriteLine(shown ? "[ads] rewarded video shown to the end" : "[ads] no rewarded video ready");
			if(Listener != null) Listener(shown);
		}

	}

}
