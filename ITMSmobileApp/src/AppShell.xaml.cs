/*
 * Sets up the app shell: it registers the routes for the detail pages, shows the user's name, last
 * login date and app version through bindings to itself, and handles logout. Logout clears the
 * saved "InputPass" and returns to the login page. The hardware back button is routed using the
 * shared ITMS_R.NowPageRoute value.
 */
using ITMSmobileApp.Models;
using ITMSmobileApp.Views;
using System;
using System.Diagnostics;
using Xamarin.Forms;
using static ITMSmobileApp.Models.ITMS_R;

namespace ITMSmobileApp
{
    public partial class AppShell : Xamarin.Forms.Shell
    {
        public string UserNameForShell { get; set; }
        public string LastConnectForShell { get; set; }
        public string AppVersion { get; set; }

        public AppShell()
        {
            InitializeComponent();

            //디테일이 갈 페이지 라우팅(이동)
            Routing.RegisterRoute("BarcodeScan", typeof(BarcodeScan));
            Routing.RegisterRoute("FailureManageDetail", typeof(FailureManageDetail));
            Routing.RegisterRoute("IndividualReg", typeof(IndividualReg));

            //Shell 바인딩 및 정보 삽입 Shell
            UserNameForShell = UserInfo.RealName;
            LastConnectForShell = UserInfo.LastLoginDate;
            AppVersion = DependencyService.Get<IAppVersionAndBuild>().GetVersionNumber();
            // The three values are set before the binding context is assigned, because these plain
            // properties raise no change notice.
            this.BindingContext = this;
        }

        private async void OnMenuItemClicked(object sender, EventArgs e)
        {
            // Both clearing and saving are awaited, so the stored value is gone before the login
            // page opens.
            Application.Current.Properties["InputPass"] = null;
            await Application.Current.SavePropertiesAsync();
            // Handle the event
            await Shell.Current.GoToAsync("//LoginPage");
        }

        protected override bool OnBackButtonPressed()
        {
            //안드로이드 pagingRoute
            //0 LoginPage, 1 AboutPage, 2 detail
            if (ITMS_R.NowPageRoute == 0) //로그인창일때 종료
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    if (await DisplayAlert("종료", "앱을 종료하시겠습니까?", "Yes", "No"))
                    {
                        Process.GetCurrentProcess().CloseMainWindow(); //윈 닫
                    }
                });
            }
            else if (ITMS_R.NowPageRoute == 1) { Shell.Current.GoToAsync("//AboutPage"); } //메뉴창이면
            else { ITMS_R.NowPageRoute = 1; Application.Current.MainPage.Navigation.PopAsync(); } //디테일이면
            // Returning true keeps every back press in this handler, so the platform never pops
            // the page itself.
            return true;
        }
    }
}
