/*
 * Runs the daily bonus chest game. Construct picks a weighted reward set and, before any input,
 * the single reward to grant. It then spawns one chest per named anchor, each showing one reward
 * from the set. After a delay, a coroutine moves every chest to a center point, reorders the
 * anchors and moves the chests back, and only then enables the buttons. On a click, the chosen
 * reward is swapped onto the clicked chest, granted and saved, the chest is revealed, and the
 * dialog closes after a delay. SpawnedChestButtons[i] is paired with rewardsToShow[i] throughout,
 * and numChestsToReachDestination is the countdown that the movement coroutines share.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Quavinix;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class DailyBonusDialog : OverlayUIDialog
{

    /// <summary>
    /// Animator bool names, set through DailyBonusChestButton.FireAnimTrigger or directly on the
    /// text and shuffle animators.
    /// </summary>
    private const string ANIM_FLAG_JIGGLE_STATE = "Reward_Jiggle_Flag";
    private const string ANIM_FLAG_REVEAL_SELECTED = "Reward_Reveal_Selected_Flag";
    private const string ANIM_FLAG_REVEAL = "Reward_Reveal_Flag";
    private const string ANIM_FLAG_HIDE = "Reward_Hide_Flag";

    private const string ANIM_FLAG_SHUFFLE_HIDE = "Reward_Shuffle_Hide_Flag";
    private const string ANIM_FLAG_SHUFFLE_FINISHED = "Reward_Shuffle_Finished_Flag";

    private const string ANIM_FLAG_PRESSED = "Reward_Pressed";

    /// <summary>
    /// FTUE key passed to GlobalGameDataManager.PlayNextStepFTUEDialog when the dialog is
    /// constructed.
    /// </summary>
    private const string DAILY_BONUS_FTUE = "DailyBonus";

    /// <summary>
    /// GetChestPrefabForRewardIndex picks one of these three, and every chest in a dialog uses that
    /// same prefab.
    /// </summary>
    public DailyBonusChestButton DailyBonusSmallChestButtonPrefab;
    public DailyBonusChestButton DailyBonusMiddleChestButtonPrefab;
    public DailyBonusChestButton DailyBonusLargeChestButtonPrefab;

    /// <summary>
    /// Found by name, ignoring case, in GetAnchorByName.
    /// </summary>
    public Transform[] ChestAnchorPoints;

    public AnimationCurve movementCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
    public float delayBeforeHide = 1f;
    /// <summary>
    /// The outbound trip delays each chest by a random time between Min and this value, 0.9 to 1
    /// second by default. The return trip uses 0 up to their difference, 0.1 second by default.
    /// </summary>
    public float delayBetweenHideAndShuffleStartMin = 0.9f;
    public float delayBetweenHideAndShuffleStart = 1f;
    public float chestMovementTime = 1f;
    public float delayAfterRevealBeforeClosing = 1f;

    public Animator TextAnimator;

    public Animator ShuffleHideAnimator;

    public Transform ShuffleCenterPoint;

    public Transform SelectedChestCenterPoint;

    public AudioClip startDailyBonusShuffleAudio;

    public AudioClip chestIdleJiggleLoopAudio;

    public AudioClip chestClickAudio;

    /// <summary>
    /// Holds the anchors in spawn order. It is reordered before the return trip, and chest i then
    /// lands on anchorsChosen[i].
    /// </summary>
    private List<Transform> anchorsChosen;

    private List<DailyBonusChestButton> SpawnedChestButtons = new List<DailyBonusChestButton>();

    private DailyBonusReward dailyReward;
    private List<RewardModel> rewardsToShow;

    private Coroutine currentShuffleCoroutine;

    /// <summary>
    /// Fixed in Construct before the player chooses, so a click only decides which chest displays
    /// this reward.
    /// </summary>
    private RewardModel rewardToGivePlayer;

    /// <summary>
    /// Set to the chest count before each movement phase, then decremented by every MoveChest when
    /// it finishes. The shuffle coroutine polls it once per frame until it reaches zero.
    /// </summary>
    private int numChestsToReachDestination;

    public override void Construct(params object[] data)
    {
        // data[0] must be a DailyBonusRewardCache. With any other type the `as` cast yields null,
        // and the next line throws. GetReward also returns null when there is no player model or
        // the day index is out of range.
        DailyBonusRewardCache rewardCache  = data[0] as DailyBonusRewardCache;

        dailyReward = rewardCache.GetReward();

        // List of Reward Models to show player
        rewardsToShow = dailyReward.GetRewardSetUsingWeight();
        // Picks within the chosen set by each RewardModel's weight. Options with weight 0 can
        // never be chosen unless every weight is 0.
        rewardToGivePlayer = dailyReward.GetRewardUsingWeight(rewardsToShow);

        // Anchors to spawn the chests on
        anchorsChosen = new List<Transform>();

        // The prefab size depends on the current day index, not on the rewards.
        DailyBonusChestButton buttonPrefabToUse = GetChestPrefabForRewardIndex(rewardCache.GetRewardIndex());

        // rewardsToShow must have at least as many entries as there are anchor names, or
        // rewardsToShow[i] throws.
        for (int i = 0; i < dailyReward.AnchorsToSpawnChests.Count; i ++)
        {
            string anchorName = dailyReward.AnchorsToSpawnChests[i];
            Transform anchor = GetAnchorByName(anchorName);

            // An unknown anchor name gets no chest and is not added to anchorsChosen.
            if (anchor == null)
            {
                continue;
            }

            // The chest is parented next to its anchor, so the localPosition copied here and used
            // by the later moves is in that parent's space.
            DailyBonusChestButton chest = Instantiate(buttonPrefabToUse, anchor.parent);
            chest.transform.localPosition = anchor.localPosition;
            chest.chestIndex = i;
            chest.name = $"{i}";

            PopulateButtonWithData(chest, rewardsToShow[i]);
            // Chests stay unclickable until both shuffle phases have finished.
            chest.button.interactable = false;

            anchorsChosen.Add(anchor);
            SpawnedChestButtons.Add(chest);
        }

        // The shuffle starts through Updater after delayBeforeHide seconds.
        Updater.ExecuteDelayed(new Action(HideAndShuffleChests), delayBeforeHide);

        GlobalGameDataManager.PlayNextStepFTUEDialog(DAILY_BONUS_FTUE, null);

    }

    private void PopulateButtonWithData(DailyBonusChestButton argButton, RewardModel argRewardData)
    {
        argButton.rewardQuantity.text = $"{argRewardData.quantity}";
        // The icon is looked up by name on the store manager, which must be a HugoStoreManager for
        // this call to work.
        argButton.rewardIcon.sprite = (StoreManager.Instance as HugoStoreManager).GetProductIconFromString(argRewardData.itemIconName);
    }

    /// <summary>
    /// Index 0 or 1 gives the small chest, 2 or 3 the middle chest, and 4 or more the large chest.
    /// For example, index 3 passes only the &gt;1 test and gets the middle chest. Negative indices
    /// get the small chest.
    /// </summary>
    private DailyBonusChestButton GetChestPrefabForRewardIndex(int index)
    {
        DailyBonusChestButton chestButtonToUse = DailyBonusSmallChestButtonPrefab;

        if (index > 1)
        {
            chestButtonToUse = DailyBonusMiddleChestButtonPrefab;
        }
        if (index > 3)
        {
            chestButtonToUse = DailyBonusLargeChestButtonPrefab;
        }

        return chestButtonToUse;
    }

    private void RegisterDailyRewardButtonListeners()
    {
        for (int i = 0; i < SpawnedChestButtons.Count; i ++)
        {
            DailyBonusChestButton dailyRewardButton = SpawnedChestButtons[i];

            dailyRewardButton.button.interactable = true;
            // The lambda captures the local declared inside the loop, so each listener receives
            // its own chest.
            dailyRewardButton.button.onClick.AddListener(()=>HandleChestClicked(dailyRewardButton));
        }
    }

    private void DeregisterDailyRewardButtonListeners()
    {
        for (int i = 0; i < SpawnedChestButtons.Count; i ++)
        {
            DailyBonusChestButton dailyRewardButton = SpawnedChestButtons[i];

            dailyRewardButton.button.interactable = false;
            // RemoveAllListeners also strips any other listeners on these buttons. This runs on
            // the first click and again on close.
            dailyRewardButton.button.onClick.RemoveAllListeners();
        }
    }

    private Transform GetAnchorByName(string anchorName)
    {
        Transform anchor = null;
        for (int i = 0; i < ChestAnchorPoints.Length; i ++)
        {
            // Compares lowercase forms, and the first anchor that matches wins.
            if (ChestAnchorPoints[i].name.ToLower().Equals(anchorName.ToLower()))
            {
                anchor = ChestAnchorPoints[i];
                break;
            }
        }

        return anchor;
    }

    /// <summary>
    /// Matches by reference and does not stop at the first match, so it returns the last index
    /// holding that instance, or -1 if there is none.
    /// </summary>
    private int GetIndexOfReward(RewardModel argReward)
    {
        int indexFound = -1;

        for (int i = 0; i < rewardsToShow.Count; i ++)
        {
            if (rewardsToShow[i] == argReward)
            {
                indexFound = i;
            }
        }

        return indexFound;
    }

    private void HandleChestClicked(DailyBonusChestButton argButtonClicked)
    {
        argButtonClicked.FireAnimTrigger(ANIM_FLAG_PRESSED);

        // Listeners are removed before the grant, so a second click cannot start another grant or
        // reveal.
        DeregisterDailyRewardButtonListeners();

        AudioController.Instance.StopLoopOnGlobalAudio();
        AudioController.Instance.PlayOneShotOnGlobalAudio(chestClickAudio, false);

        int indexOfReward = GetIndexOfReward(rewardToGivePlayer);
        HugoAnalyticsHelper.LogDailyBonus(rewardToGivePlayer);

        // If reward isn't associated with the clicked chest, swap the rewards
        if (indexOfReward != argButtonClicked.chestIndex)
        {
            // Example: with rewards [A, B, C], a reward to give of C at index 2 and chest 0
            // clicked, the list becomes [C, B, A]. Every button is then refreshed so the displays
            // match the new order.
            RewardModel tempReward = rewardsToShow[argButtonClicked.chestIndex];
            rewardsToShow[argButtonClicked.chestIndex] = rewardsToShow[indexOfReward];
            rewardsToShow[indexOfReward] = tempReward;

            for (int i = 0; i < SpawnedChestButtons.Count; i ++)
            {
                PopulateButtonWithData(SpawnedChestButtons[i], rewardsToShow[i]);
            }

        }

        // The grant is applied only when the player model is a HugoPlayerModel. The int quantity
        // is cast to ulong.
        HugoPlayerModel playerModel = PlayerDataManager.PlayerModel as HugoPlayerModel;
        if (playerModel != null)
        {
            InventoryDataModel.InventoryItemType itemType = InventoryDataModel.KeyFromString(rewardToGivePlayer.itemInventoryId);
            playerModel.IncreaseAmount(itemType, (ulong)rewardToGivePlayer.quantity);
        }

        // This clears the pending bonus flag and raises OnCacheUpdated before the full save.
        HugoApp.dailyBonusRewardCache.ClearReward();
        PlayerDataManager.Instance.SaveData(true);
        StartCoroutine(ChestRevealCoroutine(argButtonClicked));
    }

    private IEnumerator ChestRevealCoroutine(DailyBonusChestButton argButtonClicked)
    {
        // Non-selected chests get the reveal flag and the clicked chest gets the selected reveal
        // flag.
        FireTriggerForAllButtons(ANIM_FLAG_REVEAL, argButtonClicked);
        argButtonClicked.FireAnimTrigger(ANIM_FLAG_REVEAL_SELECTED);

        float currentTime = 0f;

        while (currentTime < chestMovementTime)
        {
            float percent = movementCurve.Evaluate(currentTime / chestMovementTime);

            // The lerp starts from the chest's current position each frame, so each curve value
            // applies to the distance still remaining, not to the original distance.
            Vector3 newPos = Vector3.Lerp(argButtonClicked.transform.localPosition, SelectedChestCenterPoint.localPosition, percent);
            argButtonClicked.transform.localPosition = newPos;

            currentTime += Time.deltaTime;

            yield return null;
        }

        // Closing is scheduled through Updater after delayAfterRevealBeforeClosing seconds.
        Updater.ExecuteDelayed(new Action(() => UIDialogManager.CloseDialog(DialogKey)), delayAfterRevealBeforeClosing);

    }
    protected override void InternalCloseDialog()
    {
        // Call base close dialog
        base.InternalCloseDialog();

        // Schedule notifications
        var localPushNotificationProvider = QuavinixApp.Instance.localPushNotificationProvider;
        // Notification registration and the startup schedule happen only on a close where the
        // provider reports it is not yet registered.
        if (!localPushNotificationProvider.HasRegisteredForNotifications())
        {
            localPushNotificationProvider.RegisterForNotifications();
            PushNotificationScheduler.ScheduleStartupNotifications(PlayerDataManager.Instance.GetBasePlayerModel(), localPushNotificationProvider, GlobalGameDataManager.GlobalCommonData.PushNotificationsToSchedule);
        }

        // Leaves the buttons inert if the dialog closes before any chest is clicked.
        DeregisterDailyRewardButtonListeners();
    }

    private void HideAndShuffleChests()
    {
        // The coroutine handle is never reset, so a dialog instance shuffles at most once.
        if (currentShuffleCoroutine == null)
        {
            currentShuffleCoroutine = StartCoroutine(HideAndShuffleChestsCoroutine());
        }
    }

    /// <summary>
    /// argIgnoreButton is skipped. When it is null, every chest gets the flag.
    /// </summary>
    private void FireTriggerForAllButtons(string trigger, DailyBonusChestButton argIgnoreButton = null)
    {
        for (int i = 0; i < SpawnedChestButtons.Count; i ++)
        {
            if (SpawnedChestButtons[i] == argIgnoreButton)
            {
                continue;
            }

            SpawnedChestButtons[i].FireAnimTrigger(trigger);
        }
    }

    private IEnumerator MoveChest(DailyBonusChestButton argButtonToAnimate, Vector3 endPos, float initialDelay)
    {

        float currentTime = 0f;

        // The start point is captured before the delay, so the chest should not be moved elsewhere
        // while it waits.
        Vector3 StartingPoint = argButtonToAnimate.transform.localPosition;
        Vector3 EndingPoint = endPos;
        Vector3 DeltaPos = EndingPoint - StartingPoint;

        // Initial Delay
        while (currentTime < initialDelay)
        {
            currentTime += Time.deltaTime;
            yield return null;
        }

        currentTime = 0f;
        while (currentTime < chestMovementTime)
        {
            float percent = movementCurve.Evaluate(currentTime / chestMovementTime);

            // Moves along the fixed start-to-end line scaled by the curve value. Time advances by
            // Time.deltaTime, so the duration is in scaled game time.
            Vector3 newPos = StartingPoint + DeltaPos * percent;
            argButtonToAnimate.transform.localPosition = newPos;

            currentTime += Time.deltaTime;

            yield return null;
        }

        // Reports this chest as finished to the waiting shuffle coroutine.
        numChestsToReachDestination --;

    }
    private IEnumerator HideAndShuffleChestsCoroutine()
    {

        AudioController.Instance.PlayOneShotOnGlobalAudio(startDailyBonusShuffleAudio, false);
        FireTriggerForAllButtons(ANIM_FLAG_HIDE);

        if (ShuffleHideAnimator != null)
        {
            ShuffleHideAnimator.SetBool(ANIM_FLAG_SHUFFLE_HIDE, true);
        }

        // Animate all chests to center point
        numChestsToReachDestination = SpawnedChestButtons.Count;
        // StartCoroutine runs MoveChest until its first yield, so the counter must not fall during
        // this loop for the bound to hold.
        for (int i = 0; i < numChestsToReachDestination; i ++)
        {
            float randomizedTime = UnityEngine.Random.Range(delayBetweenHideAndShuffleStartMin, delayBetweenHideAndShuffleStart);

            StartCoroutine(MoveChest(SpawnedChestButtons[i], ShuffleCenterPoint.transform.localPosition, randomizedTime));

        }

        // Wait until all chests have reached center point
        while (numChestsToReachDestination > 0)
        {
            yield return null;
        }

        // Shuffle randomized destinations list
        anchorsChosen.Shuffle();

        // Animate all chests to anchor points
        numChestsToReachDestination = SpawnedChestButtons.Count;
        for (int i = 0; i < numChestsToReachDestination; i ++)
        {
            // With the defaults, 1 - 0.9 gives each chest a return delay between 0 and 0.1
            // seconds.
            float delayDelta = delayBetweenHideAndShuffleStart - delayBetweenHideAndShuffleStartMin;
            float time = UnityEngine.Random.Range(0f, delayDelta);

            StartCoroutine(MoveChest(SpawnedChestButtons[i], anchorsChosen[i].localPosition, time));
        }

        // Wait until all chests have reached anchor points again
        while (numChestsToReachDestination > 0)
        {
            yield return null;
        }

        // Fire finished trigger on text to animate back to normal.
        if (TextAnimator != null)
        {
            TextAnimator.SetBool(ANIM_FLAG_SHUFFLE_FINISHED, true);
        }

        // The jiggle audio loops until HandleChestClicked stops it.
        AudioController.Instance.PlayOneShotOnGlobalAudio(chestIdleJiggleLoopAudio, true);
        FireTriggerForAllButtons(ANIM_FLAG_JIGGLE_STATE);

        // Buttons are enabled only after both movement phases and the idle animations have
        // started.
        RegisterDailyRewardButtonListeners();
    }
}
