/*
 * Pause and resume hooks; resume supplies the Android Context to use.
 */
using Android.Content;

namespace ObleMex.Rfid.AsciiProtocol.Extensions
{
    public interface IAndroidLifecycle
    {
        void OnPause();

        void OnResume(Context context);
    }
}
