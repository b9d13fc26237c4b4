/*
 * Detail page for a scanned code: it sets route 2 once, at construction rather than on Appearing,
 * then lets its view model hook the page's Appearing.
 */
using ITMSmobileApp.Models;
using ITMSmobileApp.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ITMSmobileApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BarcodeScan : ContentPage
    {
        public BarcodeScan()
        {
            InitializeComponent();
            ITMS_R.NowPageRoute = 2;

            ((BarcodeScanViewModel)BindingContext).Initialize(this);
        }
    }
}
