/*
 * Lets the player choose between the client copy and the server copy of a conflicting save.
 * Construct takes the client model as data[0] and the server model as data[1]. Each show fills one
 * text column per model. The chosen model overwrites the live player data and is saved, then
 * OnSaveGameConflictResolved is raised and the dialog closes.
 */
using System;
using Quavinix;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SaveGameConflictDialog : OverlayUIDialog
{
    public event Action OnSaveGameConflictResolved;

    public TextMeshProUGUI clientDataLevelsText;
    public TextMeshProUGUI clientDataCoinsText;
    public TextMeshProUGUI clientDataCrystalsText;
    public TextMeshProUGUI clientDataNameText;
    public TextMeshProUGUI clientDataSaveTimeText;
    public Button chooseClientDataLeftBtn;

    public TextMeshProUGUI ServerTitleText;
    public Image FacebookIcon;
    public TextMeshProUGUI serverDataLevelsText;
    public TextMeshProUGUI serverDataCoinsText;
    public TextMeshProUGUI serverDataCrystalsText;
    public TextMeshProUGUI serverDataNameText;
    public TextMeshProUGUI serverDataSaveTimeText;
    public Button chooseServerDataRightBtn;

    private BasePlayerModel serverPlayerModel;
    private BasePlayerModel clientPlayerModel;
    
    public override void Construct(params object[] data)
    {
        clientPlayerModel = data[0] as BasePlayerModel;
        serverPlayerModel = data[1] as BasePlayerModel;

        // Only a missing Facebook ID changes the server header. Otherwise the title and icon keep
        // their authored state.
        if (string.IsNullOrEmpty(serverPlayerModel.FacebookID))
        {
	        ServerTitleText.text = "Server Data:";
            FacebookIcon.gameObject.SetActive(false);
        }
    }

    protected override void InternalShowDialog()
    {
        // The array order must match the indexes used by PopulateTextField: levels, coins,
        // crystals, name, save time.
        TextMeshProUGUI[] clientDataText = new[]
            {clientDataLevelsText, clientDataCoinsText, clientDataCrystalsText, clientDataNameText, clientDataSaveTimeText};
        PopulateTextField(clientDataText, clientPlayerModel as HugoPlayerModel);
        chooseClientDataLeftBtn.onClick.AddListener(OnClientDataSelectedLeftBtn);

        TextMeshProUGUI[] serverDataText = new[]
            {serverDataLevelsText, serverDataCoinsText, serverDataCrystalsText, serverDataNameText, serverDataSaveTimeText};
        PopulateTextField(serverDataText, serverPlayerModel as HugoPlayerModel);
        chooseServerDataRightBtn.onClick.AddListener(OnServerDataSelectedRightBtn);
    }

    public void OnClientDataSelectedLeftBtn()
    {
        ResolveConflictAndCloseDialog(clientPlayerModel);
    }

    public void OnServerDataSelectedRightBtn()
    {
        ResolveConflictAndCloseDialog(serverPlayerModel);
    }

    private void PopulateTextField(TextMeshProUGUI[] argTextAreas, HugoPlayerModel argPlayerModel)
    {
        // The first three fields fill a #NUM placeholder in the label's existing text. For
        // example, "Levels: #NUM" with 12 completed boards becomes "Levels: 12". After the first
        // fill the placeholder is gone.
        argTextAreas[0].text = argTextAreas[0].text.Replace("#NUM", argPlayerModel.CompletedBoards.Count.ToString());

        ulong coinsAmount = argPlayerModel.TotalAmount(InventoryDataModel.InventoryItemType.Coins);
        argTextAreas[1].text = argTextAreas[1].text.Replace("#NUM", coinsAmount.ToString());

        ulong crystalsAmount  = argPlayerModel.TotalAmount(InventoryDataModel.InventoryItemType.Crystals);
        argTextAreas[2].text = argTextAreas[2].text.Replace("#NUM", crystalsAmount.ToString());
        
        argTextAreas[3].text = GetPlayerNameToDisplay(argPlayerModel);
        // The name and save time replace the whole label text instead of filling a placeholder.
        argTextAreas[4].text = argPlayerModel.lastClientSaveTimestamp.ToString();
    }

    private string GetPlayerNameToDisplay(HugoPlayerModel argPlayerModel)
    {
        // PlayerName is checked last, so it wins over FacebookName when both are set. If neither
        // is set, "<No Name>" is shown.
        string playerNameToDisplay =  "<No Name>";
        if (!string.IsNullOrEmpty(argPlayerModel.FacebookName))
        {
            playerNameToDisplay = argPlayerModel.FacebookName;
        }

        if (!string.IsNullOrEmpty(argPlayerModel.PlayerName))
        {
            playerNameToDisplay = argPlayerModel.PlayerName;
        }

        return playerNameToDisplay;
    }

    private void ResolveConflictAndCloseDialog(BasePlayerModel argModelToUse)
    {
        // The chosen model becomes the live player model before SaveData runs, so the save writes
        // the chosen data. Subscribers are notified only afterwards.
        BaseManager<PlayerDataManager>.Instance.OverwritePlayerModel(argModelToUse);
        
        BaseManager<PlayerDataManager>.Instance.SaveData(false);
        
        OnSaveGameConflictResolved?.Invoke();
        UIDialogManager.CloseDialog("SaveGameConflictDialog");
    }
}
