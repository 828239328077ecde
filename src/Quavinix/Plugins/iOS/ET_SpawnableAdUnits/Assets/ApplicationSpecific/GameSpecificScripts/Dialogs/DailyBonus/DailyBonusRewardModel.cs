/*
 * Builds the list of per-day daily bonus configurations, loaded from data or hard-coded for
 * debugging. The list index is the day index given by DailyBonusTimeChecker, and the list length
 * sets its maximum streak.
 */
using System.Collections.Generic;
using Quavinix;
using UnityEngine;

public class DailyBonusRewardModel
{

    public List<DailyBonusReward> dailyRewardList = new List<DailyBonusReward>();

    public static DailyBonusRewardModel BuildRewardsFromData()
    {

        // Returns whatever AssetManager.LoadJson produces for these arguments, with no check added
        // here.
        DailyBonusRewardModel model = AssetManager.LoadJson<DailyBonusRewardModel>("commondata", "DailyBonusData");

        return model;
    }

    public static DailyBonusRewardModel BuildDebugRewards()
    {

        // No weight is set here, so this reward keeps weight 0.
        RewardModel singleHeart = new RewardModel();
        singleHeart.itemInventoryId = "Hearts";
        singleHeart.itemIconName = "Store_Icon_Heart";
        singleHeart.quantity = 1;

        RewardModel Coins100 = new RewardModel();
        Coins100.itemInventoryId = "Coins";
        Coins100.itemIconName = "Store_Icon_Coin";
        Coins100.quantity = 100;
        // Among these models only Coins100 and Coins200 have nonzero weights. In every day's set,
        // the reward roll falls in 0 to 59: 0 to 9 gives 100 coins (1 in 6), and 10 to 59 gives
        // 200 coins (5 in 6).
        Coins100.weight = 10;

        RewardModel Coins200 = new RewardModel();
        Coins200.itemInventoryId = "Coins";
        Coins200.itemIconName = "Store_Icon_Coin";
        Coins200.quantity = 200;
        Coins200.weight = 50;

        RewardModel radialBoost = new RewardModel();
        radialBoost.itemInventoryId = "radial_boost";
        radialBoost.itemIconName = "Store_Icon_Radial";
        radialBoost.quantity = 1;
        // Boosts with weight 0 are shown on chests but can never be the granted reward while a
        // nonzero weight exists in the same set.
        radialBoost.weight = 0;

        RewardModel linearBoost = new RewardModel();
        linearBoost.itemInventoryId = "linear_boost";
        linearBoost.itemIconName = "Store_Icon_Linear";
        linearBoost.quantity = 1;
        linearBoost.weight = 0;

        RewardModel rainbowBoost = new RewardModel();
        rainbowBoost.itemInventoryId = "rainbow_boost";
        rainbowBoost.itemIconName = "Store_Icon_Rainbow";
        rainbowBoost.quantity = 1;
        rainbowBoost.weight = 0;

        RewardModel slingshotBoost = new RewardModel();
        slingshotBoost.itemInventoryId = "slingshot_boost";
        slingshotBoost.itemIconName = "Store_Icon_Slingshot";
        slingshotBoost.quantity = 1;
        slingshotBoost.weight = 0;

        RewardModel ShuffleBoost2 = new RewardModel();
        ShuffleBoost2.itemInventoryId = "shuffle_boost";
        ShuffleBoost2.itemIconName = "Store_Icon_Shuffle";
        ShuffleBoost2.quantity = 2;
        ShuffleBoost2.weight = 0;

        RewardModel slingshotBoost3 = new RewardModel();
        slingshotBoost3.itemInventoryId = "slingshot_boost";
        slingshotBoost3.itemIconName = "Store_Icon_Slingshot";
        slingshotBoost3.quantity = 3;
        slingshotBoost3.weight = 0;

        RewardModel coins5000 = new RewardModel();
        coins5000.itemInventoryId = "Coins";
        coins5000.itemIconName = "Store_Icon_Coin";
        coins5000.quantity = 5000;
        coins5000.weight = 0;

        // The same RewardModel instances are shared across days. GetIndexOfReward matches by
        // reference, and each set contains every instance at most once.
        DailyBonusRewardModel rewardModel = new DailyBonusRewardModel ();
        List<DailyBonusReward> listModel = new List<DailyBonusReward> ();

        // Day 1 :: Create 2 chests, 1 reward
        DailyBonusReward day1Reward = new DailyBonusReward();
        day1Reward.AnchorsToSpawnChests.Add("Day1Chest1Anchor");
        day1Reward.AnchorsToSpawnChests.Add("Day1Chest2Anchor");
        // Uses the constructor without a weight, so the set has weight 0. It is still chosen
        // because it is each day's only set.
        day1Reward.rewardSets.Add(new RewardSet(Coins100, Coins200));
        listModel.Add(day1Reward);

        // Day 2 :: Create 3 chests, 1 reward
        DailyBonusReward day2Reward = new DailyBonusReward();
        day2Reward.AnchorsToSpawnChests.Add("Day2Chest1Anchor");
        day2Reward.AnchorsToSpawnChests.Add("Day2Chest2Anchor");
        day2Reward.AnchorsToSpawnChests.Add("Day2Chest3Anchor");
        day2Reward.rewardSets.Add(new RewardSet(Coins100, Coins200, linearBoost));
        listModel.Add(day2Reward);

        // Day 3 :: Create 4 chests, 1 reward
        DailyBonusReward day3Reward = new DailyBonusReward();
        day3Reward.AnchorsToSpawnChests.Add("Day3Chest1Anchor");
        day3Reward.AnchorsToSpawnChests.Add("Day3Chest2Anchor");
        day3Reward.AnchorsToSpawnChests.Add("Day3Chest3Anchor");
        day3Reward.AnchorsToSpawnChests.Add("Day3Chest4Anchor");
        day3Reward.rewardSets.Add(new RewardSet(Coins100, Coins200, linearBoost, ShuffleBoost2));
        listModel.Add(day3Reward);

        // Day 4 :: Create 5 chests, 1 reward
        DailyBonusReward day4Reward = new DailyBonusReward();
        // Day 4 has index 3, which selects the middle chest prefab. Days 1 and 2 get the small
        // chest, and days 5 and 6 the large chest.
        day4Reward.AnchorsToSpawnChests.Add("Day4Chest1Anchor");
        day4Reward.AnchorsToSpawnChests.Add("Day4Chest2Anchor");
        day4Reward.AnchorsToSpawnChests.Add("Day4Chest3Anchor");
        day4Reward.AnchorsToSpawnChests.Add("Day4Chest4Anchor");
        day4Reward.AnchorsToSpawnChests.Add("Day4Chest5Anchor");
        day4Reward.rewardSets.Add(new RewardSet(Coins100, Coins200, linearBoost, ShuffleBoost2, radialBoost));
        listModel.Add(day4Reward);

        // Day 5 :: Create 6 chests, 1 reward
        DailyBonusReward day5Reward = new DailyBonusReward();
        day5Reward.AnchorsToSpawnChests.Add("Day5Chest1Anchor");
        day5Reward.AnchorsToSpawnChests.Add("Day5Chest2Anchor");
        day5Reward.AnchorsToSpawnChests.Add("Day5Chest3Anchor");
        day5Reward.AnchorsToSpawnChests.Add("Day5Chest4Anchor");
        day5Reward.AnchorsToSpawnChests.Add("Day5Chest5Anchor");
        day5Reward.AnchorsToSpawnChests.Add("Day5Chest6Anchor");
        day5Reward.rewardSets.Add(new RewardSet(Coins100, Coins200, linearBoost, ShuffleBoost2, radialBoost, slingshotBoost));
        listModel.Add(day5Reward);

        // Day 6 :: Create 7 chests, 1 reward
        DailyBonusReward day6Reward = new DailyBonusReward();
        day6Reward.AnchorsToSpawnChests.Add("Day6Chest1Anchor");
        day6Reward.AnchorsToSpawnChests.Add("Day6Chest2Anchor");
        day6Reward.AnchorsToSpawnChests.Add("Day6Chest3Anchor");
        day6Reward.AnchorsToSpawnChests.Add("Day6Chest4Anchor");
        day6Reward.AnchorsToSpawnChests.Add("Day6Chest5Anchor");
        day6Reward.AnchorsToSpawnChests.Add("Day6Chest6Anchor");
        day6Reward.AnchorsToSpawnChests.Add("Day6Chest7Anchor");
        day6Reward.rewardSets.Add(new RewardSet(Coins100, Coins200, linearBoost, ShuffleBoost2, radialBoost, slingshotBoost, rainbowBoost));
        listModel.Add(day6Reward);

        // Six days here set the time checker's MaxConsecutiveBonusCounter to 6.
        rewardModel.dailyRewardList = listModel;

        return rewardModel;
    }
}
