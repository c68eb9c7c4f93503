using Android.App;

namespace Presentation.Activities.CountingArea
{
    /// <summary>
    /// Opened for worksheets that count by area; shows the worksheet's lines like the journal screen.
    /// </summary>
    [Activity(Label = "CountingArea")]
    public class CountingAreaActivity : Journal.JournalActivity
    {
    }
}
