/*
 * Drives in-app purchases through Unity IAP. Start registers every catalog item as a
 * non-consumable product and initializes purchasing, and OnInitialized then caches the store
 * controller and each item's metadata. BuyProduct and RestorePurchases store the caller's
 * callbacks, which the store events ProcessPurchase and OnPurchaseFailed invoke later. Purchased
 * items are granted to the inventory, and a bundle expands into its member items. The callbacks
 * and the last failure text are shared fields, so each new request replaces the callbacks of the
 * one before it.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Security;

public class IAPController : MonoBehaviour, IStoreListener {
	
	public static IAPController instance;

	/// <summary>
	/// Static, so a store connection made by one instance outlives that instance, and Start skips
	/// initializing again once it is set.
	/// </summary>
	private static IStoreController m_StoreController;
	private static IExtensionProvider m_StoreExtensionProvider;

	/// <summary>
	/// Every product registered with the store; OnInitialized fetches metadata for exactly these
	/// items.
	/// </summary>
	private IAPItem[] itemCatalog = new IAPItem[] { IAPItem.SuperPackBundle, IAPItem.NoAds, IAPItem.UnlockLevels, IAPItem.DoubledStars };
	/// <summary>
	/// Maps a bundle to the items it grants. It is filled in Start, so CheckOwned and purchase
	/// handling must not run before Start, or this dictionary is still null.
	/// </summary>
	private Dictionary<IAPItem, IAPItem[]> bundleDefinitions;

	private Dictionary<IAPItem, ProductMetadata> productMetadata;

	/// <summary>
	/// These belong to the most recent BuyProduct or RestorePurchases call; store events invoke
	/// whichever set is current when they arrive.
	/// </summary>
	private Action onCompleteCallback;
	private Action onFailureCallback;
	private Action onDuplicateCallback;

	/// <summary>
	/// Readable outcome of the last operation, returned by GetFailureInfo.
	/// </summary>
	private string failureInfo;

	/// <summary>
	/// Store id of the purchase started by BuyProduct. ProcessPurchase compares against it to tell
	/// a user-started purchase from a restored or replayed one, and clears it after tracking.
	/// </summary>
	private string initiatedPurchaseId;

	private void Awake() 
	{
		failureInfo = string.Empty;
		// Only the first instance survives and persists across scene loads; later copies destroy
		// their own GameObject.
		if (instance == null) {
			DontDestroyOnLoad(gameObject);
			instance = this;
		}
		else if (instance != this) {
			Destroy(gameObject);
		}
	}
	
	void Start () 
	{
		bundleDefinitions = new Dictionary<IAPItem, IAPItem[]>();
		productMetadata = new Dictionary<IAPItem, ProductMetadata>();
		bundleDefinitions[IAPItem.SuperPackBundle] = new IAPItem[] { IAPItem.NoAds, IAPItem.UnlockLevels, IAPItem.DoubledStars };
		
		if (m_StoreController == null) {
			InitializePurchasing();
		}
	}

	/// <summary>
	/// True only when every member is owned. For SuperPackBundle that means NoAds, UnlockLevels and
	/// DoubledStars, whether they were bought singly or through the pack.
	/// </summary>
	private bool checkBundleOwned(IAPItem bundle) {
		return bundleDefinitions[bundle].All((item) => {
			return Tether.Inventory.Instance.checkItemOwned(item.ToString());
		});
	}

	public bool CheckOwned(IAPItem item) {
		if (bundleDefinitions.ContainsKey(item)) {
			return checkBundleOwned(item);
		}
		return Tether.Inventory.Instance.checkItemOwned(item.ToString());
	}

	/// <summary>
	/// A store id is a fixed prefix plus the enum name. On Android the name is lowercased, so
	/// DoubledStars becomes doubledstars there and stays DoubledStars elsewhere.
	/// </summary>
	private string ProductId(string itemId) {
		if (Application.platform == RuntimePlatform.Android) {
			return "com.colorswitch.switch2." + itemId.ToLower();
		}
		return "com.colorswitch.switch2." + itemId;
	}

	private string ProductId(IAPItem item) {
		return ProductId(item.ToString());
	}

	public void InitializePurchasing() 
	{
		if (IsInitialized()) {
			return;
		}

		var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());

		foreach (IAPItem item in itemCatalog) {
			builder.AddProduct(ProductId(item), ProductType.NonConsumable);
		}

		// Initialization is asynchronous and reports back through OnInitialized or
		// OnInitializeFailed. Until then IsInitialized is false and BuyProduct fails at once.
		UnityPurchasing.Initialize(this, builder);
	}


	private bool IsInitialized()
	{
		return m_StoreController != null && m_StoreExtensionProvider != null;
	}

	public void BuyProduct(IAPItem item, Action onComplete, Action onFailure, Action onDuplicate) {
		string productId = ProductId(item);

		// Callbacks are stored before any check so that the failure callback can run here and now,
		// or the other callbacks later from store events.
		onCompleteCallback = onComplete;
		onFailureCallback = onFailure;
		onDuplicateCallback = onDuplicate;

		if (IsInitialized())
		{
			Product product = m_StoreController.products.WithID(productId);
			
			if (product != null && product.availableToPurchase)
			{
				Debug.Log(string.Format("Purchasing product asychronously: '{0}'", product.definition.id));
				// Remembered so ProcessPurchase tracks revenue only for this purchase.
				initiatedPurchaseId = productId;
				m_StoreController.InitiatePurchase(product);
			}
			else
			{
				Debug.Log("BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase");
				failureInfo = string.Format("Product not found: '{0}'", (product != null) ? product.definition.id : productId);
				if (onFailureCallback != null) {
					onFailureCallback();
				}
			}
		}
		else
		{
			Debug.Log("BuyProductID FAIL. Not initialized.");
			if (onFailureCallback != null) {
				onFailureCallback();
			}
		}
	}

	
	
	public void RestorePurchases(Action onComplete, Action onFailure)
	{
		onCompleteCallback = onComplete;
		onFailureCallback = onFailure;
		onDuplicateCallback = null;

		if (!IsInitialized())
		{
			Debug.Log("RestorePurchases FAIL. Not initialized.");
			failureInfo = "Purchasing system not initialized";
			if (onFailureCallback != null) {
				onFailureCallback();
			}
			return;
		}

		// Only Apple platforms get an explicit restore. Restored products arrive through
		// ProcessPurchase, which calls onComplete once per product; the lambda only logs, so when
		// nothing is restored no callback fires.
		if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.OSXPlayer)
		{
			Debug.Log("RestorePurchases started ...");
			
			var apple = m_StoreExtensionProvider.GetExtension<IAppleExtensions>();
			apple.RestoreTransactions((bool result) =>
			{
				Debug.Log("RestorePurchases continuing: " + result + ". If no further messages, no purchases available to restore.");
			});
		}
		else
		{
			Debug.Log("RestorePurchases FAIL. Not supported on this platform. Current = " + Application.platform);
			failureInfo = "Purchase-restore system not supported";
			if (onFailureCallback != null) {
				onFailureCallback();
			}
		}
	}

	/// <summary>
	/// Returns null for a missing or unpurchasable product, and such an item then has no price
	/// string.
	/// </summary>
	private ProductMetadata getMetadata(IAPItem item) {
		Product product = m_StoreController.products.WithID(ProductId(item));
		if (product != null && product.availableToPurchase) {
			ProductMetadata metadata = product.metadata;
			return metadata;
		}
		return null;
	}

	public string GetLocalizedPriceString(IAPItem item) {
		// Returns null before OnInitialized has cached metadata, or when the product was
		// unavailable at that time.
		if (productMetadata.ContainsKey(item) && productMetadata[item] != null) {
			return productMetadata[item].localizedPriceString;
		}
		return null;
	}
	
	// --- IStoreListener
	
	public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
	{
		Debug.Log("OnInitialized: PASS");
		m_StoreController = controller;
		m_StoreExtensionProvider = extensions;

		// Metadata is read once, at initialization, and is not refreshed afterwards.
		foreach (IAPItem item in itemCatalog) {
			productMetadata[item] = getMetadata(item);
		}
	}
	
	
	public void OnInitializeFailed(InitializationFailureReason error)
	{
		Debug.Log("OnInitializeFailed InitializationFailureReason:" + error);
	}

	private void CollectItem(IAPItem item) 
	{
		// A bundle grants each of its members rather than itself, which is what checkBundleOwned
		// reads.
		if (bundleDefinitions.ContainsKey(item)) {
			foreach (IAPItem bundledItem in bundleDefinitions[item]) {
				CollectSingleItem(bundledItem);
			}
		}
		else {
			CollectSingleItem(item);
		}
	}
	
	private void CollectSingleItem( IAPItem item ) 
	{
		Tether.Inventory.InventoryItem itemConfig = new Tether.Inventory.InventoryItem();
		itemConfig.itemID = item.ToString();
		// Granted at zero cost because payment went through the store.
		itemConfig.cost = 0;
		Tether.Inventory.Instance.grantItem(itemConfig);
	}

	/// <summary>
	/// Fixed prices are passed to analytics next to the store's localized price; an unknown item
	/// logs a warning and reports 0.
	/// </summary>
	private decimal getNominalPrice(IAPItem item) {
		switch (item) {
		case IAPItem.SuperPackBundle:
			return 7.99M;
		case IAPItem.NoAds:
			return 2.99M;
		case IAPItem.UnlockLevels:
			return 4.99M;
		case IAPItem.DoubledStars:
			return 2.99M;
		}
		Debug.LogWarningFormat("Unrecognized IAP item {0}", item.ToString());
		return 0M;
	}

	private void analyticsTrackPurchasedProduct(Product product, decimal nominalPrice) {
		Analytics.trackRevenue(product.definition.id, product.metadata.localizedPrice, product.metadata.isoCurrencyCode, nominalPrice);
	}

	public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args) 
	{
		bool processed = false;
		bool matchesInitiatedPurchase = false;
		decimal nominalPrice = 0;
		// Checks every enum value, not only the catalog, through the same platform-specific
		// ProductId, so the ordinal comparison matches the registered id.
		foreach(IAPItem item in (IAPItem[])Enum.GetValues(typeof(IAPItem))) {
			string productId = ProductId(item);
			if (string.Equals(args.purchasedProduct.definition.id, productId, StringComparison.Ordinal)) {
				processed = true;
				// Restored or replayed transactions still grant the item but skip revenue
				// tracking, and nominalPrice stays 0.
				if (productId == initiatedPurchaseId) {
					matchesInitiatedPurchase = true;
					nominalPrice = getNominalPrice(item);
				}
				CollectItem(item);
				break;
			}
		}

		string resultMessage = string.Empty;
		if (processed) {
			resultMessage = "PASS - registered item purchased: ";
			failureInfo = "OK";
		}
		else {
			resultMessage = "FAIL - unrecognized item purchased: ";
			failureInfo = string.Format("Product not found '{0}'", args.purchasedProduct.definition.id);
		}
		Debug.Log(string.Format("ProcessPurchase: {0} '{1}'", resultMessage, args.purchasedProduct.definition.id));

		if (processed) {
			if (onCompleteCallback != null) {
				onCompleteCallback();
			}
			if (matchesInitiatedPurchase) {
				Attribution.trackPurchasedProduct(args.purchasedProduct);
				analyticsTrackPurchasedProduct(args.purchasedProduct, nominalPrice);
				initiatedPurchaseId = null;
			}
			else if (AppModel.ActiveEnv == AppModel.Env.Dev) {
				Attribution.trackPurchasedProduct(args.purchasedProduct);
			}
		}
		else {
			if (onFailureCallback != null) {
				onFailureCallback();
			}
		}

		// Complete is returned even for unrecognized products, so the store treats every
		// transaction as finished and does not redeliver it.
		return PurchaseProcessingResult.Complete;
	}

	private void ProcessDuplicatePurchase(Product product) {
		foreach(IAPItem item in (IAPItem[])Enum.GetValues(typeof(IAPItem))) {
			if (string.Equals(product.definition.id, ProductId(item), StringComparison.Ordinal)) {
				CollectItem(item);
				break;
			}
		}
	}
	
	public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
	{
		// A duplicate transaction means the store already counts the product as bought, so the
		// item is granted again and the duplicate callback runs. The failure path below then still
		// runs, with failureInfo set to the reason.
		if (failureReason == PurchaseFailureReason.DuplicateTransaction) {
			ProcessDuplicatePurchase(product);
			if (onDuplicateCallback != null) {
				onDuplicateCallback();
			}
		}
		Debug.Log(string.Format("OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}", product.definition.storeSpecificId, failureReason));
		failureInfo = failureReason.ToString();
		if (onFailureCallback != null) {
			onFailureCallback();
		}
	}

	public string GetFailureInfo() 
	{
		return failureInfo;
	}

}
