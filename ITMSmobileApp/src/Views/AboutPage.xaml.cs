/*
 * Main screen: it shows the signed-in user's department, name and permission group, passes itself
 * to its view model, and each button jumps to the failure request, failure handling or asset audit
 * route.
 */
using ITMSmobileApp.Models;
using ITMSmobileApp.ViewModels;
using System;
using Xamarin.Forms;

namespace ITMSmobileApp.Views
{
    public partial class AboutPage : ContentPage
    {
        public AboutPage()
        {
            // Must run first, because it creates the UserName control that the next lines use.
            InitializeComponent();            
            // Shell keeps the page, so the route is set each time it shows, not once.
            Appearing += (sender, e) => ITMS_R.NowPageRoute = 0; //메인화면
            // ITMS_R.UserInfo must be set before this page is built, giving text like "Dept / Name
            // / Group".
            UserName.Text = ITMS_R.UserInfo.DeptName +" / "+ ITMS_R.UserInfo.RealName +" / "+ ITMS_R.UserInfo.AuthGroupName;
            (BindingContext as AboutViewModel).Initialize(this);
        }

        // 장애접수/등록
        private async void Button_Clicked(object sender, EventArgs e)
        {
            // The "//" prefix is an absolute Shell route, so the current navigation stack is
            // replaced rather than pushed onto.
            await Shell.Current.GoToAsync("//FailureReq");
        }

        // 장애조치관리
        private async void Button_Clicked_1(object sender, EventArgs e)
        {
            await Shell.Current.GoToAsync("//FailureManage");
        }

        // 실사관리
        private async void Button_Clicked_2(object sender, EventArgs e)
        {
            await Shell.Current.GoToAsync("//AssetManage");
        }

        // 장애조치관리 더보기
        private async void ImageButton_Clicked(object sender, EventArgs e)
        {
            // Goes to the same route as Button_Clicked_1.
            await Shell.Current.GoToAsync("//FailureManage");
        }

        // 자산실사 더보기
        private async void ImageButton_Clicked_1(object sender, EventArgs e)
        {
            await Shell.Current.GoToAsync("//AssetManage");
        }
    }
}
