// Stand-in for Unity IAP's products (Product, ProductDefinition, ProductMetadata, ProductType,
// ProductCollection): what the store sells, as the store controller lists it.
namespace UnityEngine.Purchasing
{
	/// <summary>
	/// Products here are plain data made through internal constructors with whatever values are
	/// passed in; no store is asked for prices, titles or availability.
	/// </summary>
	public enum ProductType
	{
		Consumable,
		NonConsumable,
	}

	public class ProductDefinition
	{
		public string id { get; private set; }
		public string storeSpecificId { get; private set; }

		internal ProductDefinition(string id, string storeSpecificId)
		{
			this.id = id;
			this.storeSpecificId = storeSpecificId;
		}

		// A product is identified by its id.
		public override bool Equals(object obj)
		{
			var other = obj as ProductDefinition;
			return other != null && other.id == id;
		}

		public override int GetHashCode()
		{
			return id == null ? 0 : id.GetHashCode();
		}
	}

	public class ProductMetadata
	{
		public string localizedPriceString { get; private set; }
		public string localizedTitle { get; private set; }
		public string localizedDescription { get; private set; }

		internal ProductMetadata(string priceString, string title, string description)
		{
			localizedPriceString = priceString;
			localizedTitle = title;
			localizedDescription = description;
		}
	}

	public class Product
	{
		public ProductDefinition definition { get; private set; }
		public ProductMetadata metadata { get; private set; }
		public bool availableToPurchase { get; private set; }

		internal Product(ProductDefinition definition, ProductMetadata metadata, bool availableToPurchase)
		{
			this.definition = definition;
			this.metadata = metadata;
			this.availableToPurchase = availableToPurchase;
		}
	}

	public class ProductCollection
	{
		readonly Product[] products;

		internal ProductCollection(Product[] products)
		{
			this.products = products;
		}

		public Product[] all
		{
			get { return products; }
		}

		/// <summary>The product with this id or store-specific id, or null.</summary>
		public Product WithID(string id)
		{
			foreach (var product in products)
			{
				if (product.definition.id == id || product.definition.storeSpecificId == id)
					return product;
			}
			return null;
		}
	}
}
