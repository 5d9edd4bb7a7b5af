// Stand-in for Unity IAP's product catalog (ProductCatalog, IAPConfigurationHelper): the products listed in the Resources file IAPProductCatalog (JSON), with their Google Play prices, none when it is absent.
using System;
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
    [Serializable]
    public class ProductCatalogItem
    {
        public string id;
        public ProductType type;
        public string googlePlayProductId;
        public Price googlePrice = new Price();
    }

    // A product's price in the catalog, in US dollars.
    [Serializable]
    public class Price
    {
        public double num;
    }

    [Serializable]
    public class ProductCatalog
    {
        public List<ProductCatalogItem> products = new List<ProductCatalogItem>();

        public ICollection<ProductCatalogItem> allProducts { get { return products; } }

        public static ProductCatalog LoadDefaultCatalog()
        {
            var asset = Resources.Load<TextAsset>("IAPProductCatalog");
            var catalog = asset != null ? JsonUtility.FromJson<ProductCatalog>(asset.text) : null;
            if (catalog == null) catalog = new ProductCatalog();
            if (catalog.products == null) catalog.products = new List<ProductCatalogItem>();
            return catalog;
        }
    }

    public static class IAPConfigurationHelper
    {
        public static void PopulateConfigurationBuilder(ref ConfigurationBuilder builder, ProductCatalog catalog)
        {
            foreach (var item in catalog.allProducts)
                builder.Add(new ProductDefinition(item.id, item.googlePlayProductId, item.type));
        }
    }
}
