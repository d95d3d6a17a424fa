/*
 * Gives screenshot upload progress its own event-argument type, reusing EasyHttp's
 * `ProgressChangedEventArgs` unchanged.
 */
using static Zenvitor.CommUtilities.EasyHttp;

namespace Zenvitor.CommUtilities.Screenshot
{
    public class ScreenshotUploadProgressChangedEventArgs : ProgressChangedEventArgs
    {
        public ScreenshotUploadProgressChangedEventArgs() : base()
        {
        }
    }
}
