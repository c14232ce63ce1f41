/*
 * Patches the game's settings manager so each OnApplicationFocus call copies its focus argument
 * into the static GameIsFocused flag.
 */
using Rebellion.Utilities;

namespace Rebellion.CoreManager.Managers;

public class CellSettingsRebManager : GameManagerRebBase
{
    public static bool GameIsFocused;

    private RebPatcher<CellSettingsRebManager> m_patcher;

    private void Start()
    {
        // Starts true, so the flag reads as focused until the first focus event arrives.
        GameIsFocused = true;
        m_patcher = new RebPatcher<CellSettingsRebManager>();
        m_patcher.Patch<CellSettingsManager>("OnApplicationFocus", HarmonyLib.HarmonyPatchType.Postfix,
            System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public);
    }

    /// <summary>
    /// Runs after each patched OnApplicationFocus and stores its focus argument.
    /// </summary>
    private static void CellSettingsManager__OnApplicationFocus__Postfix(bool focus)
    {
        GameIsFocused = focus;
    }

}
