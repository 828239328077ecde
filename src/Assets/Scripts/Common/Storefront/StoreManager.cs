/*
 * Sets up the game's store and routes store requests to the subclass that implements them.
 * Initialize clears the static products, sales and show context, gives the instance the platform
 * bridge, runs the subclass bundle load, reads products and the store model from the store bundle,
 * then starts the bridge with the real-cash product ids. TryGetContext, IsContextEnabled and Show
 * read the loaded store model, so they only work after Initialize. Show records where the store
 * was opened from, and RequestPurchase later passes that string on. Purchases and icons go to
 * virtual Custom methods, which do nothing or return null here.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Purchasing;

namespace Quavinix
{
	/// <summary>
	/// The game's store: the products and store contexts read from the store bundle, the sales, showing the store
	/// dialog for a context and passing purchase requests on to the game's store (CustomRequestPurchase).
	/// Real cash products are bought through the platform store bridge.
	/// </summary>
	public class StoreManager : BaseManager<StoreManager>
	{
		//-----------------------------------------------------------------------------
		public const string STORE_BUNDLE = "store";
		public const string ASSET_ID_STORE_MANIFEST = "StoreManifest";
		public const string ASSET_ID_STORE_MODEL = "StoreModel";
		public const string STORE_DIALOG = "CombinedStoreDialog";

		public static Dictionary<string, StoreProductModel> Products { get; private set; }
		public static SaleContainerModel Sales { get; set; }
		public static string StoreShowContextString { get; private set; }

		protected IStorePlatformBridge iapStoreBridge;
		protected StoreModel storeModel;

		//-----------------------------------------------------------------------------
		public static void Initialize(IStorePlatformBridge bridge)
		{
			// These are static, so a second Initialize replaces the earlier data instead of adding
			// to it.
			Products = new Dictionary<string, StoreProductModel>();
			Sales = new SaleContainerModel();
			StoreShowContextString = string.Empty;

			Instance.iapStoreBridge = bridge;
			// The subclass bundle load runs before LoadStoreData reads from STORE_BUNDLE.
			Instance.CustomLoadStoreBundles();
			Instance.LoadStoreData();
			Instance.CustomInitialize();

			List<string> consumableIds = new List<string>();
			// Only real-cash products reach the bridge, as consumables; with none, an empty list
			// is still passed.
			foreach (StoreProductModel product in Products.Values)
			{
				if (product.IsRealCashPurchase())
				{
					consumableIds.Add(product.ProductId);
				}
			}

			// The handlers are subscribed before bridge.Initialize, so a result raised during that
			// call is still heard.
			bridge.OnStoreInitializationSuccess += Instance.OnStoreInitializationSuccess;
			bridge.OnStoreInitializationFailed += Instance.OnStoreInitializationFailed;
			bridge.Initialize(consumableIds, new List<ProductDefinition>());
		}

		//-----------------------------------------------------------------------------
		private void LoadStoreData()
		{
			// Without a manifest Products stays empty; when two products share a ProductId, the
			// later one overwrites the earlier.
			if (AssetManager.DoesBundleContainAsset(STORE_BUNDLE, ASSET_ID_STORE_MANIFEST))
			{
				StoreManifest manifest = AssetManager.LoadJson<StoreManifest>(STORE_BUNDLE, ASSET_ID_STORE_MANIFEST);
				foreach (StoreProductModel product in manifest.Products)
				{
					Products[product.ProductId] = product;
				}
			}

			// An empty StoreModel stays in place when the bundle lacks the model asset.
			storeModel = new StoreModel();
			if (AssetManager.DoesBundleContainAsset(STORE_BUNDLE, ASSET_ID_STORE_MODEL))
			{
				storeModel = AssetManager.LoadJson<StoreModel>(STORE_BUNDLE, ASSET_ID_STORE_MODEL);
			}
		}

		//-----------------------------------------------------------------------------
		private void OnStoreInitializationSuccess()
		{
			Log.Show(Log.STORE_MANAGER_CHANNEL, "Platform store initialized");
		}

		private void OnStoreInitializationFailed(QuavinixIAPStoreInitFailureReason reason)
		{
			Log.Warning(Log.STORE_MANAGER_CHANNEL, "Platform store failed to initialize: " + reason);
		}

		//-----------------------------------------------------------------------------
		public StoreProductModel GetProductFromId(string productId)
		{
			StoreProductModel product;
			// An unknown id gives null, and RequestPurchase passes that null on to
			// CustomRequestPurchase.
			Products.TryGetValue(productId, out product);
			return product;
		}

		//-----------------------------------------------------------------------------
		public static StoreContextModel TryGetContext(string contextName)
		{
			// With no contexts this returns null; when names repeat, the first match wins.
			if (Instance.storeModel.Contexts != null)
			{
				foreach (StoreContextModel context in Instance.storeModel.Contexts)
				{
					if (context.ContextName == contextName)
					{
						return context;
					}
				}
			}
			return null;
		}

		//-----------------------------------------------------------------------------
		/// A sale context is enabled while its sale criteria hold; every other context always is.
		public static bool IsContextEnabled(StoreContextModel context)
		{
			// Only the three sale context names map to criteria (SALE1 to Sale1, and so on); any
			// other name gets null and counts as enabled.
			StoreSaleCriteriaModel criteria = Instance.GetSaleCriteria(context.ContextName);
			if (criteria == null)
			{
				return true;
			}

			switch (criteria.Enablement)
			{
				case StoreSaleCriteriaModel.SaleEnablement.DateRange:
					// Both ends are inclusive: with EpochStart 100, EpochEnd 200 and now 200, the
					// context is enabled.
					int now = Core.EpochTime();
					return criteria.EpochStart <= now && now <= criteria.EpochEnd;

				case StoreSaleCriteriaModel.SaleEnablement.Campaign:
					CampaignModel campaign;
					// A campaign name missing from the campaign data disables the context; the
					// campaign window is compared in UTC, both ends inclusive.
					if (!GlobalGameDataManager.CampaignData.Campaigns.TryGetValue(criteria.CampaignName, out campaign))
					{
						return false;
					}
					return campaign.startDate <= DateTime.UtcNow && DateTime.UtcNow <= campaign.endDate;

				default:
					return true;
			}
		}

		private StoreSaleCriteriaModel GetSaleCriteria(string contextName)
		{
			switch (contextName)
			{
				case StoreSaleCriteriaModel.CONTEXT_NAME_SALE1:
					return storeModel.Sale1;
				case StoreSaleCriteriaModel.CONTEXT_NAME_SALE2:
					return storeModel.Sale2;
				case StoreSaleCriteriaModel.CONTEXT_NAME_SALE3:
					return storeModel.Sale3;
				default:
					return null;
			}
		}

		//-----------------------------------------------------------------------------
		/// Opens the store on the given context; storeShowContext says where the store was opened from (for analytics).
		public static void Show(string contextName, string storeShowContext)
		{
			// This is stored before the dialog opens; a later RequestPurchase sends it along as
			// the store show context.
			StoreShowContextString = storeShowContext;

			// An unknown context name hands the dialog a null context.
			UIDialogManager.ShowDialog(STORE_DIALOG, TryGetContext(contextName));
		}

		//-----------------------------------------------------------------------------
		public static void RequestPurchase(string productId, string purchaseContextString, bool ignoreConfirmationDialog)
		{
			StoreProductModel product = Instance.GetProductFromId(productId);
			// The base CustomRequestPurchase is empty, so the purchase happens only in an
			// override.
			Instance.CustomRequestPurchase(product, purchaseContextString, StoreShowContextString, ignoreConfirmationDialog);
		}

		//-----------------------------------------------------------------------------
		public static Sprite GetProductIcon(StoreProductLayoutModel layout)
		{
			return Instance.CustomGetProductIcon(layout);
		}

		public static Sprite GetContextIcon(StoreContextModel context)
		{
			return Instance.CustomContextIcon(context);
		}

		//-----------------------------------------------------------------------------
		protected override void BaseCustomDispose()
		{
			// Disposal only unloads the subclass bundles; the static Products, Sales and show
			// context keep their values.
			CustomUnloadStoreBundles();
		}

		//-----------------------------------------------------------------------------
		// Extension points for the game's store
		protected virtual void CustomLoadStoreBundles() { }

		protected virtual void CustomUnloadStoreBundles() { }

		protected virtual void CustomInitialize() { }

		/// <summary>
		/// With no override, the icon getters return null.
		/// </summary>
		protected virtual Sprite CustomContextIcon(StoreContextModel context) { return null; }

		protected virtual Sprite CustomGetProductIcon(StoreProductLayoutModel layout) { return null; }

		protected virtual void CustomRequestPurchase(StoreProductModel product,
			string purchaseContextString,
			string storeShowContext,
			bool ignoreConfirmationDialog = false)
		{
		}
	}
}
