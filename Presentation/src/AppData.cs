using Android.Content;
using LSRetail.Omni.Domain.DataModel.Base.Setup;
using Presentation.Utils;

namespace Presentation
{
    /// <summary>
    /// State shared by all screens of one session: the logged-on terminal (with its store and staff)
    /// and the number of worksheets waiting to be sent.
    /// </summary>
    public static class AppData
    {
        public static Terminal Terminal { get; set; }
        public static int WorksheetCount { get; set; }
        public static bool WorksheetNumberNeedsUpdate { get; set; } = true;

        /// <summary>
        /// With debug settings on, screens keep their own titles instead of the caption they were opened with.
        /// </summary>
        public static bool UseDebugSettings(Context context)
        {
            return PreferenceUtils.GetInt(context, "UseDebugSettings", 0) == 1;
        }
    }
}
