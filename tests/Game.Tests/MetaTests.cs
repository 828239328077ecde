// G4-G7, the meta game in Zone_1 as the program joins it: the first run (the intro sequence, FTUEComplete, the FTUE
// step dialogs), tasks bought with crystals and their sequences (ActionHandler and the actions), conversations with
// task banners, quests completed with their rewards, each board won once buying the zone through to the next zone;
// then the rules: a task unlocks its dependants, a quest completes only when all its tasks do, too few crystals.
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Quavinix;
using Quavinix.DecoratorMetaGame;
using Quavinix.MatchThreeGame;
using TMPro;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Tests in this collection run one at a time, since each one starts and quits the whole game.
    /// </summary>
    [Collection("engine")]
    public class MetaTests : IDisposable
    {
        /// <summary>
        /// Each test has its own persistent folder, which holds PlayerData.json and is deleted in
        /// Dispose.
        /// </summary>
        readonly string _persistent = Path.Combine(Path.GetTempPath(), "meta-tests-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Only tests that start the game create the server, so Dispose checks it for null.
        /// </summary>
        GameServer _server;

        /// <summary>
        /// The game is quit first, then the server is disposed, and the persistent folder the game
        /// used is deleted last.
        /// </summary>
        public void Dispose()
        {
            TestHost.Quit();
            if (_server != null) _server.Dispose();
            Directory.Delete(_persistent, true);
        }

        // a player past the quick-play board (level 1 won), in Zone_1 with the quest and tasks given
        void Seed(int crystals, string currentTasks, string completedTasks, string quest = "quest_zone1_1", string name = "")
        {
            // Writes the save the game starts from. The arguments go into the JSON unescaped:
            // currentTasks is the inside of an array, so callers pass quoted ids like "\"1.0\"".
            // completedTasks is the inside of an object mapping a task id to its count of bought
            // subtasks, e.g. "\"1.0\": 2". Crystals are the inventory entry of _type 8. It must
            // run before StartAndPlay for the game to start from this save.
            Directory.CreateDirectory(_persistent);
            File.WriteAllText(Path.Combine(_persistent, "PlayerData.json"), "{ \"ClientSaveDataVersion\": \"1.0.0\", \"PlayerName\": \"" + name + "\"," +
                " \"CompletedBoards\": { \"zone01-level01\": { \"Stars\": 3, \"Score\": 1000 } }, \"CurrentActiveBoardGUID\": \"zone01-level02\"," +
                " \"LastLoadedZone\": \"Zone_1\", \"CurrentActiveQuestGUID\": \"" + quest + "\", \"CurrentTasks\": [" + currentTasks + "]," +
                " \"CompletedTasks\": {" + completedTasks + "}, \"InventoryData\": { \"Crystals\": { \"_type\": 8, \"_amount\": " + crystals + " } } }");
        }

        void StartAndPlay()
        {
            // Starts the game on the persistent folder with this test's server, waits for the
            // intro scene, then presses its Play button.
            _server = new GameServer();
            TestHost.StartGame(_persistent, _server.Url);
            Assert.True(TestHost.RunUntil(TestHost.AtIntro));
            TestHost.FindObject<IntroSceneHandler>().PlayButton.onClick.Invoke();
        }

        /// <summary>
        /// The singleton can still be null before the meta scene has loaded, so MetaIdle checks it
        /// before reading IsPlayingSequence.
        /// </summary>
        static TaskManager Tasks { get { return BaseManager<TaskManager>.Instance; } }
        /// <summary>
        /// True only when MetaUI is showing, the task manager exists and no sequence is playing;
        /// this is the point at which the player can act again.
        /// </summary>
        static bool MetaIdle() { return TestHost.Showing("MetaUI") && Tasks != null && !Tasks.IsPlayingSequence; }
        static ulong Amount(InventoryDataModel.InventoryItemType type) { return TestHost.Player.TotalAmount(type); }

        static GameObject Active(string name)
        {
            // Scans every Transform on each call and returns the first active object with that
            // exact name, or null if there is none.
            return UnityEngine.Object.FindObjectsOfType<Transform>().Select(t => t.gameObject).FirstOrDefault(g => g.name == name && g.activeInHierarchy);
        }

        static string Text(string name)
        {
            GameObject go = Active(name);
            // Gives null when no active object has that name; an object without a TMP_Text throws.
            return go == null ? null : go.GetComponent<TMP_Text>().text;
        }

        // a press, as the EventSystem gives it: a Button's click, else the nearest pointer-click handler from the object up
        static void Press(string name)
        {
            // Fails with the object's name when it isn't active.
            GameObject go = Active(name);
            Assert.True(go != null, "no active " + name);
            var button = go.GetComponent<UnityEngine.UI.Button>();
            if (button != null) button.onClick.Invoke();
            else go.GetComponentInParent<UnityEngine.EventSystems.IPointerClickHandler>().OnPointerClick(null);
            // One frame is run so the press takes effect before the test checks anything.
            EngineHost.RunFrame();
        }

        static void PressWhenActive(string name)
        {
            // Waits until the named object is active, then presses it; if it never appears, the
            // wait fails with the name.
            Assert.True(TestHost.RunUntil(() => Active(name) != null), name);
            Press(name);
        }

        // the conversation waits for a press: the next line
        static void NextLine() { PressWhenActive("FullScreenButton"); }

        static void OpenTasksAndBuy()
        {
            // The task button is pressed only when the meta is idle, and TaskActionButton then
            // buys the shown subtask.
            Assert.True(TestHost.RunUntil(MetaIdle));
            Press("MetaTasksButton(Clone)");
            Assert.True(TestHost.Showing("TaskDialog"));
            Press("TaskActionButton");
        }

        // a bought subtask: its sequence starts (after the task chunk's and the dialog's animations)
        static void BuyAndPlay()
        {
            OpenTasksAndBuy();
            // Returns once the bought subtask's sequence has started, while it is still playing;
            // callers wait for MetaIdle if they need the end.
            Assert.True(TestHost.RunUntil(() => Tasks.IsPlayingSequence));
        }

        /// <summary>
        /// The zone's objects are asked for from the view's factory by key, so their world
        /// positions can be compared.
        /// </summary>
        static GameObject ZoneObject(string key) { return DecoratorMetaPlayer.Instance.View.Factory.RequestAsset(key); }

        [Fact]
        public void G7_NewPlayersIntroSequencePlaysThenFTUECompleteUnlocksTheFirstTaskAndQuest()
        {
            // No save is seeded, so the game starts as a new player.
            StartAndPlay();

            Assert.True(TestHost.RunUntil(() => Text("BodyText") == "A storm has swept over Sunny Beach..."));
            Assert.True(Tasks.IsPlayingSequence);
            Assert.Equal("Narrator", Text("CenterNameText"));
            // While the intro sequence plays, the player has no task yet.
            Assert.Empty(TestHost.Player.CurrentTasks);

            NextLine();
            Assert.True(TestHost.RunUntil(() => Text("BodyText") == "Oh no, look at this mess! The beach is ruined."));
            Assert.Equal("Hugo", Text("LeftNameText"));
            NextLine();
            Assert.True(TestHost.RunUntil(() => Text("RightNameText") == "Polly the Parrot"));
            NextLine();

            // After the third line the FTUE dialog appears, and the first task is still not given
            // until it is confirmed.
            Assert.True(TestHost.RunUntil(() => TestHost.Showing("FTUEDialog")));
            Assert.Empty(TestHost.Player.CurrentTasks);
            Press("FTUEDialogConfirmButton");

            // Confirming gives task 1.0 and the first quest, and leaves 1.0 pending for the unlock
            // UI.
            Assert.True(TestHost.RunUntil(() => TestHost.Player.CurrentTasks.Contains("1.0")));
            Assert.Equal("quest_zone1_1", TestHost.Player.CurrentActiveQuestGUID);
            Assert.Contains("1.0", TestHost.Player.PendingUnlockTaskUI);
            // Then the quick-play board loads.
            Assert.True(TestHost.RunUntil(() => TestHost.SceneLoaded("Match3")));      // then the quick-play board
        }

        [Fact]
        public void G7_FTUEStepDialogAdvancesOnAPressAndCompletesItsStep()
        {
            // Five crystals, task 1.0 current and nothing completed yet.
            Seed(5, "\"1.0\"", "");
            StartAndPlay();

            Assert.True(TestHost.RunUntil(() => TestHost.Showing("FTUEStepDialog")));
            Assert.Equal("You have crystals to spend: tap Tasks and pick a task", Text("FTUEText_Crystals"));
            // The first press does not close the dialog: three frames later it still shows and the
            // step is not recorded.
            Press("FTUEText_Crystals");
            EngineHost.RunFrames(3);
            Assert.True(TestHost.Showing("FTUEStepDialog"));
            Assert.False(TestHost.Player.IsFTUEStepCompleted("Crystals"));

            // The second press closes it and records the Crystals step.
            Press("FTUEText_Crystals");
            Assert.True(TestHost.RunUntil(() => !TestHost.Showing("FTUEStepDialog")));
            Assert.True(TestHost.Player.IsFTUEStepCompleted("Crystals"));
        }

        [Fact]
        public void G4_TaskDialogListsTheTaskAndABoughtSubtaskPlaysItsSequenceAndIsSaved()
        {
            Seed(5, "\"1.0\"", "");
            StartAndPlay();
            Assert.True(TestHost.RunUntil(MetaIdle));
            // the shipped zone's sequences use every action kind
            SceneModel zone = DecoratorMetaPlayer.Instance.Scene;
            // Collects the action type of every zone action, plus Sequence wherever a sequence's
            // action key names another sequence. Enum values sort by their numbers, so the list
            // lines up with Enum.GetValues, which is also in ascending order. The test passes only
            // if every type but DialogBubble and None occurs.
            var kinds = zone.Actions.Select(a => a.ActionType).Concat(zone.Sequences.SelectMany(q => q.actionKeys).Where(k => zone.Sequences.Any(q => q.Key == k))
                .Select(k => DecoratorMetaSceneSequenceBaseActionModel.ActionTypes.Sequence)).Distinct().OrderBy(k => k);
            Assert.Equal(Enum.GetValues(typeof(DecoratorMetaSceneSequenceBaseActionModel.ActionTypes)).Cast<DecoratorMetaSceneSequenceBaseActionModel.ActionTypes>()
                .Where(k => k != DecoratorMetaSceneSequenceBaseActionModel.ActionTypes.DialogBubble && k != DecoratorMetaSceneSequenceBaseActionModel.ActionTypes.None), kinds);
            Vector3 spawn = ZoneObject("Spawn_Beach").transform.position;
            // Hugo starts at the beach spawn point.
            Assert.Equal(spawn, ZoneObject("Hugo").transform.position);

            Press("MetaTasksButton(Clone)");
            Assert.True(TestHost.Showing("TaskDialog"));
            Assert.Equal("Sunny Beach", Text("ZoneName"));
            Assert.Equal("A new home", Text("QuestName"));
            Assert.Equal("Clear the beach", Text("TaskName"));
            // The first task costs 1 crystal and has two subtasks, each with its own toggle.
            Assert.Equal("1", Text("TaskCost"));
            Assert.Equal(2, UnityEngine.Object.FindObjectsOfType<SubtaskToggle>().Length);

            Press("TaskActionButton");
            Assert.True(TestHost.RunUntil(() => Tasks.IsPlayingSequence));
            // Buying spends the cost at once: 5 less 1 leaves 4.
            Assert.Equal(4UL, Amount(InventoryDataModel.InventoryItemType.Crystals));
            Assert.True(TestHost.RunUntil(MetaIdle));

            // the navmesh walk ended at its checkpoint (then the sweep: an animation and an SFX)
            Assert.Equal(ZoneObject("Dock_Point").transform.position, ZoneObject("Hugo").transform.position);
            // One of the task's two subtasks is done, so 1.0 counts 1 and stays current.
            Assert.Equal(1, TestHost.Player.CompletedTasks["1.0"]);
            Assert.Contains("1.0", TestHost.Player.CurrentTasks);
            // the save is written a few seconds later (SaveData(true) waits, then saves locally and to the server)
            Func<JObject> saved = () => JObject.Parse(File.ReadAllText(Path.Combine(_persistent, "PlayerData.json")));
            Assert.True(TestHost.RunUntil(() => (int?)saved()["CompletedTasks"]["1.0"] == 1, 900));
            Assert.Equal(4, (int)saved()["InventoryData"]["Crystals"]["_amount"]);
        }

        [Fact]
        public void G4_TooFewCrystalsOpenInsufficientCrystalsDialogAndBuyNothing()
        {
            // With zero crystals, the buy must open the insufficient dialog, start no sequence,
            // spend nothing and record no subtask.
            Seed(0, "\"1.0\"", "");
            StartAndPlay();

            OpenTasksAndBuy();
            Assert.True(TestHost.Showing("InsufficientCrystalsDialog"));
            Assert.False(Tasks.IsPlayingSequence);
            Assert.Equal(0UL, Amount(InventoryDataModel.InventoryItemType.Crystals));
            Assert.False(TestHost.Player.CompletedTasks.ContainsKey("1.0"));

            Press("InsufficientCrystalsCloseButton");
            Assert.True(TestHost.RunUntil(() => !TestHost.Showing("InsufficientCrystalsDialog")));
        }

        [Fact]
        public void G5_ConversationShowsEachLineWithItsSpeakerAndTaskBanners()
        {
            // One subtask of 1.0 is already done, so this buy plays its last subtask.
            Seed(5, "\"1.0\"", "\"1.0\": 1");
            StartAndPlay();

            BuyAndPlay();          // the last subtask of "Clear the beach": timeline, VFX, then the conversation
            // The complete banner comes up with the conversation's first line.
            Assert.True(TestHost.RunUntil(() => TestHost.Showing("TaskCompleteBannerDialog")));
            Assert.Equal("The beach is clean again!", Text("BodyText"));
            Assert.Equal("Hugo", Text("LeftNameText"));
            Assert.Equal("Clear the beach", UIDialogManager.GetLoadedDialog<TaskBannerDialog>("TaskCompleteBannerDialog").taskName.text);

            NextLine();
            // The next line swaps the complete banner for the assign banner of the task 1.0
            // unlocks.
            Assert.True(TestHost.RunUntil(() => TestHost.Showing("TaskAssignBannerDialog")));
            Assert.False(TestHost.Showing("TaskCompleteBannerDialog"));
            Assert.Equal("Next up: the old dock. Squawk!", Text("BodyText"));
            Assert.Equal("Polly the Parrot", Text("RightNameText"));
            Assert.Equal("Fix the dock", UIDialogManager.GetLoadedDialog<TaskBannerDialog>("TaskAssignBannerDialog").taskName.text);
            NextLine();

            // the unlocked task's start sequence asks the player's name, which the next line uses
            Assert.True(TestHost.RunUntil(() => TestHost.Showing("PlayerNameDialog")));
            // The name is typed by setting the input field's text directly before Okay is pressed.
            UIDialogManager.GetLoadedDialog<PlayerNameDialog>("PlayerNameDialog").InputBox.text = "Ana";
            Press("PlayerNameOkayButton");
            Assert.True(TestHost.RunUntil(() => Text("BodyText") == "Nice to meet you, Ana! Let us fix this dock."));
            NextLine();
            Assert.True(TestHost.RunUntil(MetaIdle));
            // The entered name is stored on the player once the sequence ends.
            Assert.Equal("Ana", TestHost.Player.PlayerName);
            Assert.True(TestHost.RunUntil(() => !TestHost.Showing("ConversationDialog")));
        }

        [Fact]
        public void G6_LastTaskOfAQuestShowsQuestCompleteGrantsRewardsAndMovesToTheNextQuest()
        {
            // Task 1.1 is current, both subtasks of 1.0 are done and the name is already set.
            // Coins and lives are read before the buy so the rewards can be measured against them.
            Seed(5, "\"1.1\"", "\"1.0\": 2", name: "Ana");
            StartAndPlay();
            Assert.True(TestHost.RunUntil(MetaIdle));
            ulong coins = Amount(InventoryDataModel.InventoryItemType.Coins), lives = Amount(InventoryDataModel.InventoryItemType.Lives);

            BuyAndPlay();
            Assert.True(TestHost.RunUntil(() => TestHost.Showing("QuestCompleteDialog")));
            Assert.Equal("The beach is clean and the dock is fixed!", Text("QuestText"));
            Assert.Equal(new[] { "+1", "+100" }, UnityEngine.Object.FindObjectsOfType<QuestCompleteRewardView>().Select(r => r.RewardText.text).OrderBy(t => t));
            // The rewards are shown but not yet granted while the dialog is open.
            Assert.Equal(coins, Amount(InventoryDataModel.InventoryItemType.Coins));

            // Pressing the dialog grants +100 coins and +1 life, moves to quest_zone1_2 and clears
            // the pending quest.
            Press("QuestCompleteDialog(Clone)");
            Assert.Equal(coins + 100, Amount(InventoryDataModel.InventoryItemType.Coins));
            Assert.Equal(lives + 1, Amount(InventoryDataModel.InventoryItemType.Lives));
            Assert.Equal("quest_zone1_2", TestHost.Player.CurrentActiveQuestGUID);
            Assert.Equal(string.Empty, TestHost.Player.PendingCompletedQuestGUID);

            // then the next task's start sequence (Hugo walks to the lighthouse) and the meta UI again
            Assert.True(TestHost.RunUntil(MetaIdle));
            Assert.Contains("1.2", TestHost.Player.CurrentTasks);
            Assert.Equal(ZoneObject("Lighthouse_Point").transform.position, ZoneObject("Hugo").transform.position);
            Press("MetaTasksButton(Clone)");
            Assert.Equal("Guiding light", Text("QuestName"));
            // The task name is waited for because the finished task's chunk is shown before the
            // next task's.
            Assert.True(TestHost.RunUntil(() => Text("TaskName") == "Light the lighthouse"));     // the done task's chunk goes first
        }

        [Fact]
        public void Rules_TheUpdateRewardShowsOnceAtTheStartNotAgainAfterASequence()
        {
            Seed(1, "\"1.0\"", "");
            _server = new GameServer();
            TestHost.StartGame(_persistent, _server.Url);
            Assert.True(TestHost.RunUntil(TestHost.AtIntro));
            // The coin reward is set after the intro loads but before Play, so the update reward
            // dialog appears when play starts; it is claimed at once.
            TestHost.Player.OnUpdateCoinReward = 1000;
            TestHost.FindObject<IntroSceneHandler>().PlayButton.onClick.Invoke();
            Assert.True(TestHost.RunUntil(() => TestHost.Showing("UpdateRewardDialog")));
            UIDialogManager.GetLoadedDialog<UpdateRewardDialog>().ClaimCoinsButton.onClick.Invoke();

            Assert.True(TestHost.RunUntil(MetaIdle));
            BuyAndPlay();
            Assert.True(TestHost.RunUntil(MetaIdle));
            // A false RunUntil means the dialog did not come back within 120 after the sequence.
            Assert.False(TestHost.RunUntil(() => TestHost.Showing("UpdateRewardDialog"), 120));
        }

        [Fact]
        public void Rules_ATaskUnlocksItsDependantsAndAQuestCompletesOnlyWithAllItsTasks()
        {
            // Nine crystals pay for both subtasks of 1.0.
            Seed(9, "\"1.0\"", "");
            StartAndPlay();

            BuyAndPlay();          // subtask 0 of 1.0: the task is not done yet
            Assert.True(TestHost.RunUntil(MetaIdle));
            Assert.Equal(new[] { "1.0" }, TestHost.Player.CurrentTasks);
            Assert.Equal(string.Empty, TestHost.Player.PendingCompletedQuestGUID);

            // The second subtask completes 1.0: it leaves CurrentTasks, 1.1 joins, and 1.2 does
            // not.
            BuyAndPlay();          // subtask 1: 1.0 is done and unlocks 1.1 (whose only dependency it is), not 1.2
            Assert.True(TestHost.RunUntil(() => TestHost.Player.CurrentTasks.Contains("1.1")));
            Assert.DoesNotContain("1.0", TestHost.Player.CurrentTasks);
            Assert.DoesNotContain("1.2", TestHost.Player.CurrentTasks);
            // the quest also needs 1.1: not complete
            Assert.Equal(string.Empty, TestHost.Player.PendingCompletedQuestGUID);
            Assert.False(GlobalGameDataManager.MetaQuestsModel.FindQuest("quest_zone1_1").GetQuestComplete());
            // Two conversation lines, the name dialog and one more line take the unlocked task's
            // start sequence through to the end.
            NextLine();
            NextLine();
            Assert.True(TestHost.RunUntil(() => TestHost.Showing("PlayerNameDialog")));
            UIDialogManager.GetLoadedDialog<PlayerNameDialog>("PlayerNameDialog").InputBox.text = "Ana";
            Press("PlayerNameOkayButton");
            NextLine();
            Assert.True(TestHost.RunUntil(MetaIdle));
            Assert.False(TestHost.Showing("QuestCompleteDialog"));
            Assert.Equal("quest_zone1_1", TestHost.Player.CurrentActiveQuestGUID);
            // Two subtasks bought at 1 crystal each: 9 less 2 leaves 7.
            Assert.Equal(7UL, Amount(InventoryDataModel.InventoryItemType.Crystals));
        }

        [Fact]
        public void G6_EachBoardWonOnceBuysTheZoneThroughAndTheLastQuestLoadsTheNextZone()
        {
            Seed(1, "\"1.0\"", "", name: "Ana");     // the quick-play board's crystal
            StartAndPlay();
            // Plays the current active board from the meta and forces a win, repeating until the
            // player's current active board is one already completed.
            while (!TestHost.Player.HasCompletedBoard(TestHost.Player.CurrentActiveBoardGUID))
            {
                Assert.True(TestHost.RunUntil(MetaIdle));
                Press("MetaPlayButton(Clone)");
                PressWhenActive("LevelEntryPlayButton");
                Assert.True(TestHost.RunUntil(() => Match3Player.Instance != null && Match3Player.Instance.State != null));
                Match3Player.Instance.State.DevOnlyForceWin();
                PressWhenActive("NextButton");
            }
            // After the wins the player holds 4 crystals.
            Assert.Equal(4UL, Amount(InventoryDataModel.InventoryItemType.Crystals));

            // every subtask bought in turn (once the done task's chunk has gone), through its sequence, conversation and quest
            Assert.True(TestHost.RunUntil(() =>
            {
                if (MetaIdle() && !TestHost.Showing("TaskDialog") && DecoratorMetaPlayer.Instance.Scene.Key == "Zone_1")
                    Press("MetaTasksButton(Clone)");
                else if (TestHost.Showing("TaskDialog") && TestHost.Player.PendingCompletedTaskUI.Count == 0)
                    Press("TaskActionButton");
                foreach (string name in new[] { "FullScreenButton", "PlayerNameOkayButton", "QuestCompleteDialog(Clone)" })
                    if (Active(name) != null) Press(name);
                return TestHost.SceneLoaded("Zone_2") && MetaIdle();
            }, 30000));
            // All 4 crystals went on 4 subtasks in total, which finished Zone_1's quests and moved
            // the player to Zone_2's first quest.
            Assert.Equal(0UL, Amount(InventoryDataModel.InventoryItemType.Crystals));
            Assert.Equal(4, TestHost.Player.CompletedTasks.Values.Sum());
            Assert.Equal("quest_zone2_1", TestHost.Player.CurrentActiveQuestGUID);
            Assert.Equal("Zone_2", TestHost.Player.LastLoadedZone);

            // 330 frames are run, then the game is quit and restarted on the same folder and
            // server, and it must open straight into Zone_2.
            EngineHost.RunFrames(330);     // the save reaches the server; the next start boots into the new zone
            TestHost.Quit();
            TestHost.StartGame(_persistent, _server.Url);
            Assert.True(TestHost.RunUntil(TestHost.AtIntro));
            TestHost.FindObject<IntroSceneHandler>().PlayButton.onClick.Invoke();
            Assert.True(TestHost.RunUntil(() => MetaIdle() && DecoratorMetaPlayer.Instance.Scene.Key == "Zone_2"));
        }

        [Fact]
        public void G7_WinningTheLastPlayableBoardShowsCompletedAllLevelsDialogOnceBackInTheZone()
        {
            Seed(5, "\"1.0\"", "");
            _server = new GameServer();
            TestHost.StartGame(_persistent, _server.Url);
            Assert.True(TestHost.RunUntil(TestHost.AtIntro));
            // Before Play is pressed, the current board is set to the last playable board and the
            // Crystals, Tasks and DailyBonus FTUE steps are marked done.
            TestHost.Player.CurrentActiveBoardGUID = GlobalGameDataManager.M3GlobalData.PlayableBoards.Last();
            foreach (string step in new[] { "Crystals", "Tasks", "DailyBonus" }) TestHost.Player.CompleteFTUEStep(step);
            TestHost.FindObject<IntroSceneHandler>().PlayButton.onClick.Invoke();
            Assert.True(TestHost.RunUntil(MetaIdle));
            // The dialog does not show on arrival, before the last board is won.
            Assert.False(TestHost.RunUntil(() => TestHost.Showing("CompletedAllLevels_Dialog"), 120));

            // the last board, played from the meta and won; Next goes back to the zone
            Press("MetaPlayButton(Clone)");
            Press("LevelEntryPlayButton");
            Assert.True(TestHost.RunUntil(() => Match3Player.Instance != null && Match3Player.Instance.State != null));
            Match3Player.Instance.State.DevOnlyForceWin();
            PressWhenActive("NextButton");
            // Winning the last board and pressing Next shows the dialog back in the zone;
            // confirming it hides it and records it as a completed FTUE step.
            Assert.True(TestHost.RunUntil(() => TestHost.Showing("CompletedAllLevels_Dialog")));
            Assert.Equal("You have played every level! More are on the way.", Text("CompletedAllLevels_Dialog(Clone)"));
            Press("FTUEDialogConfirmButton");
            Assert.True(TestHost.RunUntil(() => !TestHost.Showing("CompletedAllLevels_Dialog")));
            Assert.True(TestHost.Player.IsFTUEStepCompleted("CompletedAllLevels_Dialog"));

            // the meta UI comes back after a bought subtask's sequence: the dialog does not
            BuyAndPlay();
            Assert.True(TestHost.RunUntil(MetaIdle));
            // Once recorded, the dialog does not show again when the meta UI returns after a
            // sequence.
            Assert.False(TestHost.RunUntil(() => TestHost.Showing("CompletedAllLevels_Dialog"), 120));
        }
    }
}
