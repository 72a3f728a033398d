using System;
using System.Diagnostics;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using DraraRio.Media.Imaging;
using DraraRio.Phone.Controls;

namespace DraraRio.PhotoStudio
{
    public partial class App : Application
    {
        public pnavPages pnavFromSubpage;
        public HSlider pnavColorSlider;
        public Color pnavColorPicked;
        private BitmapQueue bitmapQueue;
        public BitmapQueue BitmapQueue
        {
            get { return bitmapQueue; }
        }
        public Color[] ColorPickerPresets = null;
        public PhoneApplicationFrame RootFrame { get; private set; }
        /// <summary>
        /// Settings and the bitmap queue are loaded here, after storage setup, so pages built later
        /// can read them.
        /// </summary>
        public App()
        {
            UnhandledException += Application_UnhandledException;
            if (Debugger.IsAttached)            
                Application.Current.Host.Settings.EnableFrameRateCounter = true;
            InitializeComponent();
            InitializePhoneApplication();
            SetupIsolatedStorageSpace();
            // about SETTINGS
            ApplicationSettings appset = new ApplicationSettings();
            appset.Load();
            // about BITMAP QUEUE
            this.bitmapQueue = new BitmapQueue();
            bitmapQueue.Load();
            // color picker presets
            ColorPickerPresets = new Color[DraraRio.Phone.Controls.ColorPicker.ColorDefaultPresets.Count()];
            for (int i = 0; i < DraraRio.Phone.Controls.ColorPicker.ColorDefaultPresets.Count(); i++)
                ColorPickerPresets[i] = DraraRio.Phone.Controls.ColorPicker.ColorDefaultPresets[i];
        }
        private void Application_Launching(object sender, LaunchingEventArgs e)
        {
        }
        private void Application_Activated(object sender, ActivatedEventArgs e)
        {
        }
        /// <summary>
        /// Deactivation can end in termination without Closing being raised, so state is saved here
        /// as well as on Closing.
        /// </summary>
        private void Application_Deactivated(object sender, DeactivatedEventArgs e)
        {
            ApplicationSettings.S.Save();
            bitmapQueue.Save();
        }
        private void Application_Closing(object sender, ClosingEventArgs e)
        {
            ApplicationSettings.S.Save();
            bitmapQueue.Save();
        }
        private void RootFrame_NavigationFailed(object sender, NavigationFailedEventArgs e)
        {
            if (Debugger.IsAttached)
            {
                // Una navegación ha generado un error. Se produce la interrupción del depurador.
                Debugger.Break();
            }
        }
        private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            if (Debugger.IsAttached)
            {
                // Se ha producido una excepción no controlada; se interrumpe el depurador.
                Debugger.Break();
            }
        }
        #region Inicialización de aplicación telefónica
        // Evitar la reinicialización doble
        private bool phoneApplicationInitialized = false;

        // No agregue ningún código adicional a este método
        private void InitializePhoneApplication()
        {
            if (phoneApplicationInitialized)
                return;

            // Cree el marco, pero todavía no lo conecte a RootVisual. Se permite que la pantalla de presentación
            // permanezca activa hasta que la aplicación esté lista para representarse.
            RootFrame = new PhoneApplicationFrame();
            RootFrame.Navigated += CompleteInitializePhoneApplication;

            // Controlar errores de navegación
            RootFrame.NavigationFailed += RootFrame_NavigationFailed;

            // Asegurarse de que no se vuelve a inicializar
            phoneApplicationInitialized = true;
        }

        // No agregue ningún código adicional a este método
        private void CompleteInitializePhoneApplication(object sender, NavigationEventArgs e)
        {
            // Establecer el objeto visual raíz para permitir la representación de la aplicación
            if (RootVisual != RootFrame)
                RootVisual = RootFrame;

            // Quitar este controlador, porque ya no se necesita
            RootFrame.Navigated -= CompleteInitializePhoneApplication;
        }
        const long IsolatedStorageMinSize = (5 * 1024 * 1024);
        long IsolatedStorageActualSize;
        /// <summary>
        /// Usable space is the smaller of the quota and the free space. Returns true when that is
        /// at least the 5 MB minimum.
        /// </summary>
        bool CheckActualIsolatedStorageSpace()
        {
            using IsolatedStorageFile isoStoreFile = IsolatedStorageFile.GetUserStoreForApplication();
            long isoAvailableBytes = isoStoreFile.Quota;
            long isoFreeBytesAvailable = isoStoreFile.AvailableFreeSpace;
            IsolatedStorageActualSize = System.Math.Min(isoAvailableBytes, isoFreeBytesAvailable);
            return (IsolatedStorageActualSize >= App.IsolatedStorageMinSize);
        }
        /// <summary>
        /// Asks for the quota to grow by 5 MB only when free space is under the minimum. Returns
        /// true only when that request is granted. Other shortfalls, such as a small quota with
        /// enough free space, return false without asking.
        /// </summary>
        bool SetupIsolatedStorageSpace()
        {
            // Check to see if the minimum storage size has been reached
            if (CheckActualIsolatedStorageSpace())// No need to increase the available space, just return.
                return true;
            // Obtain the virtual store for the application.
            using IsolatedStorageFile isoStoreFile = IsolatedStorageFile.GetUserStoreForApplication();
            long isoFreeBytesAvailable = isoStoreFile.AvailableFreeSpace;
            // Determine of the available space is large enough.
            if (App.IsolatedStorageMinSize > isoFreeBytesAvailable)
            {
                // Can more space be allocated?   
                if (!isoStoreFile.IncreaseQuotaTo((isoStoreFile.Quota + App.IsolatedStorageMinSize)))
                {
                    return false;// The user has disallowed increasing the available storage space.
                }
                return true;// IncreasQuotaTo returned true, user allowed to increase storage space.
            }
            return false;
        }
        #endregion
    }
}
