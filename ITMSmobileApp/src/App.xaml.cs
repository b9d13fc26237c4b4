using ITMSmobileApp.Views;
using Xamarin.Forms;

namespace ITMSmobileApp
{
    public partial class App : Application
    {
        public App()
        {
            InitializeComponent();

            //AppShell은 로그인 후 UserInfo가 있어야 하므로 로그인 페이지가 만든다
            MainPage = new LoginPage();
        }
    }
}
