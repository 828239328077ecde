/*
 * On show, builds a coin store of six CoinPackageView items in rows of three, with amounts and
 * prices taken from each item's position. On close, destroys them.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MoreCoinsUIDialog : OverlayUIDialog
{
    public GameObject GroupPrefab;
    public GameObject PackagePrefab;
    public VerticalLayoutGroup VerticalGroup;
    public Button _closeButton;
    public TextMeshProUGUI _title;

    List<GameObject> _groups = new List<GameObject>();
    List<GameObject> _packages = new List<GameObject>();
    int groupSize = 3;

    public override void Construct()
    {
    }

    protected override void InternalShowDialog()
    {
        if (_closeButton)
        {
            _closeButton.onClick.AddListener(OnClosePressed);
        }

        if (_title)
        {
            _title.SetText("BUY COINS!");
        }

        // i takes 0 and 3 and j runs 0 to 2, so i + j runs 0 to 5: coins 100 to 600 and prices
        // 0.99 to 5.99. The ID joins i and j as text; for example, i 3 and j 2 give Package_32.
        for (int i = 0; i < 6; i += groupSize)
        {
            var group = Instantiate(GroupPrefab, VerticalGroup.gameObject.transform);
            _groups.Add(group);

            for (int j = 0; j < groupSize; ++j)
            {
                var package = Instantiate(PackagePrefab, group.transform);
                _packages.Add(package);

                var packageView = package.GetComponent<CoinPackageView>();
                if (packageView)
                {
                    packageView.Setup((i + j) * 100 + 100, (i + j) + 0.99f, "Package_" + i + j);
                }
            }
        }
    }

    /// <summary>
    /// Removes the listener and destroys the created rows and packages before closing.
    /// </summary>
    public void OnClosePressed()
    {
        GenericAudioPlayer.PlaySFX("SFX_ui_generic_x_to_close");

        if (_closeButton)
        {
            _closeButton.onClick.RemoveListener(OnClosePressed);
        }

        foreach (var g in _groups)
        {
            Object.DestroyObject(g);
        }

        foreach (var p in _packages)
        {
            Object.DestroyObject(p);
        }

        UIDialogManager.CloseDialog("CoinStoreDialog");
    }
}
