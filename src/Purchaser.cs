/*
 * Wraps Unity IAP for a single non-consumable "noads" product. InitializePurchasing registers the
 * product and starts asynchronous initialisation. OnInitialized stores the controller and
 * extension provider, and IsInitialized checks these before BuyNoADS or RestorePurchases do
 * anything. Ownership is granted through PurchasedNoADS, which is reached from an existing receipt
 * at start-up, from ProcessPurchase, or from a DuplicateTransaction failure. It writes the storage
 * flag only once.
 */
using System;
using UnityEngine;
using UnityEngine.Purchasing;

public class Purchaser:MonoBehaviour, IStoreListener {
  /// <summary>
  /// Static, so every Purchaser instance shares one store connection. Both fields are assigned only
  /// in OnInitialized.
  /// </summary>
  private static IStoreController m_StoreController;        // The Unity Purchasing system.
  private static IExtensionProvider m_StoreExtensionProvider; // The store-specific Purchasing subsystems.
  public static string productNoADS = "noads";

  /// <summary>
  /// Skips set-up once both store references exist.
  /// </summary>
  public void InitializePurchasing() {
    if(IsInitialized()){return;}

    var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
    // Add a product to sell / restore by way of its identifier, associating the general identifier
    // with its store-specific identifiers.
    builder.AddProduct(productNoADS, ProductType.NonConsumable);
    // Kick off the remainder of the set-up with an asynchrounous call, passing the configuration
    // and this class' instance. Expect a response either in OnInitialized or OnInitializeFailed.
    UnityPurchasing.Initialize(this, builder);
  }

  /// <summary>
  /// Both references must be present. A failed initialisation leaves them null, so every purchase
  /// or restore call afterwards only logs.
  /// </summary>
  private bool IsInitialized() {
    return m_StoreController != null && m_StoreExtensionProvider != null;
  }

  public void BuyNoADS(){
    BuyProductID(productNoADS);
  }

  private void BuyProductID(string productId) {
    if (IsInitialized()) {
      // The product may be unknown to the store or temporarily unavailable. Both cases fall
      // through to the log below without starting a purchase.
      Product product = m_StoreController.products.WithID(productId);
      if (product != null && product.availableToPurchase) {
        Debug.Log(string.Format("Purchaser: Purchasing product asychronously: '{0}'", product.definition.id));
        // ... buy the product. Expect a response either through ProcessPurchase or OnPurchaseFailed asynchronously.
        m_StoreController.InitiatePurchase(product);
      } else {
        Debug.Log("Purchaser: BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase");
      }
    } else {
      Debug.Log("Purchaser: BuyProductID FAIL. Not initialized.");
    }
  }

  public void RestorePurchases() {
    if(!IsInitialized()) {
      Debug.Log("Purchaser: RestorePurchases FAIL. Not initialized.");
      return;
    }

    // Restoring is only wired for Apple platforms. Restored transactions come back through
    // ProcessPurchase, and the callback result here only reports that the restore request
    // finished.
    if(Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.OSXPlayer){
      Debug.Log("Purchaser: RestorePurchases started ...");
      var apple = m_StoreExtensionProvider.GetExtension<IAppleExtensions>();
      apple.RestoreTransactions((result) => {
        Debug.Log("Purchaser: RestorePurchases continuing: " + result +". If no further messages, no purchases available to restore.");
      });
    } else {
      Debug.Log("Purchaser: RestorePurchases FAIL. Not supported on this platform. Current = " + Application.platform);
    }
  }

  public void OnInitialized(IStoreController controller, IExtensionProvider extensions){
    Debug.Log("Purchaser: OnInitialized: PASS");
    m_StoreController = controller;
    m_StoreExtensionProvider = extensions;
    // An existing receipt re-applies the no-ads state on each successful initialisation. WithID is
    // given productNoADS, which was registered with the builder in InitializePurchasing.
    if(m_StoreController.products.WithID(productNoADS).hasReceipt){PurchasedNoADS();}
  }

  public void OnInitializeFailed(InitializationFailureReason error){
    Debug.Log("Purchaser: OnInitializeFailed InitializationFailureReason:"+error);
  }

  /// <summary>
  /// Returns Complete for every product, so the store treats each transaction as finished. Only the
  /// "noads" id grants anything and sends the analytics event.
  /// </summary>
  public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args) {
    if (String.Equals(args.purchasedProduct.definition.id, productNoADS, StringComparison.Ordinal)){
      Debug.Log(string.Format("Purchaser: ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));
      PurchasedNoADS();
      GameEvent.DefaultCommit("purchased_noads");
    }
    return PurchaseProcessingResult.Complete;
  }

  public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason){
    Debug.Log(string.Format("Purchaser: OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}", product.definition.storeSpecificId, failureReason));

    // A duplicate transaction for "noads" means the store already holds the purchase, so it is
    // treated as owned.
    if(String.Equals(product.definition.id, productNoADS, StringComparison.Ordinal) && failureReason == PurchaseFailureReason.DuplicateTransaction) {
        PurchasedNoADS();
    }
  }

  /// <summary>
  /// Idempotent: the flag check makes repeated grants from receipt, purchase and duplicate paths
  /// save and update the state only once.
  /// </summary>
  public void PurchasedNoADS(){
    if(!GameState.instance.storage.noAdsEnabled){
      GameState.instance.storage.noAdsEnabled=true;
      GameState.instance.storage.Save();
      GameState.instance.UpdateNoAdsState();
    }
  }
}
