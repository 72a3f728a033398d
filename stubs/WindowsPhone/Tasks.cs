// Stand-in for the phone's launchers and choosers (Microsoft.Phone.Tasks) and the marketplace
// licence (Microsoft.Phone.Marketplace). Choosers complete on the UI thread with the photo the
// device was told to hand over (Device.NextCameraPhoto / NextChooserPhoto), or as cancelled;
// launchers print what the phone would open. The licence answers trial.
using System;
using System.IO;
using System.Windows;
using Microsoft.Phone;

namespace Microsoft.Phone.Tasks
{
    public enum TaskResult { OK = 1, Cancel = 2 }

    public partial class TaskEventArgs : EventArgs
    {
        public TaskResult TaskResult { get; internal set; }
    }

    public partial class PhotoResult : TaskEventArgs
    {
        public Stream ChosenPhoto { get; internal set; }
        public string OriginalFileName { get; internal set; }
    }

    public abstract partial class ChooserBase<TTaskEventArgs> where TTaskEventArgs : TaskEventArgs
    {
        public event EventHandler<TTaskEventArgs> Completed;

        public abstract void Show();

        /// <summary>Completes on the UI thread, as the phone does when the app comes back.</summary>
        internal void Complete(TTaskEventArgs e)
        {
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                if (Completed != null) Completed(this, e);
            });
        }
    }

    /// <summary>The photo handed over by the device, read into memory; null when cancelled.</summary>
    internal static class PhotoHandOver
    {
        internal static PhotoResult Take(string what, string file)
        {
            if (file == null)
            {
                Device.Output.WriteLine("[" + what + "] cancelled");
                return new PhotoResult { TaskResult = TaskResult.Cancel };
            }
            string path = Path.GetFullPath(file);
            Device.Output.WriteLine("[" + what + "] hands over " + path);
            return new PhotoResult { TaskResult = TaskResult.OK, ChosenPhoto = new MemoryStream(File.ReadAllBytes(path)), OriginalFileName = path };
        }
    }

    public partial class PhotoChooserTask : ChooserBase<PhotoResult>
    {
        public override void Show()
        {
            string file = Device.NextChooserPhoto;
            Device.NextChooserPhoto = null;
            Complete(PhotoHandOver.Take("photo chooser", file));
        }
    }

    public partial class CameraCaptureTask : ChooserBase<PhotoResult>
    {
        public override void Show()
        {
            string file = Device.NextCameraPhoto;
            Device.NextCameraPhoto = null;
            Complete(PhotoHandOver.Take("camera", file));
        }
    }

    public partial class EmailComposeTask
    {
        public string To { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }

        public void Show()
        {
            Device.Output.WriteLine("[email] to: " + To + " | subject: " + Subject + " | body: " + Body);
        }
    }

    public partial class WebBrowserTask
    {
        public string URL { get; set; }

        public void Show()
        {
            Device.Output.WriteLine("[web browser] " + URL);
        }
    }

    public partial class MarketplaceDetailTask
    {
        public string ContentIdentifier { get; set; }

        public void Show()
        {
            Device.Output.WriteLine("[marketplace] details of " + (ContentIdentifier ?? "this application"));
        }
    }
}

namespace Microsoft.Phone.Marketplace
{
    public sealed partial class LicenseInformation
    {
        /// <summary>
        /// The marketplace stand-in answers unpaid. Only a test's own call may change this; no
        /// setting, argument or start of the device does.
        /// </summary>
        internal static bool Trial = true;

        public bool IsTrial() { return Trial; }
    }
}
