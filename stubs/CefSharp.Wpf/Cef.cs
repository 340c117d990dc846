// Stand-in for CefSharp's process-wide setup (Cef, settings, request context, keyboard handler):
// no browser engine is started; Initialize and Shutdown only track whether it was set up.
namespace CefSharp
{
    public enum LogSeverity
    {
        Error
    }

    public abstract class CefSettingsBase
    {
        public LogSeverity LogSeverity { get; set; }

        public string CachePath { get; set; }
    }

    public static class Cef
    {
        public static bool IsInitialized { get; private set; }

        public static bool Initialize(CefSettingsBase settings)
        {
            IsInitialized = true;
            return true;
        }

        public static void Shutdown()
        {
            IsInitialized = false;
        }
    }

    public class RequestContextSettings
    {
        public string CachePath { get; set; }

        public bool PersistSessionCookies { get; set; }
    }

    /// <summary>No engine runs, so the settings are not kept.</summary>
    public class RequestContext
    {
        public RequestContext(RequestContextSettings settings)
        {
        }
    }

    /// <summary>Handed to a browser to see its key events; the stand-in browser raises none.</summary>
    public interface IKeyboardHandler
    {
    }
}
