// Stand-in for what the phone itself decides outside the app: the photo the camera or the photo
// chooser hands over, how the user answers a message box, where the media library keeps its
// pictures, and the screen on which the phone shows what it opens (mail, browser, marketplace).
//
// The device (stubs/Phone) and the tests set these hooks; the services of this library read them:
// - NextCameraPhoto / NextChooserPhoto: the file that the next CameraCaptureTask / PhotoChooserTask
//   hands over; null means the user cancels. Each is used once, then goes back to null.
// - NextMessageBoxAnswer: how the next MessageBox.Show is answered (Cancel when nothing was told);
//   used once.
// - MediaLibraryFolder: the media library's folder: the environment variable PHONE_MEDIA_LIBRARY,
//   else ./MediaLibrary under the working folder; a test may set its own.
// - Output: where the phone prints what it shows or opens (Console.Out unless set).
// Other device-facing raisers sit with their types: PhoneApplicationService.Raise*,
// PhoneApplicationFrame.PressBack / Rotate / RaiseShown, GestureListener.Raise*,
// MultiTouchBehavior.Pinch / Drag, MenuItem.Tap, ContextMenu.IsOpen,
// IsolatedStorageSettings.Forget. LicenseInformation's answer is not a hook of the device: only a
// test's own call may change it (LicenseInformation.Trial).
using System;
using System.IO;
using System.Windows;

namespace Microsoft.Phone
{
    internal static class Device
    {
        internal static string NextCameraPhoto;
        internal static string NextChooserPhoto;
        internal static MessageBoxResult NextMessageBoxAnswer = MessageBoxResult.Cancel;

        private static string mediaLibraryFolder;
        internal static string MediaLibraryFolder
        {
            get
            {
                if (mediaLibraryFolder != null) return mediaLibraryFolder;
                string env = Environment.GetEnvironmentVariable("PHONE_MEDIA_LIBRARY");
                return string.IsNullOrEmpty(env) ? Path.Combine(Directory.GetCurrentDirectory(), "MediaLibrary") : env;
            }
            set { mediaLibraryFolder = value; }
        }

        private static TextWriter output;
        internal static TextWriter Output
        {
            get { return output ?? Console.Out; }
            set { output = value; }
        }
    }
}
