/*
 * Lays out a store context's products in six slots, three columns of two. Populate walks the
 * layouts in order with a running slot counter. AddProductView chooses a prefab from the product's
 * currency and panel size, checks that it fits at the current slot, places it in that slot's
 * column and advances the counter. A layout that fails any check is logged and skipped.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Quavinix
{
    public class StorePanelView : MonoBehaviour
    {
        const string BUNDLE_ID = "commondialogs";

        public GameObject FullLayout;

        public GameObject Column1;
        public GameObject Column2;
        public GameObject Column3;

        // Properties 

        public StoreContextModel Context { get; private set; }
        /// <summary>
        /// Reads through Context, so it needs Populate to have run.
        /// </summary>
        public StoreProductLayoutModel[] Layouts { get { return Context.Products; } }
        /// <summary>
        /// Holds only views that were actually created; skipped layouts add none.
        /// </summary>
        public List<StoreProductView> Views { get; private set; }

        public void Populate(StoreContextModel context)
        {
            Context = context;
            Views = new List<StoreProductView>();

            // Create View models
            int slot = 0;
            foreach (var layout in Layouts)
            {
                AddProductView(layout, ref slot);
            }
        }

        void AddProductView(StoreProductLayoutModel layout, ref int slot)
        {
            // Which Product?
            var product = StoreManager.Products[layout.ProductId];
            if (product == null)
            {
                Log.Warning(Log.STORE_MANAGER_CHANNEL, "ProductId not found: " + layout.ProductId);
                return;
            }

            // What prefab?
            string prefabName = string.Empty;
            // The currency match ignores case: cash selects the coin_ prefab family and coins
            // selects the product_ family. Any other currency is skipped.
            switch (product.Currency.ToLower())
            {
                case "cash":
                    prefabName = "coin_";
                    break;

                case "coins":
                    prefabName = "product_";
                    break;

                default:
                    Log.Warning(Log.STORE_MANAGER_CHANNEL, "Unsupported currency: " + product.Currency);
                    return;
            }

            // Advance slots
            int numSlotsOccupied = 0;
            // Size sets both the prefab suffix and the slot count: 1x1 uses one slot, 1x2 two, 2x2
            // four, and FullPage six with the 3x2 prefab. For example, a cash 2x2 product loads
            // coin_2x2.
            switch (layout.Size)
            {
                case StoreProductLayoutModel.PanelSize._1x1:
                    prefabName += "1x1";
                    numSlotsOccupied += 1;
                    break;

                case StoreProductLayoutModel.PanelSize._1x2:
                    prefabName += "1x2";
                    numSlotsOccupied += 2;
                    break;

                case StoreProductLayoutModel.PanelSize._2x2:
                    prefabName += "2x2";
                    numSlotsOccupied += 4;
                    break;

                case StoreProductLayoutModel.PanelSize.FullPage:
                    prefabName += "3x2";
                    numSlotsOccupied += 6;
                    break;
            }
            // Rejects a layout that would run past six slots; for example, a 1x2 at slot 5 needs 5
            // + 2 = 7.
            if (slot + numSlotsOccupied > 6)
            {
                Log.Warning(Log.STORE_MANAGER_CHANNEL, "Bad Layout. Illegal number of slots.");
                return;
            }

            // Load Prefab
            var prefab = AssetManager.LoadAsset<GameObject>(BUNDLE_ID, prefabName);
            if (prefab == null)
            {
                Log.Warning(Log.STORE_MANAGER_CHANNEL, "Missing prefab: " + prefabName);
                return;
            }

            GameObject parent = null;
            // Slots 0–1 go to Column1, 2–3 to Column2 and 4–5 to Column3. Slots 1, 3 and 5 are
            // second in their column and accept only 1x1. Slot 2 refuses FullPage, and slot 4
            // allows 1x1 or 1x2. Trace: a 2x2 at slot 0 moves the counter to 4, then a 1x2 at slot
            // 4 fills Column3 to 6.
            switch (slot)
            {
                case 0:
                    parent = Column1;
                    break;

                case 1:
                    parent = Column1;
                    if (layout.Size != StoreProductLayoutModel.PanelSize._1x1)
                    {
                        Log.Warning(Log.STORE_MANAGER_CHANNEL, "Bad Layout. Slot: " + slot.ToString());
                        return;
                    }
                    break;

                case 2:
                    parent = Column2;
                    if (layout.Size == StoreProductLayoutModel.PanelSize.FullPage)
                    {
                        Log.Warning(Log.STORE_MANAGER_CHANNEL, "Bad Layout. Slot: " + slot.ToString());
                        return;
                    }
                    break;

                case 3:
                    parent = Column2;
                    if (layout.Size != StoreProductLayoutModel.PanelSize._1x1)
                    {
                        Log.Warning(Log.STORE_MANAGER_CHANNEL, "Bad Layout. Slot: " + slot.ToString());
                        return;
                    }
                    break;

                case 4:
                    parent = Column3;
                    if (layout.Size != StoreProductLayoutModel.PanelSize._1x1 && layout.Size != StoreProductLayoutModel.PanelSize._1x2)
                    {
                        Log.Warning(Log.STORE_MANAGER_CHANNEL, "Bad Layout. Slot: " + slot.ToString());
                        return;
                    }
                    break;

                case 5:
                    parent = Column3;
                    if (layout.Size != StoreProductLayoutModel.PanelSize._1x1)
                    {
                        Log.Warning(Log.STORE_MANAGER_CHANNEL, "Bad Layout. Slot: " + slot.ToString());
                        return;
                    }
                    break;
            }
            // The slot advances only after every check passes, so a rejected layout leaves its
            // space to the next one.
            slot += numSlotsOccupied;

            // Create Product view
            var go = Instantiate(prefab, parent.transform);
            // For example, a 1x2 layout is named after its product ID followed by (_1x2).
            go.name = product.ProductId + "(" + layout.Size.ToString() + ")";

            var productView = go.GetComponent<StoreProductView>();
            productView.Populate(layout, Context);
            Views.Add(productView);
        }
    }
}
