/*
 * Code-behind of the asset menu page. Each time the page appears it sets route 1 for the back
 * button. One button opens a ZXing camera page whose first result routes to BarcodeScan with the
 * code as the codenum query value, and the other routes to IndividualReg.
 */
using ITMSmobileApp.Models;
using ITMSmobileApp.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing.Net.Mobile.Forms;

namespace ITMSmobileApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AssetManage : ContentPage
    {
        public AssetManage()
        {
            InitializeComponent();
            Appearing += (sender, e) => ITMS_R.NowPageRoute = 1;

            ((AssetManageViewModel)BindingContext).Initialize(this);
        }

        // 바코드실사
        private async void Button_Clicked(object sender, EventArgs e)
        {
            var scanPage = new ZXingScannerPage();

            scanPage.OnScanResult += (result) =>
            {
                // Stops scanning so that later frames do not fire this handler again while the
                // scanner is being closed.
                scanPage.IsScanning = false;

                // The scanner is popped before routing, so BarcodeScan takes its place instead of
                // opening above the camera.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await Navigation.PopAsync();
                    // Escaped so that a code containing &, ? or spaces stays one query value.
                    await Shell.Current.GoToAsync($"BarcodeScan?codenum={Uri.EscapeDataString(result.Text)}");
                });
            };

            await Navigation.PushAsync(scanPage);
        }

        // 개별실사
        private async void Button_Clicked_1(object sender, EventArgs e)
        {
            await Shell.Current.GoToAsync("IndividualReg");
        }
    }
}
