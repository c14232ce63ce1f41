/*
 * Holds one static BepInEx log source added to the global Logger sources. Current is null until
 * Setup runs, and each Setup call adds another source.
 */
using BepInEx.Logging;

namespace Rebellion.Utilities
{
    public class RebLogger 
    {
        static ManualLogSource m_logger;

        public static void Setup()
        {
            m_logger = new ManualLogSource("Rebellion-Core");
            BepInEx.Logging.Logger.Sources.Add(m_logger);
        }

        public static ManualLogSource Current
        {
            get { return m_logger; }
        }
    }
}
