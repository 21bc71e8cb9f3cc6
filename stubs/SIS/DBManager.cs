// Stand-in for the shop's local database (billing): funds live in PlayerPrefs and start at 0;
// nothing is purchased unless a test's own call records it.
using System.Collections.Generic;
using UnityEngine;

namespace SIS
{
	public class DBManager : MonoBehaviour
	{
		static DBManager instance;
		static readonly HashSet<string> purchases = new HashSet<string>();

		void Awake() => instance = this;
		void OnDestroy() => purchases.Clear();

		public static DBManager GetInstance() => instance ? instance : null;
		public static int GetFunds(string currency) => PlayerPrefs.GetInt(currency);
		public static void SetFunds(string currency, int amount) => PlayerPrefs.SetInt(currency, amount);
		public static bool isPurchased(string id) => purchases.Contains(id);

		/// <summary>Records a purchase; only tests call it.</summary>
		public static void SetPurchase(string id) => purchases.Add(id);
	}
}
