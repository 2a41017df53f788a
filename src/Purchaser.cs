/*
 * Sells one consumable currency pack through Unity IAP. Awake reads the product ID from Settings,
 * and Start initialises purchasing only while the static controller is unset. The store reports
 * back through the IStoreListener callbacks. A purchase request may open a spinner frame, which
 * ProcessPurchase or OnPurchaseFailed closes when the store answers. Result messages appear only
 * when no other message is showing.
 */
using System;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;

public class Purchaser : MonoBehaviour, IStoreListener, OnClickable
{
	/// <summary>
	/// Static and null until OnInitialized fills them; IsInitialized needs both.
	/// </summary>
	private static IStoreController m_StoreController;          // The Unity Purchasing system.
	private static IExtensionProvider m_StoreExtensionProvider; // The store-specific Purchasing subsystems.

    public AdMobAdControl adMobControl;

    private static string smallCurrencyGeneralID;

	public static Purchaser instance;

    void Awake () {
		instance = this;

        // The Android product ID is used whatever the platform.
        smallCurrencyGeneralID = Settings.androidSmallCurrencyID;
    }

	// Use this for initialization
	void Start () {
		if (m_StoreController == null)
		{
			InitializePurchasing();
		}
	}

	public void InitializePurchasing()
	{
		if (IsInitialized())
		{
			return;
		}

		var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());

		// Registered as consumable, so the store allows buying it repeatedly.
		builder.AddProduct(smallCurrencyGeneralID, ProductType.Consumable);

		// Asynchronous; the answer arrives in OnInitialized or OnInitializeFailed.
		UnityPurchasing.Initialize(this, builder);
	}

	private bool IsInitialized()
	{
		return m_StoreController != null && m_StoreExtensionProvider != null;
	}

	public void BuySmallCurrency() {
        OnClick();
	}

	/// <summary>
	/// Static handle on the spinner frame so the store callbacks can close it.
	/// </summary>
	static MessageFrame loadingFrame;

	public void OnClick () {
        // The request is sent first. If BuyProductID already showed an error, showing is set and
        // the spinner is skipped.
        BuyProductID(smallCurrencyGeneralID);

		if (!MessageSystem.showing)
        {
            loadingFrame = MessageSystem.Create()
                .SetNone()
                .SetBodyText ("Processing...")
                .SetBodyPosition (new Vector3 (0, 45, 0))
                .SetBodyPrefab ("spinner")
                .SetTitleWidth (158);
        }
	}

    private void BuyProductID(string productId)
	{
		if (IsInitialized())
		{
			Product product = m_StoreController.products.WithID(productId);

			// The product must exist in the catalog and be available to purchase.
			if (product != null && product.availableToPurchase)
			{
                DebugConsole.Log(string.Format("Purchasing product asychronously: '{0}'", product.definition.id));
				m_StoreController.InitiatePurchase(product);
			}
			else
			{
                DebugConsole.Log("BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase");
                if (!MessageSystem.showing)
                {
                    MessageSystem.Create()
                        .SetSingle()
                        .SetTitle("Error")
                        .SetBodyText("Purchase failed.\n\nThe product may have not been set up properly");
                }
			}
		}
		else
		{
            DebugConsole.Log("BuyProductID FAIL. Not initialized.");
            if (!MessageSystem.showing)
            {
                MessageSystem.Create()
                    .SetSingle()
                    .SetTitle("Error")
                    .SetBodyText("Purchase failed.\n\nThe product may have not been set up properly");
            }
		}
	}

	public void RestorePurchases()
	{
		if (!IsInitialized())
		{
            DebugConsole.Log("RestorePurchases FAIL. Not initialized.");
			return;
		}

		// Restore is attempted only on iOS and macOS players. The callback's result is only
		// logged.
		if (Application.platform == RuntimePlatform.IPhonePlayer ||
			Application.platform == RuntimePlatform.OSXPlayer)
		{
			DebugConsole.Log("RestorePurchases started ...");
			var apple = m_StoreExtensionProvider.GetExtension<IAppleExtensions>();
			apple.RestoreTransactions((result) => {
				DebugConsole.Log("RestorePurchases continuing: " + result + ". If no further messages, no purchases available to restore.");
			});
		}
		else
		{
			DebugConsole.Log("RestorePurchases FAIL. Not supported on this platform. Current = " + Application.platform);
		}
	}
	
	public void OnInitialized (IStoreController controller, IExtensionProvider extensions)
	{
		DebugConsole.Log("OnInitialized: PASS");
		m_StoreController = controller;
		m_StoreExtensionProvider = extensions;
	}

	public void OnInitializeFailed (InitializationFailureReason error)
	{
        DebugConsole.Log("OnInitializeFailed InitializationFailureReason:" + error);
	}

	public PurchaseProcessingResult ProcessPurchase (PurchaseEventArgs args )
	{
		// Ordinal comparison of product IDs. On a match, Settings.SmallCurrencyAmount (300 by
		// default) is added through GameControl.UpCurrency.
		if (String.Equals(args.purchasedProduct.definition.id, smallCurrencyGeneralID, StringComparison.Ordinal))
		{
            DebugConsole.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));
            GameControl.UpCurrency(Settings.SmallCurrencyAmount);

            if (!MessageSystem.showing)
            {
                MessageSystem.Create()
                    .SetSingle()
                    .SetTitle("Success")
                    .SetBodyText("Purchase complete.\n\nEnjoy your extra " + PathfinderAI.instance.GetCharacter().currencyNamePlural + "!");
            }
        }
		else {
            DebugConsole.Log(string.Format("ProcessPurchase: FAIL. Unrecognized product: '{0}'", args.purchasedProduct.definition.id));

            if (!MessageSystem.showing)
            {
                MessageSystem.Create()
                    .SetSingle()
                    .SetTitle("Error")
                    .SetBodyText("Purchase failed.\n\nThe product may have not been set up properly");
            }
		}

		if (loadingFrame != null) {
			loadingFrame.Close ();
		}

		// Complete tells the store the purchase has been handled, so it is not delivered again.
		return PurchaseProcessingResult.Complete;
	}

	public void OnPurchaseFailed (UnityEngine.Purchasing.Product product, PurchaseFailureReason failureReason)
	{
        // Closing the spinner first clears showing, which lets the failure message appear.
        if (loadingFrame != null) {
			loadingFrame.Close ();
		}
        if (!MessageSystem.showing)
        {
            MessageSystem.Create()
                .SetSingle()
                .SetTitle("Error")
                .SetBodyText("Purchase failed.\n\nThe product may have not been set up properly or something went wrong with your payment.");
        }

		DebugConsole.Log(string.Format("OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}", product.definition.storeSpecificId, failureReason));
	}

}
