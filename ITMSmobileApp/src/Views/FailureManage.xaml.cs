/*
 * Code-behind for a page that loads its XAML, sets a shared route marker to 1 whenever the page
 * appears, and passes itself to its view model. Image button taps open a detail route carrying the
 * tapped item's id.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing.Net.Mobile.Forms;

namespace ITMSmobileApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FailureManage : ContentPage
    {
        public FailureManage()
        {
            InitializeComponent();
            Appearing += (sender, e) => Models.ITMS_R.NowPageRoute = 1;

            // BindingContext comes from the XAML, so this cast must follow InitializeComponent.
            var vm = (ViewModels.FailureManageViewModel)BindingContext;
            vm.Initialize(this);
        }

        private async void ImageButton_Clicked(object sender, EventArgs e)
        {
            // CommandParameter must hold a boxed int, or the unboxing cast throws.
            int id = (int)((ImageButton)sender).CommandParameter;
            await Shell.Current.GoToAsync($"FailureManageDetail?itemid={id}");
        }

        private void Button_Clicked(object sender, EventArgs e)
        {
            int id = (int)((Button)sender).CommandParameter;
        }
    }
}
