// Stand-in for Silverlight's Application: the current application, its resources with the phone
// theme keys, its root visual and lifetime objects, and the loading of XAML and resources that
// its assemblies embed.
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Interop;
using System.Windows.Resources;

namespace System.Windows
{
    public partial class Application
    {
        public static Application Current { get; private set; }
        public ResourceDictionary Resources { get; set; } = new ResourceDictionary();
        public UIElement RootVisual { get; set; }
        public List<object> ApplicationLifetimeObjects { get; private set; } = new List<object>();
        public SilverlightHost Host { get; private set; } = new SilverlightHost();

        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        public Application()
        {
            Current = this;
            AddThemeResources();
        }
    }

    public partial class ApplicationUnhandledExceptionEventArgs : EventArgs { }
}

namespace System.Windows.Interop
{
    public partial class SilverlightHost
    {
        public Settings Settings { get; private set; } = new Settings();
    }

    public partial class Settings
    {
        public bool EnableFrameRateCounter { get; set; }
    }
}

namespace System.Windows.Resources
{
    public partial class StreamResourceInfo
    {
        public Stream Stream { get; private set; }
        public StreamResourceInfo(Stream stream) { Stream = stream; }
    }
}
