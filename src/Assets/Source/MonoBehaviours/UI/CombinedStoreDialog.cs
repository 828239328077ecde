/*
 * Builds a tabbed store from a root StoreContextModel. Each enabled context named in its
 * ContextTabs gets a tab under TabBar and a product panel under ProductAnchor, bound together. The
 * tab whose context name matches the root's becomes active. Showing fires an analytics event and
 * activates that tab; closing destroys all tabs and panels so the next Construct starts empty.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Quavinix
{
    public class CombinedStoreDialog : OverlayUIDialog
    {
        public Button CloseButton;

        public TextMeshProUGUI Title;

        public GameObject TabBar;
        public GameObject ProductAnchor;
        public Image Scrim;

        // Constants
        const int MAX_BLOCKS = 6;
        const string BUNDLE_ID = "commondialogs";
        const string TAB_PREFAB_NAME = "StoreTab";
        const string LAYOUT_PREFAB_NAME = "StoreProductLayout_3x2";

        StoreContextModel _rootContext;
        List<StoreTab> _tabs;
        StoreTab _activeTab;

        public override void Construct(params object[] data)
        {
            // Build Tabs
            _rootContext = data[0] as StoreContextModel;
            _tabs = new List<StoreTab>();
            var tabPrefab = AssetManager.LoadAsset<GameObject>(BUNDLE_ID, TAB_PREFAB_NAME);
            var panelPrefab = AssetManager.LoadAsset<GameObject>(BUNDLE_ID, LAYOUT_PREFAB_NAME);
            // Unknown contexts are logged and skipped, and disabled ones are skipped silently;
            // neither gets a tab or a panel.
            foreach (string contextName in _rootContext.ContextTabs)
            {
                var context = StoreManager.TryGetContext(contextName);
                if (context == null)
                {
                    Debug.LogWarning("CONTEXT NOT FOUND: " + contextName);
                    continue;
                }

                if (!StoreManager.IsContextEnabled(context))
                {
                    continue;
                }

                // Create uitab
                var tabGO = Instantiate(tabPrefab, TabBar.transform);
                var tab = tabGO.GetComponent<StoreTab>();
                _tabs.Add(tab);

                if (_rootContext.ContextName == contextName)
                {
                    _activeTab = tab;
                }

                // Create uiPanel
                var panelGO = Instantiate(panelPrefab, ProductAnchor.transform);
                var panel = panelGO.GetComponent<StorePanelView>();
                panel.Populate(context);

                // Bind tab to panel
                tab.Populate(context, OnTabActivated, panel);
            }
        }

        /// <summary>
        /// Every tab is told which context is now active so each can update itself, and the title
        /// changes to that context's display name.
        /// </summary>
        protected void OnTabActivated(StoreContextModel context)
        {
            foreach (StoreTab tab in _tabs)
            {
                tab.OnTabChanged(context);
            }

            Title.SetText(context.DisplayedStoreName);
        }

        protected override void InternalShowDialog()
        {
            FunnelAnalyticsManager.FirePurchaseFunnelEvent("00100_store_open", "context", _rootContext.ContextName);

            // Requires the root context to be among the enabled tabs, since only then is
            // _activeTab set.
            OnTabActivated(_activeTab.Context);
        }

        protected override void InternalCloseDialog()
        {
            ObjectUtil.DestroyAllChildren(TabBar.transform);
            ObjectUtil.DestroyAllChildren(ProductAnchor.transform);
        }

        // Button Handlers
        public void _closeClicked()
        {
            GenericAudioPlayer.PlaySFX("SFX_ui_generic_x_to_close");
            UIDialogManager.CloseDialog("CombinedStoreDialog");
        }
    }
}
