/*
 * Exposes the DebugMode flag of the currently loaded global settings as a read-only static
 * property, read fresh on each access.
 */
namespace PeldeRen {
    public static class Debugging {
        public static bool DebugActive {
            get {
                return Settings.Global.DebugMode;
            }
        }
    }
}
