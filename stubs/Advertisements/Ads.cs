// Stand-in for the ad service: showing an interstitial prints that it was shown.
using System;

namespace UnityEngine.Advertisements
{
	public class Ads
	{
		static readonly Ads instance = new Ads();
		public static Ads GetInstance() => instance;
		public void ShowInterstitial() => Console.WriteLine("[ads] interstitial shown");
	}
}
