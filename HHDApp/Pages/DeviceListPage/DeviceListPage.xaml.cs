using LorsaLio.Data;
using Rg.Plugins.Popup.Services;
using HHDApp.Devices;
using static HHDApp.Devices.DeviceManager;
using LorsaLio.AppStructure;
using LorsaLio.Controls;
using Xamarin.Forms;
using HHDApp.DranoNex;

namespace HHDApp.Pages.DeviceListPage
{
    public partial class DeviceListPage : NoNavigationContentPage
    {
        public DeviceListPage() : base() 
		{
			this.InitializeComponent ();
        }

        /// <summary>
        /// Stops any device discovery started on this page when it goes out of view.
        /// </summary>
        protected override void OnDisappearing()
        {
            try
            {
                base.OnDisappearing();
                DeviceManager.Instance.CommunicationManager.CancelDiscover();
            }
            catch
            {
                //DO NOT DO ANYTHING WITH EXCEPTION. THIS HAPPENS ON OCCASION AND STOPS APP FROM FUNCTIONING.
            }
        }
    }
}
