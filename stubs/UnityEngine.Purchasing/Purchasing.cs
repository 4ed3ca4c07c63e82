// Stand-in for Unity IAP (UnityEngine.Purchasing), the billing service. Not rebuilt: the store
// answers unpaid. Initialize reports the products without receipts and a purchase started here fails
// as declined. Only a test's own call to TestStore may give a receipt or report a purchase.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Purchasing
{
    public enum ProductType { Consumable, NonConsumable, Subscription }

    public enum PurchaseProcessingResult { Complete, Pending }

    public enum PurchaseFailureReason { PurchasingUnavailable, ExistingPurchasePending, ProductUnavailable, SignatureInvalid, UserCancelled, PaymentDeclined, DuplicateTransaction, Unknown }

    public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable, AppNotKnown }

    public interface IPurchasingModule { }

    public interface IExtensionProvider { }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product i, PurchaseFailureReason p);
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product);
    }

    public class StandardPurchasingModule : IPurchasingModule
    {
        public static StandardPurchasingModule Instance()
        {
            return new StandardPurchasingModule();
        }
    }

    public class ProductDefinition
    {
        public string id { get; internal set; }
        public ProductType type { get; internal set; }
    }

    public class Product
    {
        public ProductDefinition definition { get; internal set; }
        public bool hasReceipt { get; internal set; }
        public bool availableToPurchase { get { return true; } }
        public string transactionID { get; internal set; }
    }

    public class ProductCollection
    {
        public Product[] all { get; internal set; }

        public Product WithID(string id)
        {
            return all.FirstOrDefault(p => p.definition.id == id);
        }

        public Product WithStoreSpecificID(string id)
        {
            return WithID(id);
        }
    }

    public class PurchaseEventArgs
    {
        public Product purchasedProduct { get; internal set; }
    }

    public class ConfigurationBuilder
    {
        public readonly HashSet<ProductDefinition> products = new HashSet<ProductDefinition>();

        public static ConfigurationBuilder Instance(IPurchasingModule module)
        {
            return new ConfigurationBuilder();
        }

        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            products.Add(new ProductDefinition { id = id, type = type });
            return this;
        }
    }

    public static class UnityPurchasing
    {
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            var products = builder.products.Select(d => new Product { definition = d, hasReceipt = TestStore.Receipts.Contains(d.id) });
            TestStore.Listener = listener;
            TestStore.Controller = new StoreController { products = new ProductCollection { all = products.ToArray() } };
            listener.OnInitialized(TestStore.Controller, null);
        }

        private class StoreController : IStoreController
        {
            public ProductCollection products { get; set; }

            public void InitiatePurchase(Product product)
            {
                TestStore.Listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
            }
        }
    }

    /// <summary>
    /// For tests only: receipts the store will report at its next Initialize, and a purchase the
    /// store reports as gone through.
    /// </summary>
    public static class TestStore
    {
        public static readonly HashSet<string> Receipts = new HashSet<string>();
        internal static IStoreListener Listener;
        internal static IStoreController Controller;

        public static PurchaseProcessingResult ReportPurchase(string productId)
        {
            var product = Controller.products.WithID(productId);
            product.hasReceipt = true;
            product.transactionID = "test." + productId;
            return Listener.ProcessPurchase(new PurchaseEventArgs { purchasedProduct = product });
        }
    }
}
