/*
 * Tracks one inventory item type as a free balance and a paid balance, plus running totals of what
 * has been spent. Key and KeyFromString map item types to and from string keys, with Misc as the
 * fallback in both directions. Increases add to one balance. DecreaseAmount spends paid units
 * first, then free ones, and records what it takes in the used totals. The fields are public, so
 * other code can set them without going through these methods.
 */
using System;
using UnityEngine;

namespace Quavinix
{
    public class InventoryDataModel
    {
        public static string Key(InventoryItemType type)
        {
            // Misc, and any value without a case, maps to "misc".
            string result = InventoryDataModel.MISC_KEY;
            switch(type)
            {
                case InventoryItemType.Coins:
                    result = InventoryDataModel.COIN_KEY;
                break;
                case InventoryItemType.Lives:
                    result = InventoryDataModel.LIVES_KEY;
                break;
                case InventoryItemType.Radial_Boost:
                    result = InventoryDataModel.RADIAL_BOOST_KEY;
                break;
                case InventoryItemType.Linear_Boost:
                    result = InventoryDataModel.LINEAR_BOOST_KEY;
                break;
                case InventoryItemType.Rainbow_Boost:
                    result = InventoryDataModel.RAINBOW_BOOST_KEY;
                break;
                case InventoryItemType.Slingshot_Boost:
                    result = InventoryDataModel.SLINGSHOT_BOOST_KEY;
                break;
                case InventoryItemType.Shuffle_Boost:
                    result = InventoryDataModel.SHUFFLE_BOOST_KEY;
                break;
                case InventoryItemType.Crystals:
                    result = InventoryDataModel.CRYSTALS_KEY;
                break;
            }
            return result;
        }

        public static InventoryItemType KeyFromString(string strType)
        {
            // Comparison is exact and case-sensitive; null, empty or unknown strings give Misc,
            // and Lives matches "Hearts", not "Lives".
            InventoryItemType found = InventoryItemType.Misc;
            if(!string.IsNullOrEmpty(strType))
            {
                if(strType.Equals(InventoryDataModel.COIN_KEY))
                {
                    found = InventoryItemType.Coins;
                }
                if(strType.Equals(InventoryDataModel.LIVES_KEY))
                {
                    found = InventoryItemType.Lives;
                }

                if(strType.Equals(InventoryDataModel.RADIAL_BOOST_KEY))
                {
                    found = InventoryItemType.Radial_Boost;
                }

                if(strType.Equals(InventoryDataModel.LINEAR_BOOST_KEY))
                {
                    found = InventoryItemType.Linear_Boost;
                }

                if(strType.Equals(InventoryDataModel.RAINBOW_BOOST_KEY))
                {
                    found = InventoryItemType.Rainbow_Boost;
                }

                if(strType.Equals(InventoryDataModel.SLINGSHOT_BOOST_KEY))
                {
                    found = InventoryItemType.Slingshot_Boost;
                }

                if(strType.Equals(InventoryDataModel.SHUFFLE_BOOST_KEY))
                {
                    found = InventoryItemType.Shuffle_Boost;
                }
                if(strType.Equals(InventoryDataModel.CRYSTALS_KEY))
                {
                    found = InventoryItemType.Crystals;
                }
            }

            return found;
        }

        //types
        public enum InventoryItemType
        {
            /// <summary>
            /// Misc is the first value, so a new model's _type is Misc until it is assigned.
            /// </summary>
            Misc, Coins,  Lives, Radial_Boost,  Linear_Boost,  Rainbow_Boost,  Slingshot_Boost,  Shuffle_Boost, Crystals
        }

        public const string COIN_KEY = "Coins";
        public const string LIVES_KEY = "Hearts";
        public const string CRYSTALS_KEY = "Crystals";
        public const string MISC_KEY = "misc";

        public const string RADIAL_BOOST_KEY = "radial_boost";
        public const string RAINBOW_BOOST_KEY = "rainbow_boost";
        public const string LINEAR_BOOST_KEY = "linear_boost";
        public const string SLINGSHOT_BOOST_KEY = "slingshot_boost";
        public const string SHUFFLE_BOOST_KEY = "shuffle_boost";

        /// <summary>
        /// _amount is the free balance and _amountPaid the paid one; the two used fields only grow,
        /// and only through DecreaseAmount.
        /// </summary>
        public InventoryItemType _type; 
        public ulong _amount;
        public ulong _amountPaid;
        public ulong _amountUsed;
        public ulong _paidAmountUsed;


        public ulong Amount()
        {
            return _amount;
        }

        public ulong PaidAmount()
        {
            return _amountPaid;
        }

        public ulong TotalAmount()
        {
            // Free plus paid: 10 free and 3 paid give 13.
            return (Amount() + PaidAmount());
        }

        public ulong UsedAmount()
        {
            return _amountUsed;
        }

        public ulong UsedPaidAmount()
        {
            return _paidAmountUsed;
        }

        public ulong TotalUsedAmount()
        {
            return (UsedAmount() + UsedPaidAmount());
        }

        public void IncreaseAmount(ulong amount)
        {
            _amount += amount;
        }

        public void IncreasePaidAmount(ulong amount)
        {
            _amountPaid += amount;
        }

        /// <summary>
        /// If decreases all of paid or needs to borrow from free, it is considered used
        /// </summary>
        /// <param name="amount">Amount.</param>
        public void DecreaseAmount(ulong amount)
        {
            // A shortfall is only logged; the method still spends what it can, and neither balance
            // is taken below zero.
            if(TotalAmount() < amount)
            {
                Debug.Log(string.Format("Attempting to decrement from {0} without sufficient amount.", Key(_type)));
            }

            ulong toDecrement = amount;
            // Paid units go first: with 3 paid, 10 free and a request of 5, paid drops to 0, 2
            // remain, and free drops to 8.
            if(PaidAmount() > 0)
            {
                if(PaidAmount() >= toDecrement)
                {
                    // Paid covers the whole request, so nothing is left for the free step.
                    SubtractPaidAmount(toDecrement);
                    AddUsedPaidAmount(toDecrement);
                    toDecrement = 0; 
                }
                else
                {
                    ulong currPaid = _amountPaid;
                    SubtractPaidAmount(currPaid);
                    AddUsedAmount(currPaid);
                    toDecrement -= currPaid; 
                }
            }

            // When toDecrement is already 0, this step adds and subtracts nothing.
            if(Amount() > 0)
            {
                if(Amount() >= toDecrement)
                {
                    AddUsedAmount(toDecrement);
                    SubtractAmount(toDecrement);
                }
                else
                {
                    // Not enough free units: all of them are taken and the rest of the request
                    // goes unmet.
                    AddUsedAmount(Amount());
                    SubtractAmount(Amount());
                }
            }
        }

        /// <summary>
        /// The private helpers do no range checks; DecreaseAmount bounds the amounts before calling
        /// them.
        /// </summary>
        private void SubtractAmount(ulong amount)
        {
            _amount -= amount;
        }

        private void SubtractPaidAmount(ulong amount)
        {
            _amountPaid -= amount;
        }

        private void AddUsedAmount(ulong amount)
        {
            _amountUsed += amount;
        }

        private void AddUsedPaidAmount(ulong amount)
        {
            _paidAmountUsed += amount;
        }

    }

}
