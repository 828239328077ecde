/*
 * Serializable store layout data: a store with three sale criteria slots and named contexts, each
 * listing tabs and product layouts, plus a manifest pairing an epoch number with the product list.
 */
using System.Collections.Generic;

namespace Quavinix
{
    [System.Serializable]
    public class StoreContextModel
    {
        public string ContextName;
        public string DisplayedStoreName;
        public string DisplayedStoreIcon;
        public string[] ContextTabs;
        public StoreProductLayoutModel[] Products;

        public StoreContextModel() { }
    }

    [System.Serializable]
    public class StoreManifest
    {
        public int Epoch;
        public List<StoreProductModel> Products;

        public StoreManifest() { }
    }

    [System.Serializable]
    public class StoreModel
    {
        public StoreSaleCriteriaModel Sale1;
        public StoreSaleCriteriaModel Sale2;
        public StoreSaleCriteriaModel Sale3;

        public StoreContextModel[] Contexts;

        public StoreModel() { }
    }
}
