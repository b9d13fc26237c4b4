/*
 * Handles sign-in: the constructor restores a saved user ID according to a stored switch, then
 * tries to log in again with the stored ID and encrypted password. Manual and automatic logins
 * both go through LoginCheck. It encrypts the password with JALRIRO_DES and posts it with the ID
 * and an app token. On success it stores the encrypted password, fills ITMS_R.UserInfo and loads
 * the obstacle code list. The app's persisted Properties entries "SaveSwitch", "InputID",
 * "InputPass" and "appToken" carry state between runs, and a successful login replaces the main
 * page with AppShell.
 */
using ITMSmobileApp.Models;
using ITMSmobileApp.ViewModels;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ITMSmobileApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : ContentPage
    {
        /// <summary>
        /// View model bound to the page; its IsBusy is set true around each server login and back
        /// to false on either result.
        /// </summary>
        public LoginViewModel bindingModel;
        public LoginPage()
        {



            InitializeComponent();

            bindingModel = new LoginViewModel();
            BindingContext = bindingModel;

            // The ID field is filled only when the switch was stored as "ON" and an ID exists;
            // with no stored switch the field keeps its default.
            if (Application.Current.Properties.ContainsKey("SaveSwitch") == true)
            {
                if ((string)Application.Current.Properties["SaveSwitch"] == "ON")
                {
                    
                    IDsave.IsToggled = true;

                    if (Application.Current.Properties.ContainsKey("InputID") == true)
                    {
                        LoginID.Text = (string)Application.Current.Properties["InputID"];
                    }


                }
                else
                {
                    LoginID.Text = "";
                }
            }

            // AutoLogin is async void, so the constructor does not wait for it; the page appears
            // first and is replaced by the shell if the stored login succeeds.
            AutoLogin();

        }

        async void AutoLogin()
        {
            // Both keys must exist and hold non-null values; with ID saving off, a manual login
            // stores null under "InputID", which stops auto-login even though "InputPass" is kept.
            if (Application.Current.Properties.ContainsKey("InputID") == true && Application.Current.Properties.ContainsKey("InputPass") == true && Application.Current.Properties["InputID"] != null && Application.Current.Properties["InputPass"] != null)
            {
                string vInputID = Application.Current.Properties["InputID"].ToString();
                string vInputPassword;
                try
                {
                    // The stored value is the encrypted form written by LoginCheck, so it is
                    // decrypted here and LoginCheck encrypts it again before sending.
                    vInputPassword = new JALRIRO_DES(ITMS_cryptoKey.CryptoKeyValue).CodeResult(DesType.Decrypt, Application.Current.Properties["InputPass"].ToString());
                }
                catch (Exception)
                {
                    // A password that an earlier build kept as typed: the user logs in once, and
                    // the login keeps it encrypted.
                    return;
                }
                bindingModel.IsBusy = true;
                if (await LoginCheck(vInputID, vInputPassword))
                {
                    bindingModel.IsBusy = false;
                    Application.Current.MainPage = new AppShell();
                }
                else
                {
                    // A failed automatic login shows no alert and leaves the user on this page to
                    // sign in by hand.
                    bindingModel.IsBusy = false;
                }
            }
        }

        private async void Button_Clicked(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(LoginID.Text) || string.IsNullOrEmpty(LoginPass.Text))
            {
                await DisplayAlert("알림", "로그인 정보를 입력하세요", "OK");
                return;
            }

            //인풋 데이터 공백 제거
            var inputID = LoginID.Text.Replace(" ", "");
            // All spaces are removed, not only at the ends, so "ab c" is sent as "abc".
            var inputPassword = LoginPass.Text.Replace(" ", "");

            // The ID is stored or cleared before the server answers, so it is kept even when the
            // login then fails.
            if (IDsave.IsToggled == true)
            {

                Application.Current.Properties["InputID"] = inputID;
                await Application.Current.SavePropertiesAsync();
            }
            else
            {
                Application.Current.Properties["InputID"] = null;
                await Application.Current.SavePropertiesAsync();
            }

            bindingModel.IsBusy = true;

            if (await LoginCheck(inputID, inputPassword))
            {
                bindingModel.IsBusy = false;
                Application.Current.MainPage = new AppShell();
            }
            else
            {
                bindingModel.IsBusy = false;
                await DisplayAlert("알림", "로그인 정보를 확인해주세요", "OK");
            }
        }

        /// <summary>
        /// Returns true only when the POST succeeds and the body is not "-1"; any exception, from
        /// encryption, the request, a non-success status, deserializing or GetCodeList, is caught
        /// and turns into false.
        /// </summary>
        public async Task<bool> LoginCheck(string inputID, string inputPassword)
        {
            try
            {
                JALRIRO_DES cryptoDES = new JALRIRO_DES(ITMS_cryptoKey.CryptoKeyValue);
                string encoded_user_pw = cryptoDES.CodeResult(DesType.Encrypt, inputPassword);
                if (!string.IsNullOrEmpty(inputID) && !string.IsNullOrEmpty(encoded_user_pw))
                {
                    Login_Parameter login_Parameter = new Login_Parameter();
                    login_Parameter.UserId = inputID;
                    login_Parameter.UserPw = encoded_user_pw;
                    // "-" is sent when no non-null "appToken" property is stored.
                    login_Parameter.AppToken = "-";
                    if (Application.Current.Properties.ContainsKey("appToken") == true && Application.Current.Properties["appToken"] != null)
                        login_Parameter.AppToken = Application.Current.Properties["appToken"].ToString();

                    var jsonContent = JsonContent.Create(login_Parameter);

                    var handler = new HttpClientHandler();
                    using (var httpClient = new HttpClient(handler))
                    {
                        var url = ApiPath.ApiPathURL + "Login/ITMS_Login";

                        httpClient.BaseAddress = new Uri(url);
                        httpClient.DefaultRequestHeaders.Accept.Clear();
                        httpClient.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));

                        HttpResponseMessage response = await httpClient.PostAsync(url, jsonContent);

                        response.EnsureSuccessStatusCode();
                        var result = await response.Content.ReadAsStringAsync();
                        if (result != null)
                        {
                            // A "-1" body means the credentials were rejected; any other body is
                            // taken as the user's JSON record.
                            if (result == "-1")
                                return false;


                            // Kept for auto-login as it was sent, encrypted, never as typed.
                            Application.Current.Properties["InputPass"] = encoded_user_pw;
                            await Application.Current.SavePropertiesAsync();

                            if (ITMS_R.UserInfo == null)
                                ITMS_R.UserInfo = new M_UserInfo();

                            ITMS_R.UserInfo = JsonConvert.DeserializeObject<M_UserInfo>(result);

                            // DueDiligence is reset on every successful login.
                            ITMS_R.DueDiligence = null;

                            // GetCodeList runs after the user info and password are saved, so an
                            // exception there makes LoginCheck return false though those values
                            // are already stored.
                            await GetCodeList();

                            return true;

                        }
                    }


                }

            }



            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// The stored "ON" or "OFF" is read by the constructor on the next start to decide whether
        /// to fill the ID field.
        /// </summary>
        private async void IDsave_Toggled(object sender, ToggledEventArgs e)
        {
            if (IDsave.IsToggled == true)
            {


                Application.Current.Properties["SaveSwitch"] = "ON";

            }
            else
            {

                Application.Current.Properties["SaveSwitch"] = "OFF";
            }
            await Application.Current.SavePropertiesAsync();
        }

        private async Task GetCodeList()
        {
            var handler = new HttpClientHandler();

            using (var httpClient = new HttpClient(handler))
            {
                var url = ApiPath.ApiPathURL + "login/ITMS_ObstacleCodeList";

                httpClient.BaseAddress = new Uri(url);

                HttpResponseMessage response = await httpClient.GetAsync(url);
                response.EnsureSuccessStatusCode();
                var result = await response.Content.ReadAsStringAsync();
                if (result != null)
                {
                    // An "err" body leaves ObstacleCodeList as it was; an error status throws from
                    // EnsureSuccessStatusCode up to LoginCheck.
                    if (result != "err")
                    {
                        ITMS_R.ObstacleCodeList = JsonConvert.DeserializeObject<List<ITMS_ObstacleCode>>(result);
                    }
                }
            }
        }

        /// <summary>
        /// Request body for the login POST, serialized to JSON by JsonContent.Create in LoginCheck.
        /// </summary>
        private class Login_Parameter
        {
            public string UserId { get; set; }
            public string UserPw { get; set; }
            public string AppToken { get; set; }

        }










    }


}
