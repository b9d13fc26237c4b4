/*
 * Reads the app version from the platform service when constructed. The login command navigates to
 * the AboutPage route.
 */
using ITMSmobileApp.Models;
using System;
using Xamarin.Forms;

namespace ITMSmobileApp.ViewModels
{
    public class LoginViewModel : BaseViewModel
    {
        public string AppVersion { get; set; }

        public Command LoginCommand { get; }

        public LoginViewModel()
        {
            AppVersion = DependencyService.Get<IAppVersionAndBuild>().GetVersionNumber();
            LoginCommand = new Command(OnLoginClicked);
        }

        private async void OnLoginClicked(object obj)
        {
            // The "//" prefix makes this an absolute Shell route, which replaces the current
            // navigation stack.
            await Shell.Current.GoToAsync("//AboutPage");
        }
    }
}
