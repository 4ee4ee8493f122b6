// Stand-in for the engine's in-app purchasing (UnityEngine.Purchasing): no store, answers at once.
namespace UnityEngine.Purchasing
{
    public static class UnityPurchasing
    {
        // Test switch: false (the default) makes every purchase fail as PaymentDeclined; only a test sets it true, so purchases succeed.
        public static bool testPaid = false;

        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            StoreController controller = new StoreController(listener, new ProductCollection(builder.Products));
            // This is called before Initialize returns, whereas Unity IAP answers later, once the
            // store replies.
            listener.OnInitialized(controller, new ExtensionProvider());
        }
    }

    internal class StoreController : IStoreController
    {
        private readonly IStoreListener _listener;

        public StoreController(IStoreListener listener, ProductCollection products)
        {
            _listener = listener;
            this.products = products;
        }

        public ProductCollection products { get; private set; }

        public void InitiatePurchase(Product product)
        {
            if (UnityPurchasing.testPaid)
            {
                // The result is ignored, whereas Unity IAP keeps a Pending purchase open until it
                // is confirmed.
                _listener.ProcessPurchase(new PurchaseEventArgs(product));
            }
            else
            {
                _listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
            }
        }
    }

    internal class ExtensionProvider : IExtensionProvider
    {
        private readonly AppleExtensions _apple = new AppleExtensions();

        public T GetExtension<T>() where T : class
        {
            return _apple as T;
        }
    }

    internal class AppleExtensions : IAppleExtensions
    {
        public void RestoreTransactions(System.Action<bool> callback)
        {
            callback(false);
        }
    }
}
