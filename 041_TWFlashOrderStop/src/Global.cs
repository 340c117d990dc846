/*
 * Shared flags: static settings read process-wide, plus one per-instance stop-grid visibility
 * flag.
 */
namespace TWFlashOrderStop
{
    public class Global
    {
        public static bool BoolTechRODShow;
        public static int RODType;
        public bool BoolStopGridVisibility = true;

        public static bool BoolStopGridVisibilityBySymbol = true;
    }
}
