/*
 * Runs store purchases for real-money products and for products bought with in-game currency, and
 * maps inventory ids to icons and labels. A request checks funds, then either proceeds at once or
 * waits on a confirmation dialog. Real-money products go to the IAP bridge and return through its
 * success or failure events, while currency products are charged and granted on the spot. Every
 * completed or failed path ends in StorePurchaseFinalized, which closes the waiting scrim, shows
 * an error dialog on failure and raises OnAnyPurchaseFinalized. Sale data loaded with the store
 * bundles can swap a product for a replacement or cut its cost by a percentage.
 */
using System.Collections.Generic;

using System;

using UnityEngine;

namespace Quavinix
{
	public class HugoStoreManager : StoreManager
	{
		//-----------------------------------------------------------------------------
		public enum Context
		{
			/// <summary>
			/// Names reach the base store lookups through ToString, so each one must match a
			/// context key in the store data.
			/// </summary>
			Coins,
			Hearts,
			Linears,
			Radials,
			Rainbows,
			Bundles,
			Slingshots,
			Shuffles,
			Sale1,
			Sale2,
			Sale3,
		}

		//This action gets called whenever a product IAP purchase is ingested
		//ideally, this action to fire should be the 2nd or 3rd to last action processed before returning of
		//the product callback. 
		public static event System.Action<StoreProductModel, StorePurchasedFinalizedResult> OnAnyPurchaseFinalized;

		//-----------------------------------------------------------------------------
		public const string STORE_BUNDLE = "store";
		/// <summary>
		/// Optional sale bundle; its Sales asset, when present, supplies StoreManager.Sales.
		/// </summary>
		public const string BUNDLE_ID_STORE_SALE = "storesale";
		public const string ASSET_ID_SALES_JSON = "Sales";

		public const string MISSING_ICON_ASSET_ID = "MissingIcon";

		/// <summary>
		/// Non-null only while its confirm and cancel handlers are attached. While set, it blocks a
		/// second confirmation dialog.
		/// </summary>
		private PurchaseConfirmDialog currentConfirmationDialog;
		/// <summary>
		/// Context of the latest request, handed to purchase analytics when that purchase
		/// completes.
		/// </summary>
		private string lastPurchaseContext = string.Empty;

		public enum StorePurchasedFinalizedResult
		{
			SUCCESS,
			FAIL_INSUFFICIENT_CURRENCY,
			FAIL_IAP_STORE_FAILED, //generic failure from iap callback
			FAIL_INVALID_PLAYER_OR_PRODUCT,
		}

		protected override void CustomLoadStoreBundles()
		{
			AssetManager.LoadBundle(STORE_BUNDLE);
			AssetManager.LoadBundle(BUNDLE_ID_STORE_SALE);

			// Reset to an empty container first, so Sales is never null even when the sale bundle
			// lacks the asset.
			StoreManager.Sales = new SaleContainerModel();
			if (AssetManager.DoesBundleContainAsset(BUNDLE_ID_STORE_SALE, ASSET_ID_SALES_JSON))
			{
				StoreManager.Sales = AssetManager.LoadJson<SaleContainerModel>(BUNDLE_ID_STORE_SALE, ASSET_ID_SALES_JSON);
			}
		}

		//-----------------------------------------------------------------------------
		protected override void CustomUnloadStoreBundles()
		{
			AssetManager.UnloadBundle(STORE_BUNDLE);
			AssetManager.UnloadBundle(BUNDLE_ID_STORE_SALE);
		}

		//-----------------------------------------------------------------------------
		protected override void CustomInitialize()
		{
			RegisterIapStoreListeners();
		}

		//-----------------------------------------------------------------------------
		protected override void CustomDispose()
		{
			DeregisterIapStoreListeners();
		}

		//-----------------------------------------------------------------------------
		protected override Sprite CustomContextIcon(StoreContextModel context)
		{
			return GetProductIconFromString(context.DisplayedStoreIcon);
		}

		//-----------------------------------------------------------------------------
		protected override Sprite CustomGetProductIcon(StoreProductLayoutModel layout)
		{
			return GetProductIconFromString(layout.PanelIcon);
		}

		//-----------------------------------------------------------------------------
		public Sprite GetProductIconFromString(string iconName)
		{
			// Lookup order is the store bundle, then the sale bundle, then the store's MissingIcon
			// asset, then a 4x4 sprite cut from the white texture.
			if (AssetManager.DoesBundleContainAsset(STORE_BUNDLE, iconName))
			{
				return AssetManager.LoadAsset<Sprite>(STORE_BUNDLE, iconName);
			}

			if (AssetManager.DoesBundleContainAsset(BUNDLE_ID_STORE_SALE, iconName))
			{
				return AssetManager.LoadAsset<Sprite>(BUNDLE_ID_STORE_SALE, iconName);
			}

			if (AssetManager.DoesBundleContainAsset(STORE_BUNDLE, MISSING_ICON_ASSET_ID))
			{
				return AssetManager.LoadAsset<Sprite>(STORE_BUNDLE, MISSING_ICON_ASSET_ID);
			}

			//store is missing icon asset we make a blank texture from white
			return Sprite.Create(Texture2D.whiteTexture, new Rect(0, 0, 4, 4), Vector2.zero);
		}


		//-----------------------------------------------------------------------------
		public static StoreContextModel TryGetContext(Context context)
		{
			return StoreManager.TryGetContext(context.ToString());
		}

		//-----------------------------------------------------------------------------
		public static void Show(Context context, 
			string argStoreShowContextString)
		{
			StoreManager.Show(context.ToString(), argStoreShowContextString);
		}

		//-----------------------------------------------------------------------------
		protected override void CustomRequestPurchase(StoreProductModel product, 
			string purchaseContextString, 
			string storeShowContext,
			bool ignoreConfirmationDialog = false)
		{
			// Fires before any check, so rejected and canceled requests are counted too.
			FunnelAnalyticsManager.FirePurchaseFunnelEvent("00200_iap_click", "package", product.ProductId);
			lastPurchaseContext = purchaseContextString;

			HugoPlayerModel playerModel = BaseManager<PlayerDataManager>.Instance.GetBasePlayerModel() as HugoPlayerModel;
			// Currency products are rejected before any dialog when the sale-adjusted cost exceeds
			// the player's total. A null player or product also fails here, with the
			// insufficient-currency result.
			if (!product.IsRealCashPurchase() 
				&& !HasEnoughResourcesForRedemptionPurchase(playerModel, product))
			{
				StorePurchaseFinalized(product, StorePurchasedFinalizedResult.FAIL_INSUFFICIENT_CURRENCY);
				return;
			}

			// Real-money products skip the confirmation dialog.
			if (product.IsRealCashPurchase())
			{
				HugoAnalyticsHelper.LogGenericEvent("purchase_proxy", "iap_click", "context", storeShowContext);
				OnPurchaseItemConfirmed(product);
				return;
			}

			if (ignoreConfirmationDialog)
			{
				OnPurchaseItemConfirmed(product);
				return;
			}

			// A request that arrives while a dialog is open is dropped. If ShowDialog returns
			// nothing of this type, no handlers attach and the request ends without a result.
			if (currentConfirmationDialog == null)
			{
				currentConfirmationDialog = UIDialogManager.ShowDialog("PurchaseConfirmDialog", product) as PurchaseConfirmDialog;
				if (currentConfirmationDialog != null)
				{
					currentConfirmationDialog.OnPurchaseConfirmed += OnPurchaseItemConfirmed;
					currentConfirmationDialog.OnPurchaseCanceled += OnPurchaseItemCanceled;
				}
			}
		}

		void OnPurchaseItemCanceled(StoreProductModel prodcut)
		{
			// Canceling only detaches and closes the dialog; no result or event is raised.
			CleanUpconfirmationDialog();
		}

		private string GetFinalProductIdIncludingSales(StoreProductModel argModel)
		{
			string productIdToBuy = argModel.ProductId;
			// A sale entry with a replacement id buys that product instead; percent sales keep the
			// original id.
			SaleProductEntryModel saleEntry = StoreManager.Sales.GetSaleDataForProduct(argModel);
			if (saleEntry != null
				&& !string.IsNullOrEmpty(saleEntry.ReplacementProductId))
			{
				productIdToBuy = saleEntry.ReplacementProductId;
			}
			return productIdToBuy;
		}

		void OnPurchaseItemConfirmed(StoreProductModel product)
		{
			// Detaches and closes first; this does nothing when confirmation was skipped.
			CleanUpconfirmationDialog();

			if (product != null)
			{
				if (product.IsRealCashPurchase())
				{
					// The scrim stays up until StorePurchaseFinalized closes it from an IAP
					// success or failure event.
					UIDialogManager.ShowDialog("WaitingScrim");
					string productIdToBuy = GetFinalProductIdIncludingSales(product);
					// The original id travels with the purchase so the IAP events can map back to
					// this product.
					iapStoreBridge.BuyProduct(productIdToBuy, product.ProductId);
				}
				else // buy with currency
				{
					HugoPlayerModel playerModel = (BaseManager<PlayerDataManager>.Instance 
						as HugoPlayerDataManager).GetPlayerModel();
					// Both coin counts are read before BuyQuavinixProduct runs and go to the
					// redeem analytics event.
					ulong coinBefore = playerModel.PaidAmount(InventoryDataModel.InventoryItemType.Coins);
					ulong coinAfter = playerModel.Amount(InventoryDataModel.InventoryItemType.Coins);

					BuyQuavinixProduct(playerModel, product);

					HugoAnalyticsHelper.LogRedeemCoinsEvent(coinBefore, coinAfter, playerModel, product, lastPurchaseContext);

					List<string> ids = new List<string>();
					List<int> amounts = new List<int>();
					// Builds matching id and amount arrays, one entry per granted item, for the
					// redeem log.
					foreach (StoreProductModel.InventoryQuantity item in product.Items)
					{
						ids.Add(item.InventoryID);
						amounts.Add(item.Amount);
					}
					AppsFlyerManager.LogRedeem(ids.ToArray(), amounts.ToArray(), product.ProductId);
				}
			}
			else
			{
				Log.Warning(Log.STORE_MANAGER_CHANNEL, "Attempted to purchase a null product!");
			}
		}

		//-----------------------------------------------------------------------------
		private void CleanUpconfirmationDialog()
		{
			// Unsubscribes before closing so a later confirm or cancel from this dialog cannot
			// call back in.
			if (currentConfirmationDialog != null)
			{
				currentConfirmationDialog.OnPurchaseConfirmed -= OnPurchaseItemConfirmed;
				currentConfirmationDialog.OnPurchaseCanceled -= OnPurchaseItemCanceled;

				UIDialogManager.CloseDialog("PurchaseConfirmDialog");
				currentConfirmationDialog = null;
			}
		}

		//-----------------------------------------------------------------------------
		private bool HasEnoughResourcesForRedemptionPurchase(HugoPlayerModel argPlayerModel,
			StoreProductModel argProductPurchased)
		{
			bool hasEnough = false;
			if (argPlayerModel != null && argProductPurchased != null)
			{
				// Compares the player's total of the product's own currency with the sale-adjusted
				// cost.
				ulong costIncludingSale = GetFinalCostIncludingSale(argProductPurchased);
				InventoryDataModel.InventoryItemType currencyKey = InventoryDataModel.KeyFromString(argProductPurchased.Currency);
				ulong currencyAmount = argPlayerModel.TotalAmount(currencyKey);
				if (currencyAmount >= costIncludingSale)
				{
					hasEnough = true;
				}
			}
			return hasEnough;
		}

		//-----------------------------------------------------------------------------
		private ulong GetFinalCostIncludingSale(StoreProductModel argProductPurchased)
		{
			// For a replacement sale, uses the replacement product's cost, or the base cost if
			// that id is unknown. For a percent sale, subtracts the rounded discount: cost 250 at
			// 0.2 gives 250 - 50 = 200.
			ulong costIncludingSale = (ulong)argProductPurchased.Cost;
			SaleProductEntryModel saleModel =
				StoreManager.Sales.GetSaleDataForProduct(argProductPurchased);
			if (saleModel != null)
			{
				if (!string.IsNullOrEmpty(saleModel.ReplacementProductId))
				{
					StoreProductModel replacementProdModel =
						StoreManager.Instance.GetProductFromId(saleModel.ReplacementProductId);

					if (replacementProdModel != null)
					{
						costIncludingSale = (ulong)replacementProdModel.Cost;
					}
				}
				//percent sale
				else
				{
					costIncludingSale = (ulong)(argProductPurchased.Cost -
						Mathf.RoundToInt(argProductPurchased.Cost * saleModel.PercentDiscount));
				}
			}
			return costIncludingSale;
		}

		//-----------------------------------------------------------------------------
		private void BuyQuavinixProduct(HugoPlayerModel argPlayerModel,
			StoreProductModel argProductPurchased)
		{
			if (argPlayerModel != null && argProductPurchased != null)
			{
				// Funds are checked again at confirmation, because the request-time check ran
				// before the dialog.
				if (HasEnoughResourcesForRedemptionPurchase(argPlayerModel,
						argProductPurchased))
				{
					ProcessValidPurchase(argPlayerModel, argProductPurchased);

					StorePurchaseFinalized(argProductPurchased, StorePurchasedFinalizedResult.SUCCESS);
				}
				else
				{
					StorePurchaseFinalized(argProductPurchased, StorePurchasedFinalizedResult.FAIL_INSUFFICIENT_CURRENCY);
				}
			}
			else
			{
				// A null player or product never reaches a charge and finalizes as invalid.
				StorePurchaseFinalized(argProductPurchased, StorePurchasedFinalizedResult.FAIL_INVALID_PLAYER_OR_PRODUCT);
			}
		}

		//-----------------------------------------------------------------------------
		private void ProcessValidPurchase(HugoPlayerModel argPlayerModel,
			StoreProductModel argProductPurchased)
		{
			if (argPlayerModel != null && argProductPurchased != null)
			{
				//deduct the currency used to purchase this item
				if (!argProductPurchased.IsRealCashPurchase())
				{
					// Charges the same sale-adjusted cost that the funds check used.
					ulong costIncludingSale = GetFinalCostIncludingSale(argProductPurchased);
					InventoryDataModel.InventoryItemType currencyKey = InventoryDataModel.KeyFromString(argProductPurchased.Currency);
					argPlayerModel.DecreaseAmount(currencyKey, costIncludingSale);
				}

				//increase the item(s) we have purchased
				for (int i = 0; i < argProductPurchased.Items.Length; ++i)
				{
					StoreProductModel.InventoryQuantity item = argProductPurchased.Items[i];
					InventoryDataModel.InventoryItemType itemKey = InventoryDataModel.KeyFromString(item.InventoryID);
					// Real-money grants go to the paid balance, and currency grants go to the
					// regular balance.
					if (argProductPurchased.IsRealCashPurchase())
					{
						argPlayerModel.IncreasePaidAmount(itemKey, (ulong)item.Amount);
					}
					else
					{
						argPlayerModel.IncreaseAmount(itemKey, (ulong)item.Amount);
					}
				}

				//save is successful, lets save off the player model, should stay in TC, but for legacy sakes, we will play it safe (right now TC checkpoint save (1), store (?))
				BaseManager<PlayerDataManager>.Instance.SaveData(true);
			}
		}

		//-----------------------------------------------------------------------------
		private void StorePurchaseFinalized(StoreProductModel argProduct, 
			StorePurchasedFinalizedResult argResult)
		{
			// The scrim is closed for real-money products or a null product (an unknown IAP id);
			// currency purchases never open it.
			if (argProduct != null)
			{
				if (argProduct.IsRealCashPurchase())
				{
					HugoAnalyticsHelper.LogGenericEvent("purchase_proxy", "iap_purchase_confirm", "context", StoreManager.StoreShowContextString);
					UIDialogManager.CloseDialog("WaitingScrim");
				}
			}
			else
			{
				UIDialogManager.CloseDialog("WaitingScrim");
			}

			if (argResult != StorePurchasedFinalizedResult.SUCCESS)
			{
				// Every non-success result opens the error dialog, with the result as its
				// argument.
				UIDialogManager.ShowDialog("PurchaseErrorDialog", argResult);
			}

			// Raised last, after the dialogs, for success and failure alike.
			if (OnAnyPurchaseFinalized != null)
			{
				OnAnyPurchaseFinalized(argProduct, argResult);
			}
		}

		//-----------------------------------------------------------------------------
		private void RegisterIapStoreListeners()
		{
			// Attached in CustomInitialize and detached in CustomDispose; both must name the same
			// handler pairs.
			iapStoreBridge.OnStorePurcahseSuccess += HandleOnIapStorePurcahseSuccess;
			iapStoreBridge.OnStorePurchaseFailed += HandleOnIapStorePurchaseFailed;
		}

		//-----------------------------------------------------------------------------
		private void DeregisterIapStoreListeners()
		{
			iapStoreBridge.OnStorePurcahseSuccess -= HandleOnIapStorePurcahseSuccess;
			iapStoreBridge.OnStorePurchaseFailed -= HandleOnIapStorePurchaseFailed;
		}

		//-----------------------------------------------------------------------------
		void HandleOnIapStorePurchaseFailed(QuavinixIAPProduct arg1, QuavinixIAPPurchaseFailureReason arg2)
		{
			// The product is null if the id is unknown; StorePurchaseFinalized still closes the
			// scrim in that case.
			StoreProductModel prod = GetProductFromId(arg1.definition.originalPurchaseProductId);
			StorePurchaseFinalized(prod, StorePurchasedFinalizedResult.FAIL_IAP_STORE_FAILED);
		}

		//-----------------------------------------------------------------------------
		void HandleOnIapStorePurcahseSuccess(QuavinixIAPProduct arg1)
		{
			UIDialogManager.ShowDialog("PurchaseSuccessDialog");

			// Looks up the original id passed to BuyProduct, not the sale replacement id.
			StoreProductModel prod = GetProductFromId(arg1.definition.originalPurchaseProductId);

			HugoPlayerModel playerModel = (BaseManager<PlayerDataManager>.Instance as HugoPlayerDataManager).GetPlayerModel();
			ulong coinBefore = playerModel.PaidAmount(InventoryDataModel.InventoryItemType.Coins);
			ulong coinAfter = playerModel.Amount(InventoryDataModel.InventoryItemType.Coins);

			// Runs before the null check and does nothing for a null product, which then finalizes
			// as invalid.
			ProcessValidPurchase(playerModel, prod);
			
			if (prod != null)
			{
				HugoAnalyticsHelper.LogPurchaseEvent(coinBefore, coinAfter, playerModel, prod, lastPurchaseContext);

				List<string> ids = new List<string>();
				List<int> amounts = new List<int>();
				foreach(StoreProductModel.InventoryQuantity item in prod.Items)
				{
					ids.Add(item.InventoryID);
					amounts.Add(item.Amount);
				}
				// Reports the base product's Cost along with matching amount and id arrays.
				AppsFlyerManager.LogPurchase(prod.Cost, amounts.ToArray(), ids.ToArray(), prod.ProductId);

				StorePurchaseFinalized(prod, StorePurchasedFinalizedResult.SUCCESS);
			}
			else
			{
				StorePurchaseFinalized(prod, StorePurchasedFinalizedResult.FAIL_INVALID_PLAYER_OR_PRODUCT);
			}
		}

		//-----------------------------------------------------------------------------
		public string GetStoreIconForInventoryKey(string argInventoryItemID)
		{
			// Exact, case-sensitive matches; unknown ids return an empty string, and a null id
			// throws.
			if (argInventoryItemID.Equals("Coins"))
			{
				return "Store_Icon_Coin";
			}
			else if (argInventoryItemID.Equals("radial_boost"))
			{
				return "Store_Icon_Radial";
			}
			else if (argInventoryItemID.Equals("linear_boost"))
			{
				return "Store_Icon_Linear";
			}
			else if (argInventoryItemID.Equals("rainbow_boost"))
			{
				return "Store_Icon_Rainbow";
			}
			else if (argInventoryItemID.Equals("shuffle_boost"))
			{
				return "Store_Icon_Shuffle";
			}
			else if (argInventoryItemID.Equals("slingshot_boost"))
			{
				return "Store_Icon_Slingshot";
			}
			return String.Empty;
		}

		public string GetDisplayNameForInventoryKey(string argInventoryItemID)
		{
			// Uses the same ids as GetStoreIconForInventoryKey; unknown ids return an empty
			// string.
			if (argInventoryItemID.Equals("Coins"))
			{
				return "Coins";
			}
			else if (argInventoryItemID.Equals("radial_boost"))
			{
				return "Radial Boost";
			}
			else if (argInventoryItemID.Equals("linear_boost"))
			{
				return "Linear Boost";
			}
			else if (argInventoryItemID.Equals("rainbow_boost"))
			{
				return "Rainbow Boost";
			}
			else if (argInventoryItemID.Equals("shuffle_boost"))
			{
				return "Shuffle";
			}
			else if (argInventoryItemID.Equals("slingshot_boost"))
			{
				return "Slingshot";
			}
			return String.Empty;
		}

	}
}
