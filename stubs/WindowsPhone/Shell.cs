// Stand-in for the phone shell (Microsoft.Phone.Shell): PhoneApplicationService with the app's
// lifecycle events, which the device raises (Launching at start, Deactivated / Activated,
// Closing), and the system tray's IsVisible attached property.
using System;
using System.Collections.Generic;
using System.Windows;

namespace Microsoft.Phone.Shell
{
    public sealed partial class LaunchingEventArgs : EventArgs { }
    public sealed partial class ClosingEventArgs : EventArgs { }
    public sealed partial class DeactivatedEventArgs : EventArgs { }

    public sealed partial class ActivatedEventArgs : EventArgs { }

    public partial class PhoneApplicationService
    {
        public static PhoneApplicationService Current { get; private set; }

        public event EventHandler<LaunchingEventArgs> Launching;
        public event EventHandler<ClosingEventArgs> Closing;
        public event EventHandler<ActivatedEventArgs> Activated;
        public event EventHandler<DeactivatedEventArgs> Deactivated;

        public PhoneApplicationService() { Current = this; }

        /// <summary>
        /// Lifecycle events fire only when the emulated device calls these internal Raise methods.
        /// On the phone, the operating system raises them.
        /// </summary>
        internal void RaiseLaunching() { if (Launching != null) Launching(this, new LaunchingEventArgs()); }
        internal void RaiseClosing() { if (Closing != null) Closing(this, new ClosingEventArgs()); }
        internal void RaiseDeactivated() { if (Deactivated != null) Deactivated(this, new DeactivatedEventArgs()); }
        internal void RaiseActivated() { if (Activated != null) Activated(this, new ActivatedEventArgs()); }
    }

    public static partial class SystemTray
    {
        public static readonly DependencyProperty IsVisibleProperty = DependencyProperty.RegisterAttached("IsVisible", typeof(bool), typeof(SystemTray), new PropertyMetadata(true));
        public static void SetIsVisible(DependencyObject element, bool isVisible) { element.SetValue(IsVisibleProperty, isVisible); }
    }
}
