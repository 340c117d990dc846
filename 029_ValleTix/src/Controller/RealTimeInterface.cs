/*
 * Receiver for live KData bars, registered through TC_AddRTcontrol, with a close hook.
 */
namespace ValleTix.Controller {
    public interface RealTimeInterface {
        void TC_RealTimeData(KData kd);
        void TC_Close();
    }
}
