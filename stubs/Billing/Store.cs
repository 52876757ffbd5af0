// Stand-in for the app store's billing: a price text per product. Nothing is charged: a purchase
// answers unpaid unless a test's own call sets Pays; restore gives back only the paid products
// that are not used up (the crystal packs are).
using System;
using System.Collections.Generic;

namespace Billing{

	public static class Store{

		/// <summary>Whether purchases go through. Only a test sets it; the game and its start never do.</summary>
		public static bool Pays;

		private static Dictionary<string, string> Prices = new Dictionary<string, string>{
			{ "crystals0", "$0.99" }, { "crystals1", "$2.99" }, { "crystals2", "$19.99" }, { "doubler", "$1.99" } };
		private static List<string> UsedUp = new List<string>{ "crystals0", "crystals1", "crystals2" };
		private static List<string> Paid = new List<string>();

		public static string Price(string product){
			string price;
			return Prices.TryGetValue(product, out price) ? price : "";
		}

		public static void Buy(string product, Action<bool> done){
			bool paid = Pays && Prices.ContainsKey(product);
			if(paid && !UsedUp.Contains(product) && !Paid.Contains(product)) Paid.Add(product);
			Console.WriteLine("[store] " + product + (paid ? " paid" : " not paid"));
			done(paid);
		}

		public static void Restore(Action<string> restored){
			foreach(string product in Paid.ToArray()) restored(product);
		}

	}

}
