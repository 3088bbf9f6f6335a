// Stand-in for Unity IAP's ConfigurationBuilder and IDs: collects the products to sell and their
// per-store product ids.
using System.Collections.Generic;
using UnityEngine.Purchasing.Extension;

namespace UnityEngine.Purchasing
{
	public class ConfigurationBuilder
	{
		readonly HashSet<ProductDefinition> definitions = new HashSet<ProductDefinition>();

		internal readonly List<IPurchasingModule> modules = new List<IPurchasingModule>();

		ConfigurationBuilder(IPurchasingModule first, IPurchasingModule[] rest)
		{
			modules.Add(first);
			modules.AddRange(rest);
		}

		public HashSet<ProductDefinition> products
		{
			get { return definitions; }
		}

		public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest)
		{
			return new ConfigurationBuilder(first, rest);
		}

		/// <summary>Adds a product; its store-specific id is the one IDs gives for the device's store, else the product id.
		/// The type only matters to a real store.</summary>
		public ConfigurationBuilder AddProduct(string id, ProductType type, IDs storeIDs)
		{
			string storeSpecificId = id;
			string storeName = StoreName;
			if (storeIDs != null && storeName != null && storeIDs.ids.ContainsKey(storeName))
			{
				storeSpecificId = storeIDs.ids[storeName];
			}
			definitions.Add(new ProductDefinition(id, storeSpecificId));
			return this;
		}

		string StoreName
		{
			get
			{
				foreach (var module in modules)
				{
					var standard = module as StandardPurchasingModule;
					if (standard != null)
						return standard.StoreName;
				}
				return null;
			}
		}
	}

	/// <summary>Product ids per store name ("AppleAppStore", "GooglePlay", "WinRT").</summary>
	public class IDs
	{
		internal readonly Dictionary<string, string> ids = new Dictionary<string, string>();

		public void Add(string id, string store)
		{
			ids[store] = id;
		}
	}
}
