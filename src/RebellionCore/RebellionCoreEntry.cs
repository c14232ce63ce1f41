/*
 * Loads the plugin and starts the core once the game is running. Load sets up the logger, applies
 * attribute-based Harmony patches, then uses RebPatcher to attach a postfix to
 * StartMainGame.Start. RebPatcher finds that postfix by its name. When it runs, OnGameLoaded
 * initializes CoreManager, guarded by a static flag.
 */
using BepInEx;
using BepInEx.Unity.IL2CPP;
using Rebellion.CoreManager;
using Rebellion.Utilities;
using Rebellion.Utilities.Dev;
using System.Reflection;
using UnityEngine;

namespace RebellionCore
{
    [BepInPlugin("REB", "Rebellion-Core", "0.0.1")]
    public class RebellionCoreEntry : BasePlugin
    {
        private static bool m_started = false;

        private RebPatcher<RebellionCoreEntry> m_patcher;

        public override void Load()
        {
            // Setup Logger For Later Usage!!
            RebLogger.Setup();

            // PatchAll with no argument applies the Harmony patch classes declared in this
            // assembly.
            new HarmonyLib.Harmony("Rebellion").PatchAll();

            m_patcher = new RebPatcher<RebellionCoreEntry>("RebellionEntry");

            m_patcher.Patch<StartMainGame>("Start",HarmonyLib.HarmonyPatchType.Postfix, BindingFlags.Public | BindingFlags.Instance);

            RebLogger.Current.LogMessage("Rebellion Loaded!");
        }
      
        
      
        /// <summary>
        /// The name must follow RebPatcher's ClassName__Method__Postfix pattern and stay private
        /// static, because the handler lookup searches only static non-public methods.
        /// </summary>
        private static void StartMainGame__Start__Postfix()
        {

            OnGameLoaded();
        }

        public static void OnGameLoaded()
        {
            // OnGameLoaded is public, so the flag keeps CoreManager.Initialize to one run even if
            // Start fires again or the method is called directly.
            if (m_started) return;
            m_started = true;
            CoreManager.Initialize();
            RebLogger.Current.LogMessage("Rebellion INITIATED!");
        }
    }
}
