/*
 * A content view that exposes the shared device manager's hand-held dynamometer manager for
 * binding, and builds no visual tree on an emulator.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using HHDApp.Devices;

namespace HHDApp.ContentViews.DeviceBar
{
    [XamlCompilation(XamlCompilationOptions.Skip)]
    public partial class DeviceBarContentView : ContentView
    {
        public DeviceBarContentView()
        {
            // Returning before InitializeComponent leaves the view empty, while HHDManager still
            // resolves.
            if (AppMainPageHelper.RunningOnEmulator)
                return;

            InitializeComponent();
        }

        public HandHeldDynamometerDeviceManager HHDManager
        {
            get
            {
                return DeviceManager.Instance.HandHeldDynamometerManager;
            }
        }
    }
}
