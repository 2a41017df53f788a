// Stand-in for the store plug-in (UnityEngine.Purchasing): knows the products it is given and answers every purchase unpaid.
using System;
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
    public enum ProductType
    {
        Consumable
    }

    // The stand-in store never fails to initialise, so no reason is ever given.
    public enum InitializationFailureReason
    {
    }

    public enum PurchaseFailureReason
    {
        PaymentDeclined
    }

    public enum PurchaseProcessingResult
    {
        Complete
    }

    public class ProductDefinition
    {
        public string id { get; private set; }
        public string storeSpecificId { get; private set; }

        public ProductDefinition(string id)
        {
            this.id = id;
            storeSpecificId = id;
        }
    }

    public class Product
    {
        public ProductDefinition definition { get; private set; }
        public bool availableToPurchase { get; private set; }

        // Public so a test can make the product it completes a purchase for.
        public Product(string id)
        {
            definition = new ProductDefinition(id);
            // Always true here. In Unity IAP this value comes from the store's data for the
            // product.
            availableToPurchase = true;
        }
    }

    public class ProductCollection
    {
        private List<Product> all = new List<Product>();

        internal void Add(Product product)
        {
            all.Add(product);
        }

        public Product WithID(string id)
        {
            foreach (Product product in all)
            {
                if (product.definition.id == id)
                {
                    return product;
                }
            }
            return null;
        }
    }

    // What the store hands ProcessPurchase. A test makes one to complete a purchase:
    // listener.ProcessPurchase(new PurchaseEventArgs(new Product(id))).
    public class PurchaseEventArgs
    {
        public Product purchasedProduct { get; private set; }

        public PurchaseEventArgs(Product purchasedProduct)
        {
            this.purchasedProduct = purchasedProduct;
        }
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product);
    }

    public interface IExtensionProvider
    {
        T GetExtension<T>();
    }

    public interface IAppleExtensions
    {
        void RestoreTransactions(Action<bool> callback);
    }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args);
        void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason);
    }

    public class StandardPurchasingModule
    {
        private StandardPurchasingModule()
        {
        }

        public static StandardPurchasingModule Instance()
        {
            return new StandardPurchasingModule();
        }
    }

    public class ConfigurationBuilder
    {
        internal List<Product> products = new List<Product>();

        private ConfigurationBuilder()
        {
        }

        public static ConfigurationBuilder Instance(StandardPurchasingModule module)
        {
            return new ConfigurationBuilder();
        }

        /// <summary>
        /// type is ignored here, so every product is handled alike. Unity IAP uses the type to
        /// decide how the store treats the product.
        /// </summary>
        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            products.Add(new Product(id));
            return this;
        }
    }

    public static class UnityPurchasing
    {
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            Store store = new Store(listener);
            foreach (Product product in builder.products)
            {
                store.products.Add(product);
            }
            // OnInitialized runs before Initialize returns. In Unity IAP initialisation is
            // asynchronous, and the listener is called later.
            listener.OnInitialized(store, store);
        }
    }

    // The controller and its extensions: every purchase is answered unpaid, a restore finds nothing.
    internal class Store : IStoreController, IExtensionProvider, IAppleExtensions
    {
        private IStoreListener listener;

        public ProductCollection products { get; private set; }

        public Store(IStoreListener listener)
        {
            this.listener = listener;
            products = new ProductCollection();
        }

        // As a real store, it answers after the call returns (on the next frame), so the caller's
        // "Processing..." can show first.
        public void InitiatePurchase(Product product)
        {
            MonoBehaviour owner = listener as MonoBehaviour;
            if (owner != null && owner.isActiveAndEnabled)
            {
                owner.StartCoroutine(AnswerUnpaid(product));
            }
            else
            {
                // Without an active MonoBehaviour to run the coroutine, the failure reaches the
                // listener before InitiatePurchase returns, unlike the deferred answer above.
                listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
            }
        }

        private System.Collections.IEnumerator AnswerUnpaid(Product product)
        {
            yield return null;
            listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
        }

        public T GetExtension<T>()
        {
            if (this is T extension)
            {
                return extension;
            }
            return default(T);
        }

        public void RestoreTransactions(Action<bool> callback)
        {
            // In Unity IAP a false in this callback reports a failed restore, so callers see a
            // failure rather than an empty success.
            callback(false);
        }
    }
}
