/*
 * Picks items at random in proportion to their integer weights, and defines the configurable
 * reward data. A DailyBonusReward lists anchor names and weighted RewardSets, and each RewardSet
 * lists weighted RewardModels. The dialog chooses one set and then one reward from that set
 * through Choose.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public static class WeightedRandomization
{
    public static T Choose<T>(List<T> list) where T : IWeighted
    {
        if (list.Count == 0)
        {
            return default(T);
        }

        int totalWeight = SumWeights(list);

        System.Random randomizer = new System.Random();
        // The roll lies in [0, totalWeight). Next(0) returns 0.
        int roll = randomizer.Next(totalWeight);

        int counter = 0;
        for (int i = 0; i < list.Count; i++)
        {
            T temp = list[i];

            // Each item covers the rolls from counter up to counter + weight - 1, and the first
            // item whose range reaches the roll is returned. Example: with weights 10 and 50, a
            // roll of 5 returns the first item and a roll of 25 returns the second. A weight-0
            // item has an empty range and is never returned here.
            for (int j = counter; j < temp.GetWeight() + counter; j++)
            {
                if (j >= roll)
                {
                    return temp;
                }
            }

            counter += temp.GetWeight();
        }
        // Reached only when no item has a positive weight. The first item is then returned.
        return list[0];
    }

    public static int SumWeights<T>(List<T> list) where T : IWeighted
    {
        int sum = 0;
        for (int i = 0; i < list.Count; i++)
        {
            sum += list[i].GetWeight();
        }
        return sum;
    }

}

public class DailyBonusReward
{

    public List<string> AnchorsToSpawnChests = new List<string>();

    public List<RewardSet> rewardSets = new List<RewardSet>();
    /// <summary>
    /// Choose on an empty rewardSets returns null, and reading rewardsInSet from it then throws.
    /// </summary>
    public List<RewardModel> GetRewardSetUsingWeight()
    {
        return WeightedRandomization.Choose(rewardSets).rewardsInSet;
    }
    public RewardModel GetRewardUsingWeight(List<RewardModel> argSetToPickFrom)
    {
        return WeightedRandomization.Choose(argSetToPickFrom);
    }
}

public class RewardSet : IWeighted
{
    public int weight;
    public List<RewardModel> rewardsInSet = new List<RewardModel>();

    /// <summary>
    /// Sets built without a weight keep weight 0. A lone set is still chosen, through Choose's
    /// fallback to the first item.
    /// </summary>
    public RewardSet() { }
    public RewardSet(params RewardModel[] rewardsToAdd)
    {
        for (int i = 0; i < rewardsToAdd.Length; i++)
        {
            rewardsInSet.Add(rewardsToAdd[i]);
        }
    }
    public RewardSet(int argWeight, params RewardModel[] rewardsToAdd)
    {
        weight = argWeight;
        for (int i = 0; i < rewardsToAdd.Length; i++)
        {
            rewardsInSet.Add(rewardsToAdd[i]);
        }
    }
    public int GetWeight()
    {
        return weight;
    }
}

public class RewardModel : IWeighted
{
    public string itemInventoryId;
    public string itemIconName;
    public int quantity;
    public int weight;
    public int GetWeight()
    {
        return weight;
    }
}
