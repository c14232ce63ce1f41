using HarmonyLib;
using LevelGeneration;
using Rebellion.Utilities;
using UnityEngine;

namespace Rebellion.CoreManager.Managers
{
    public class LevelGenerationReb : GameManagerRebBase
    {
        public static LevelGenerationReb Current;

        #region Patcher
        private RebPatcher<LevelGenerationReb> m_patcher;
        #endregion

        private void Awake()
        {
            Current = this;
        }

        private void Start()
        {
            m_patcher = new RebPatcher<LevelGenerationReb>();
            m_patcher.Patch<LG_Distribute_PickupItemsPerZone>(nameof(LG_Distribute_PickupItemsPerZone.Build), HarmonyPatchType.Prefix);
        }

        /// <summary>
        /// A weighted entry; Weight is relative, not a probability.
        /// </summary>
        private class CommodityPickUpSpawn
        {
            public uint CommodityID;
            public float Weight;

            /// <summary>
            /// Roulette pick: a random point in the total weight falls into one entry's share. With
            /// weights 0.2, 0.4, 0.5, 0.1 the total is 1.2; a point of 0.7 passes the first two
            /// (0.2 + 0.4) and lands in the third.
            /// </summary>
            public static CommodityPickUpSpawn GetBestCommoditySpawn(CommodityPickUpSpawn[] pool)
            {
                float totalRarity = 0f;
                foreach (var candidate in pool)
                {
                    totalRarity += candidate.Weight;
                }

                float currentValue = UnityEngine.Random.value * totalRarity;
                foreach (var candidate in pool)
                {
                    if (currentValue < candidate.Weight)
                        return candidate;
                    currentValue -= candidate.Weight;
                }
                // Reached only if rounding leaves the point at or past the total; an empty pool
                // throws here.
                return pool[pool.Length - 1];
            }
        }

        #region Commodity for pickupItems Spawn
        CommodityPickUpSpawn[] pool =
        {
            new CommodityPickUpSpawn() { CommodityID = 118, Weight = 0.2f },
            new CommodityPickUpSpawn() { CommodityID = 119, Weight = 0.4f },
            new CommodityPickUpSpawn() { CommodityID = 121, Weight = 0.5f },
            new CommodityPickUpSpawn() { CommodityID = 120, Weight = 0.1f },
        };

        /// <summary>
        /// Replaces the item id for every item pickup spawn in a zone before it is built.
        /// </summary>
        private static void LG_Distribute_PickupItemsPerZone__Build__Prefix(LG_Distribute_PickupItemsPerZone __instance)
        {
            if (__instance.m_pickupType == ePickupItemType.Item)
            {
                RebLogger.Current.LogMessage($"Spawning commidity instead of 0!!!");
                __instance.m_genericItemId = CommodityPickUpSpawn.GetBestCommoditySpawn(Current.pool).CommodityID;
            }
        }
        #endregion
    }
}
