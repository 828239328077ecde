/*
 * Drives one pre-level powerup button. It reads how many of an inventory item the player owns,
 * then either toggles a selection flag or opens the store. Initialize stores the player model,
 * item type and store context, wires the click handler and a static purchase event, and draws the
 * first state. Shutdown must be called to drop both subscriptions, because the static event
 * otherwise keeps this view referenced. Every click and finalized purchase re-runs
 * UpdatePowerupButton, which picks the visible children from the owned count and the selection
 * flag.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Quavinix;

public class LevelEntryPowerupView : MonoBehaviour {
  public Button powerupButton;
  public TextMeshProUGUI powerupAmountText;
  public GameObject NumberObject;
  public GameObject CheckMarkObject;
  public GameObject ActiveBacking;
  public GameObject InactiveBacking;
  public GameObject PlusObject;
  private bool selected;
  private InventoryDataModel.InventoryItemType ItemType;
  private HugoPlayerModel playerModel;
  /// <summary>
  /// Store screen opened when nothing is owned; the Bundles value also disables the inventory
  /// lookup below.
  /// </summary>
  private HugoStoreManager.Context _context = HugoStoreManager.Context.Hearts;

  /// <summary>
  /// False for Misc items or the Bundles context, which forces OwnedPowerupCount to 0 so the button
  /// always acts as a purchase button.
  /// </summary>
  private bool ButtonHasInventoryAssociation {
    get {
      return this.ItemType != InventoryDataModel.InventoryItemType.Misc && this._context != HugoStoreManager.Context.Bundles;
    }
  }

  /// <summary>
  /// Read fresh on every access rather than cached, so it reflects the player model's current
  /// inventory. It is 0 when no model was given.
  /// </summary>
  private ulong OwnedPowerupCount {
    get {
      ulong num = 0;
      if (this.playerModel != null && this.ButtonHasInventoryAssociation)
        num = this.playerModel.TotalAmount(this.ItemType);
      return num;
    }
  }

  /// <summary>
  /// With the Misc item type the view never has an owned count, so it always shows the plus sign
  /// and opens the store.
  /// </summary>
  public void Initialize(HugoPlayerModel argPlayerModel, HugoStoreManager.Context context) {
    this.Initialize(argPlayerModel, context, InventoryDataModel.InventoryItemType.Misc);
  }

  public void Initialize(HugoPlayerModel argPlayerModel, HugoStoreManager.Context context, InventoryDataModel.InventoryItemType argItemType) {
    this.ItemType = argItemType;
    this.playerModel = argPlayerModel;
    this.selected = false;
    this._context = context;
    this.powerupButton.onClick.AddListener(new UnityEngine.Events.UnityAction(this.HandleOnPowerUpButtonClicked));
    HugoStoreManager.OnAnyPurchaseFinalized += new Action<StoreProductModel, HugoStoreManager.StorePurchasedFinalizedResult>(this.MiderelStoreManager_HandleOnAnyPurchaseFinalized);
    this.UpdatePowerupButton();
  }

  public void Shutdown() {
    // A freshly built delegate removes the earlier one because C# delegates compare equal by
    // target and method.
    this.powerupButton.onClick.RemoveListener(new UnityEngine.Events.UnityAction(this.HandleOnPowerUpButtonClicked));
    HugoStoreManager.OnAnyPurchaseFinalized -= new Action<StoreProductModel, HugoStoreManager.StorePurchasedFinalizedResult>(this.MiderelStoreManager_HandleOnAnyPurchaseFinalized);
  }

  /// <summary>
  /// Redraws after any purchase, not only one of this item, so a newly bought powerup shows its
  /// count.
  /// </summary>
  private void MiderelStoreManager_HandleOnAnyPurchaseFinalized(StoreProductModel argProduct, HugoStoreManager.StorePurchasedFinalizedResult argResult) {
    this.UpdatePowerupButton();
  }

  /// <summary>
  /// With at least one owned, the click toggles selection; with none, it opens the store for this
  /// view's context.
  /// </summary>
  public void HandleOnPowerUpButtonClicked() {
    GenericAudioPlayer.PlaySFX("SFX_ui_generic_confirmation");
    if (this.OwnedPowerupCount > 0UL)
      this.OnSelectButtonClicked();
    else
      this.OnPurchaseButtonClicked();
  }

  public void OnSelectButtonClicked() {
    this.selected = !this.selected;
    this.UpdatePowerupButton();
  }

  public void OnPurchaseButtonClicked() {
    Debug.Log((object) "OnPurchaseButtonClicked()");
    HugoStoreManager.Show(this._context, "pregame_dialog");
  }

  /// <summary>
  /// When some are owned, the text shows the count, the check mark and active backing follow the
  /// selection, the inactive backing and number show while unselected, and the plus hides. When
  /// none are owned, only the inactive backing and plus show. Each reference is null-checked, so a
  /// prefab may leave any of them unassigned.
  /// </summary>
  private void UpdatePowerupButton() {
    if (this.OwnedPowerupCount > 0UL) {
      if ((UnityEngine.Object) this.powerupAmountText != (UnityEngine.Object) null)
        this.powerupAmountText.text = this.OwnedPowerupCount.ToString();
      if ((UnityEngine.Object) this.CheckMarkObject != (UnityEngine.Object) null)
        this.CheckMarkObject.gameObject.SetActive(this.selected);
      if ((UnityEngine.Object) this.ActiveBacking != (UnityEngine.Object) null)
        this.ActiveBacking.gameObject.SetActive(this.selected);
      if ((UnityEngine.Object) this.InactiveBacking != (UnityEngine.Object) null)
        this.InactiveBacking.gameObject.SetActive(!this.selected);
      if ((UnityEngine.Object) this.NumberObject != (UnityEngine.Object) null)
        this.NumberObject.SetActive(!this.selected);
      if ((UnityEngine.Object) this.PlusObject != (UnityEngine.Object) null)
        this.PlusObject.gameObject.SetActive(false);
      // The early return only skips the final text toggle.
      if (!((UnityEngine.Object) this.powerupAmountText != (UnityEngine.Object) null))
        return;
      this.powerupAmountText.gameObject.SetActive(true);
    } else {
      if ((UnityEngine.Object) this.CheckMarkObject != (UnityEngine.Object) null)
        this.CheckMarkObject.gameObject.SetActive(false);
      if ((UnityEngine.Object) this.ActiveBacking != (UnityEngine.Object) null)
        this.ActiveBacking.gameObject.SetActive(false);
      if ((UnityEngine.Object) this.InactiveBacking != (UnityEngine.Object) null)
        this.InactiveBacking.gameObject.SetActive(true);
      if ((UnityEngine.Object) this.NumberObject != (UnityEngine.Object) null)
        this.NumberObject.SetActive(false);
      if ((UnityEngine.Object) this.PlusObject != (UnityEngine.Object) null)
        this.PlusObject.gameObject.SetActive(true);
      if (!((UnityEngine.Object) this.powerupAmountText != (UnityEngine.Object) null))
        return;
      this.powerupAmountText.gameObject.SetActive(false);
    }
  }

  public bool IsPowerupSelected() {
    return this.selected;
  }
}
