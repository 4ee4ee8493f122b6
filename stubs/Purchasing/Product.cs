// Stand-in for the engine's in-app purchasing (UnityEngine.Purchasing): products and the purchase event.
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
    public class ProductDefinition
    {
        internal ProductDefinition(string id, string storeSpecificId)
        {
            this.id = id;
            this.storeSpecificId = storeSpecificId;
        }

        public string id { get; private set; }

        public string storeSpecificId { get; private set; }
    }

    public class Product
    {
        internal Product(ProductDefinition definition)
        {
            this.definition = definition;
        }

        public ProductDefinition definition { get; private set; }

        /// <summary>
        /// This is always true and hasReceipt is always false, whereas Unity IAP reports what the
        /// store returned, so an owned non-consumable has a receipt.
        /// </summary>
        public bool availableToPurchase
        {
            get { return true; }
        }

        public bool hasReceipt
        {
            get { return false; }
        }
    }

    public class ProductCollection
    {
        private readonly List<Product> _products;

        internal ProductCollection(List<Product> products)
        {
            _products = new List<Product>(products);
        }

        /// <summary>
        /// Null when no product has this id.
        /// </summary>
        public Product WithID(string id)
        {
            foreach (Product product in _products)
            {
                if (product.definition.id == id) return product;
            }
            return null;
        }
    }

    public class PurchaseEventArgs
    {
        internal PurchaseEventArgs(Product purchasedProduct)
        {
            this.purchasedProduct = purchasedProduct;
        }

        public Product purchasedProduct { get; private set; }
    }
}
