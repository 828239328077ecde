/*
 * Builds a debug menu tab that shows and edits the player's saved state (zone task progress,
 * inventory counts, last zone, lives refresh time) along with the game's time scale, and lets a
 * tester load a listed test level. Init loads the test level list from JSON and wires up the
 * buttons. ShowInternal rebuilds the task rows and test level toggles from the player model and
 * fills the input fields. OnSaveClicked reads those same rows and fields back, rewrites the player
 * model and saves it, so the tab must be shown before Save for the fields to hold current values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

using Quavinix;
using Quavinix.MatchThreeGame;
using Toggle = UnityEngine.UI.Toggle;
using ToggleGroup = UnityEngine.UI.ToggleGroup;

public class GeneralDebugTab : DebugMenuTab
{
	/// <summary>
	/// One test level entry from the TestLevels JSON. Key names the bundle holding the level,
	/// ZoneKey names a second bundle loaded alongside it, and Value is the asset name of the board
	/// JSON inside the Key bundle.
	/// </summary>
	[Serializable]
	public class TestLevelModel
	{
		public string Key;
		public string ZoneKey;
		public string Value;
	}

	/// <summary>
	/// Root object of the test level JSON. Levels is iterated in order to build one toggle per
	/// entry.
	/// </summary>
	[Serializable]
    public class TestLevelListModel
    {
        public List<TestLevelModel> Levels;
    }

    public Button ClearPlayerDataButton;

    public GameObject TaskPrefab;
    public GameObject ActiveTogglePrefab;
    public VerticalLayoutGroup ActiveTaskContainer;
    public VerticalLayoutGroup TestLevelContainer;

    public Button PlayLevelButton;
    public Button SaveButton;
    public InputField Lives;
    public InputField Coins;
    public InputField Rainbows;
    public InputField Radials;
    public InputField Linears;
    public InputField Slingshots;
    public InputField Shuffles;
    
    public InputField LastZone;

    public Button IncreaseTimescale;
    public Button DecreaseTimescale;
    public TextMeshProUGUI TimescaleValue;
    
    public Button ResetLivesRefresh;

    // Representation of TestLevels.json
    private TestLevelListModel _testLevelList;

    /// <summary>
    /// Maps each generated toggle back to the level it stands for, so OnPlayLevelClicked can find
    /// the chosen level from whichever toggle is on.
    /// </summary>
    private Dictionary<Toggle, TestLevelModel> _testLevelToggles = new Dictionary<Toggle, TestLevelModel>();

    public override void Init()
    {
    	// Reads the "TestLevels" asset from the m3global bundle; ShowInternal iterates its Levels
    	// each time the tab is shown.
    	_testLevelList = AssetManager.LoadJson<TestLevelListModel>("m3global", "TestLevels");

    	// The double negation uses UnityEngine.Object's bool conversion, which is false for an
    	// unassigned or destroyed object, so any unassigned button is skipped.
    	if (!!SaveButton)
        {
            SaveButton.onClick.AddListener(OnSaveClicked);
        }

        if (!!ClearPlayerDataButton)
        {
            ClearPlayerDataButton.onClick.AddListener(OnClearClicked);
        }

        if (!!IncreaseTimescale)
        {
            IncreaseTimescale.onClick.AddListener(OnIncreaseButtonClicked);
        }

        if (!!DecreaseTimescale)
        {
            DecreaseTimescale.onClick.AddListener(OnDecreaseButtonClicked);
        }

        if (!!TimescaleValue)
        {
    		// Shows the current scale rounded to one decimal; a scale of 1.0 displays as "1".
    		TimescaleValue.text = Convert.ToString(Math.Round(Time.timeScale, 1));
        }

        if (!!PlayLevelButton)
        {
            PlayLevelButton.onClick.AddListener(OnPlayLevelClicked);
        }

		if (!!ResetLivesRefresh)
       	{
           	ResetLivesRefresh.onClick.AddListener(OnLivesResetClicked);
       	}		
    }

    protected override void ShowInternal()
    {
        // Clear existing
        for (int i = 0; i < ActiveTaskContainer.gameObject.transform.childCount; i++)
        {
            // Destroy is deferred to the end of the frame, so childCount stays the same while this
            // loop runs and every old row is removed.
            Destroy(ActiveTaskContainer.gameObject.transform.GetChild(i).gameObject);
        }

        // Requires the PlayerDataManager singleton to be a HugoPlayerDataManager; the as cast
        // gives null otherwise.
        HugoPlayerModel playerModel = (Quavinix.BaseManager<Quavinix.PlayerDataManager>.Instance as HugoPlayerDataManager).GetPlayerModel();

        // Without a player model the old rows are gone and the fields keep their previous text,
        // but the test level list below is still built.
        if (playerModel != null)
        {
	        foreach (var zoneTask in GlobalGameDataManager.MetaTasksModel.ZoneTasks)
    	    {
        	    // One row per zone task; the row's GameObject name is the task ID key, which
        	    // OnSaveClicked reads back as the key.
        	    var task = GameObject.Instantiate(TaskPrefab, ActiveTaskContainer.transform).GetComponentInChildren<DebugMenuTask>();
            	task.gameObject.name = zoneTask.TaskID.Key;
	            task.Init(zoneTask.TaskID.Key +  " - " + zoneTask.TaskName, zoneTask.SubTasks.Count);

   		        if (playerModel.CurrentTasks != null)
       		    {
    	            task.SetTaskActive(playerModel.CurrentTasks.Contains(zoneTask.Key));
    	        }

	            if (playerModel.CompletedTasks != null)
    	        {
        	        if (playerModel.CompletedTasks.ContainsKey(zoneTask.Key))
            	    {
    	                // CompletedTasks holds a count of finished sub-tasks per task key; a task
    	                // absent from it shows zero progress.
    	                task.SetSubtaskProgress(playerModel.CompletedTasks[zoneTask.Key]);
    	            }
    	            else
	                {
    	                task.SetSubtaskProgress(0);
    	            }
            	}
        	}


       		// Each total is shown as text so it can be edited; OnSaveClicked parses these fields
       		// back as unsigned 64-bit numbers.
       		Lives.text = playerModel.TotalAmount(InventoryDataModel.InventoryItemType.Lives).ToString();
       		Coins.text = playerModel.TotalAmount(InventoryDataModel.InventoryItemType.Coins).ToString();
    	    Rainbows.text = playerModel.TotalAmount(InventoryDataModel.InventoryItemType.Rainbow_Boost).ToString();
	        Radials.text = playerModel.TotalAmount(InventoryDataModel.InventoryItemType.Radial_Boost).ToString();
    	    Linears.text = playerModel.TotalAmount(InventoryDataModel.InventoryItemType.Linear_Boost).ToString();
        	Slingshots.text = playerModel.TotalAmount(InventoryDataModel.InventoryItemType.Slingshot_Boost).ToString();
        	Shuffles.text = playerModel.TotalAmount(InventoryDataModel.InventoryItemType.Shuffle_Boost).ToString();
        
        	LastZone.text = playerModel.LastLoadedZone; 
        }

		// Clear existing
        for (int i = 0; i < TestLevelContainer.gameObject.transform.childCount; i++)
        {
            Destroy(TestLevelContainer.gameObject.transform.GetChild(i).gameObject);
        }

        // Get the container for active toggles
        ToggleGroup toggleGroup = TestLevelContainer.GetComponent<ToggleGroup>();
        // Ensures a ToggleGroup on the container, so at most one test level toggle is on at a time
        // and OnPlayLevelClicked can take the first one it finds.
        if (toggleGroup == null)
        {
            toggleGroup = TestLevelContainer.gameObject.AddComponent<ToggleGroup>();
        }

        // Populate list of optional levels to load by name
        foreach (var testLevel in _testLevelList.Levels)
	    {
   		    var testLevelObject = GameObject.Instantiate(ActiveTogglePrefab, TestLevelContainer.transform);
            testLevelObject.name = testLevel.Value;

           	var testLevelToggle = testLevelObject.GetComponentInChildren<Toggle>();
            testLevelToggle.group = toggleGroup;
            
            var testLevelText = testLevelObject.GetComponentInChildren<Text>();
            if(testLevelText != null)
            {
	            // For example, Value "Level1" and Key "lvls" give the label "Level1 - BundleID
	            // 'lvls'".
	            testLevelText.text = testLevel.Value + string.Format(" - BundleID '{0}'", testLevel.Key);
            }

            if(testLevelToggle != null)
            {
                // Every toggle starts off, so Play only closes the menu until a level is chosen.
                testLevelToggle.isOn = false;
            }

            // Indexer assignment rather than Add, so a toggle already in the map is overwritten
            // instead of throwing.
            _testLevelToggles[testLevelToggle] = testLevel;
    	}
    }

    private void OnClearClicked()
    {
        // Resets the player data to its defaults, then calls ToggleDebugMenu twice back to back.
        BaseManager<PlayerDataManager>.Instance.LoadFromDefaultData();
        this.ToggleDebugMenu();
        this.ToggleDebugMenu();
    }

    private void OnIncreaseButtonClicked()
    {
    	// Incremental steps of 0.1f from 0.1 to 99.9
    	if(Time.timeScale < 99.9f)
        	Time.timeScale += 0.1f;

        // The bound is tested before the step, so a value just under the limit still takes a full
        // 0.1 step. Repeated float addition can also leave values such as 1.0000001, which the
        // rounded label hides.
        if (!!TimescaleValue)
        {
    		TimescaleValue.text = Convert.ToString(Math.Round(Time.timeScale, 1));
        }
    }

    private void OnDecreaseButtonClicked()
    {
    	// Incremental steps of 0.1f from 0.1 to 99.9
    	if(Time.timeScale > 0.1f)
        	Time.timeScale -= 0.1f;

        // From about 0.2, one click gives about 0.1. After that the guard blocks further steps and
        // each click only refreshes the label, so this button never stops time.
        if (!!TimescaleValue)
        {
    		TimescaleValue.text = Convert.ToString(Math.Round(Time.timeScale, 1));
        }
    }

    private void OnPlayLevelClicked()
    {
    	// Get selected level
    	foreach (Transform child in TestLevelContainer.transform)
        {
            // Takes the first toggle that is on and registered in _testLevelToggles; the break
            // stops after one level is loaded.
            var toggle = child.gameObject.GetComponentInChildren<Toggle>();
            if (toggle != null && toggle.isOn && _testLevelToggles.ContainsKey(toggle))
            {
                TestLevelModel testLevel = _testLevelToggles[toggle];

                // Attempt to load the level bundle
                AssetManager.LoadBundle(testLevel.Key);
                // Both bundles are loaded before the board JSON is read and unloaded right after
                // LoadBoard returns.
                AssetManager.LoadBundle(testLevel.ZoneKey);

                // Attempt load the level data
                var preloadedLevelData = AssetManager.LoadJson<BoardModel>(testLevel.Key, testLevel.Value);
                // The board is read from the Key bundle under the asset name Value, then passed on
                // with an empty colour list, false and 0.
                GlobalGameDataManager.LoadBoard(preloadedLevelData, new List<Match3.Color>(), false, 0);                
                
                AssetManager.UnloadBundle(testLevel.Key);
                AssetManager.UnloadBundle(testLevel.ZoneKey);
                break;
            }
        }

        // Runs whether or not a level was selected.
        this.ToggleDebugMenu();
    }

    private void OnLivesResetClicked()
    {
    	var playerData = BaseManager<PlayerDataManager>.Instance as HugoPlayerDataManager;
		var playerModel = playerData.GetPlayerModel();
    
   		// Sets the next lives refresh to 30 minutes from now in UTC; the model changes in memory
   		// only and is not saved here.
   		playerModel.LivesRefreshTimestamp = DateTime.UtcNow.AddMinutes(30);
    }

    private void OnSaveClicked()
    {
    	HugoPlayerDataManager playerData = BaseManager<PlayerDataManager>.Instance as HugoPlayerDataManager;
		HugoPlayerModel playerModel = playerData.GetPlayerModel();
		// Task state is rebuilt from the UI rows rather than merged, so both collections are
		// emptied first.
		playerModel.CurrentTasks.Clear();
		playerModel.CompletedTasks.Clear();

		for (int i = 0; i < ActiveTaskContainer.gameObject.transform.childCount; i++)
        {
			var child = ActiveTaskContainer.gameObject.transform.GetChild(i).gameObject;

			if (child != null)
			{
				var task = child.GetComponentInChildren<DebugMenuTask>();

				if (task.IsTaskActive())
				{
					// The row name is the task key written by ShowInternal.
					playerModel.CurrentTasks.Add(child.name);
				}

				int activeToggles = task.GetNumTogglesOn();

				if (activeToggles > 0)
				{
					// Dictionary.Add throws on a repeated key, so row names must be unique. Rows
					// with no toggles on are left out rather than stored as zero.
					playerModel.CompletedTasks.Add(child.name, activeToggles);
				}
			}
        }

        // Set Our inventory!
        UInt64 numLives = Convert.ToUInt64(Lives.text);
        // Convert.ToUInt64 throws on empty, non-numeric or negative text. These parses come after
        // the task lists were rebuilt, so a throw leaves those changes in memory with inventory
        // untouched and nothing saved.
        UInt64 numCoins = Convert.ToUInt64(Coins.text);
        UInt64 numRainbows = Convert.ToUInt64(Rainbows.text);
        UInt64 numRadials = Convert.ToUInt64(Radials.text);
        UInt64 numLinears = Convert.ToUInt64(Linears.text);
        UInt64 numSlingshots = Convert.ToUInt64(Slingshots.text);
        UInt64 numShuffles = Convert.ToUInt64(Shuffles.text);
        
        // Removing the whole current total and then adding the parsed value sets an absolute
        // amount. For example, 3 lives and a field of "5": decrease by 3 to 0, then increase by 5
        // to 5.
        playerModel.DecreaseAmount(InventoryDataModel.InventoryItemType.Lives, playerModel.TotalAmount(InventoryDataModel.InventoryItemType.Lives));
        playerModel.IncreaseAmount(InventoryDataModel.InventoryItemType.Lives, numLives);
        
        playerModel.DecreaseAmount(InventoryDataModel.InventoryItemType.Coins, playerModel.TotalAmount(InventoryDataModel.InventoryItemType.Coins));
        playerModel.IncreaseAmount(InventoryDataModel.InventoryItemType.Coins, numCoins);

        playerModel.DecreaseAmount(InventoryDataModel.InventoryItemType.Rainbow_Boost, playerModel.TotalAmount(InventoryDataModel.InventoryItemType.Rainbow_Boost));
        playerModel.IncreaseAmount(InventoryDataModel.InventoryItemType.Rainbow_Boost, numRainbows);
        
        playerModel.DecreaseAmount(InventoryDataModel.InventoryItemType.Radial_Boost, playerModel.TotalAmount(InventoryDataModel.InventoryItemType.Radial_Boost));
        playerModel.IncreaseAmount(InventoryDataModel.InventoryItemType.Radial_Boost, numRadials);
        
        playerModel.DecreaseAmount(InventoryDataModel.InventoryItemType.Linear_Boost, playerModel.TotalAmount(InventoryDataModel.InventoryItemType.Linear_Boost));
        playerModel.IncreaseAmount(InventoryDataModel.InventoryItemType.Linear_Boost, numLinears);
        
        playerModel.DecreaseAmount(InventoryDataModel.InventoryItemType.Slingshot_Boost, playerModel.TotalAmount(InventoryDataModel.InventoryItemType.Slingshot_Boost));
        playerModel.IncreaseAmount(InventoryDataModel.InventoryItemType.Slingshot_Boost, numSlingshots);
        
        playerModel.DecreaseAmount(InventoryDataModel.InventoryItemType.Shuffle_Boost, playerModel.TotalAmount(InventoryDataModel.InventoryItemType.Shuffle_Boost));
        playerModel.IncreaseAmount(InventoryDataModel.InventoryItemType.Shuffle_Boost, numShuffles);
        
        playerModel.LastLoadedZone = LastZone.text;
        
        // We are bootstrapping old players.
        playerModel.CompletedFTUESteps.Clear();

        // With any active or completed task, the five early tutorial steps are marked done; with
        // none, the step list stays empty.
        if (playerModel.CurrentTasks.Count > 0 || playerModel.CompletedTasks.Count > 0)
        {
            playerModel.CompletedFTUESteps.Add("SkipStory");
            playerModel.CompletedFTUESteps.Add("Tasks");
            playerModel.CompletedFTUESteps.Add("Match3Intro");
            playerModel.CompletedFTUESteps.Add("Crystals");
            playerModel.CompletedFTUESteps.Add("DailyBonus");
        }

        // Set current active quest based on guid match of active tasks
        foreach (var questModel in GlobalGameDataManager.MetaQuestsModel.Quests)
        {
            // The break only leaves the inner loop, so the outer loop keeps going. The last quest
            // in Quests that contains any current task key sets the GUID; if none match, the
            // previous GUID stays.
            foreach(var taskKey in playerModel.CurrentTasks)
            {
                if (questModel.TaskKeys.Contains(taskKey))
                {
                    playerModel.CurrentActiveQuestGUID = questModel.GUID;
                    break;
                }
            }
        }

        // If there's no current active board guid
        if(playerModel.CurrentActiveBoardGUID == string.Empty)
        {
            // Falls back to the first playable board. A null GUID is not equal to string.Empty and
            // is kept as it is.
            playerModel.CurrentActiveBoardGUID = GlobalGameDataManager.M3GlobalData.PlayableBoards[0];
        }

        // Emptied so the saved model holds no pending items tied to the task lists just replaced.
        playerModel.PendingCompletedTaskSequences.Clear();
        playerModel.PendingCompletedTaskUI.Clear();
        playerModel.PendingUnlockTaskSequences.Clear();
        playerModel.PendingUnlockTaskUI.Clear();

        playerData.SaveData(true);
    }
}
