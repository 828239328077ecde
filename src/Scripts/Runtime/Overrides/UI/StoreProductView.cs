using Quavinix;

using UnityEngine;
using UnityEngine.UI;
#if UNITY_PURCHASING
using UnityEngine.Purchasing;
#endif

using TMPro;

// ******************************************************************************
// * StoreProductView -
// ******************************************************************************
public class StoreProductView : MonoBehaviour
{
	// Public Properties
	// -----------------
	public StoreProductLayoutModel Layout { get; private set; }
	public StoreProductModel       Product { get; private set; }
	public SaleProductEntryModel   Sale    { get; private set; }

	// Public Data
	// -----------
	public Image           Coin;
	public TextMeshProUGUI PreSaleCost;
	public TextMeshProUGUI SaleCost;
	public TextMeshProUGUI SaleFlagText;
	public TextMeshProUGUI Cost;
	public TextMeshProUGUI Purchase;
	public Image           Icon;
	public Image           FlagImg;
	public Button          ProductButton;
	public Image           ButtonFrame;
	public Image           BackingImage;
	public Image           SaleStrikethroughImage;

	// Private Data
	// ---------
	StoreContextModel context;


	// ******************************************************************************
	// * Populate
	// ******************************************************************************
	public void Populate( StoreProductLayoutModel layout, StoreContextModel argContext )
	{
		// Setup Context for product ...
		context = argContext;

		// Store Layout
		Layout  = layout;

		// Store Product
		Product = StoreManager.Products[ Layout.ProductId ];

		// Setup Purchase Name
		Purchase.SetText( Product.DisplayName );

		// Setup Purchase Cost
		Cost.SetText( Product.GetDisplayStringForCost() );

		// Setup Icon
		Icon.sprite = StoreManager.GetProductIcon( layout );

		// Do we have a Sale active for this item?
		Sale = StoreManager.Sales.GetSaleDataForProduct( Product );

		// SALE?
		if( Sale != null )
		{
			// Open The SALE Inventory
			AssetManager.LoadBundle( Sale.BundleIdSaleAssetBundle );

			if( SaleCost != null )
			{
				// Setup Sale Flag
				SaleCost.SetText( Sale.GetSaleDisplayCost( Product ) );
			}

			if( PreSaleCost != null )
			{
				// Setup Sale Flag
				PreSaleCost.SetText( Product.GetDisplayStringForCost() );
			}

			if( SaleFlagText != null )
			{
				// Setup Sale Flag
				SaleFlagText.SetText( Sale.FlagText );
			}

			// Setup Which Costs to Display
			SafeSetActive( new MonoBehaviour[]{ SaleCost, SaleStrikethroughImage, PreSaleCost }, true );
			SafeSetActive( Cost, false );

			SetupSaleFlagImage(         Sale );
			SetupSaleButtonImage(       Sale );
			SetupSaleBackingImage(      Sale );
			SetupButtonFrameImage(      Sale );
		}
		else
		{
			// Flag off the misc items
			SafeSetActive( new MonoBehaviour[]{ SaleCost, SaleFlagText, FlagImg, ButtonFrame, PreSaleCost, SaleStrikethroughImage }, false );
		}
	}

	private void SafeSetActive( MonoBehaviour[] behaviours, bool flag )
	{
		for( int i = 0; i < behaviours.Length; i++ )
		{
			SafeSetActive( behaviours[ i ], flag );
		}
	}

	private void SafeSetActive( MonoBehaviour behaviour, bool flag )
	{
		if( behaviour != null )
		{
			behaviour.gameObject.SetActive( flag );
		}
	}


	// ******************************************************************************
	// * SetupSaleFlagImage
	// ******************************************************************************
	void SetupSaleFlagImage( SaleProductEntryModel argSaleModel )
	{
		// If we have a Flag Asset Then Display it otherwise hide it for this item
		string tmpSaleFlagSprite = argSaleModel.AssetIdSaleFlag + Layout.Size.ToString();

		if( AssetManager.DoesBundleContainAsset( argSaleModel.BundleIdSaleAssetBundle, tmpSaleFlagSprite ) )
		{
			// Show the sale flag ...
			if( FlagImg != null )
			{
				Sprite tmpFlagSprite = AssetManager.LoadAsset<Sprite>( argSaleModel.BundleIdSaleAssetBundle, tmpSaleFlagSprite );

				FlagImg.sprite = tmpFlagSprite;

				FlagImg.gameObject.SetActive( true );
			}
		}
		else
		{
			// Hide the sale flag ...
			SafeSetActive( FlagImg, false );
		}
	}


	// ******************************************************************************
	// * SetupSaleButtonImage
	// ******************************************************************************
	void SetupSaleButtonImage( SaleProductEntryModel argSaleModel )
	{
		if( AssetManager.DoesBundleContainAsset( argSaleModel.BundleIdSaleAssetBundle, argSaleModel.AssetIdSaleButtonUp ) == true &&
		    AssetManager.DoesBundleContainAsset( argSaleModel.BundleIdSaleAssetBundle, argSaleModel.AssetIdSaleButtonDown ) == true )
		{
			Sprite tmpButtonUpSprite   = AssetManager.LoadAsset<Sprite>( argSaleModel.BundleIdSaleAssetBundle, argSaleModel.AssetIdSaleButtonUp );
			Sprite tmpButtonDownSprite = AssetManager.LoadAsset<Sprite>( argSaleModel.BundleIdSaleAssetBundle, argSaleModel.AssetIdSaleButtonDown );

			if( ProductButton != null )
			{
				ProductButton.image.sprite = tmpButtonUpSprite;

				SpriteState tmpSpriteState = ProductButton.spriteState;
				tmpSpriteState.pressedSprite = tmpButtonDownSprite;

				ProductButton.spriteState = tmpSpriteState;
			}
		}
	}


	// ******************************************************************************
	// * SetupSaleBackingImage
	// ******************************************************************************
	void SetupSaleBackingImage( SaleProductEntryModel argSaleModel )
	{
		if( AssetManager.DoesBundleContainAsset( argSaleModel.BundleIdSaleAssetBundle, argSaleModel.AssetIdSaleBaking ) == true )
		{
			Sprite tmpBackingSprite = AssetManager.LoadAsset<Sprite>( argSaleModel.BundleIdSaleAssetBundle, argSaleModel.AssetIdSaleBaking );

			if( BackingImage != null )
			{
				BackingImage.sprite = tmpBackingSprite;
			}
		}
	}


	// ******************************************************************************
	// * SetupButtonFrameImage
	// ******************************************************************************
	void SetupButtonFrameImage( SaleProductEntryModel argSaleModel )
	{
		if( AssetManager.DoesBundleContainAsset( argSaleModel.BundleIdSaleAssetBundle, argSaleModel.AssetIdSaleButtonFrame ) == true )
		{
			Sprite tmpButtonFrameSprite = AssetManager.LoadAsset<Sprite>( argSaleModel.BundleIdSaleAssetBundle, argSaleModel.AssetIdSaleButtonFrame );

			if( ButtonFrame != null )
			{
				ButtonFrame.sprite = tmpButtonFrameSprite;

				ButtonFrame.gameObject.SetActive( true );
			}
		}
		else
		{
			// Hide the sale button frame ...
			SafeSetActive( ButtonFrame, false );
		}
	}


	// ******************************************************************************
	// * _onBuyClicked
	// ******************************************************************************
	public void _onBuyClicked()
	{
		GenericAudioPlayer.PlaySFX( "SFX_ui_generic_confirmation" );

		// Setup Context String ...
		string tmpContextStr = string.Empty;

		if( context != null )
		{
			tmpContextStr = context.ContextName;
		}

		// Request Purchase From Store
		StoreManager.RequestPurchase( Layout.ProductId, tmpContextStr, false );
	}
}
