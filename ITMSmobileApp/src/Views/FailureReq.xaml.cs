/*
 * Failure request form. The lookup button fetches an asset by number from the Obstacle API and
 * fills the model, department and person labels. The save button posts the form as JSON and
 * returns to AboutPage when the server answers "ok". The radio buttons set ObstacleType, and
 * saving is refused until a lookup has filled the labels.
 */
using ITMSmobileApp.Models;
using ITMSmobileApp.ViewModels;
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ITMSmobileApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FailureReq : ContentPage
    {
        /// <summary>
        /// 1 현장조치, 2 원격조치, 3 보류; set by the radio buttons.
        /// </summary>
        public int ObstacleType { get; set; }

        public FailureReq()
        {
            InitializeComponent();
            // Set on every appearance, not once, so coming back to this page marks the menu level
            // again.
            Appearing += (sender, e) => ITMS_R.NowPageRoute = 1;

            ((FailureReqViewModel)BindingContext).Initialize(this);
        }

        // 자산번호 조회
        private async void Button_Clicked(object sender, EventArgs e)
        {
            try
            {
                var handler = new HttpClientHandler();

                using (var client = new HttpClient(handler))
                {
                    var url = ApiPath.Obstacle + "ObstacleReqChkAssetNo";
                    var parameter = "?assetno=" + AssetNo.Text;

                    client.BaseAddress = new Uri(url);
                    HttpResponseMessage response = await client.GetAsync(url + parameter);
                    // A non-success status throws here, and the empty catch drops it, so a failed
                    // lookup shows no message and the labels keep their earlier values.
                    response.EnsureSuccessStatusCode();

                    string result = await response.Content.ReadAsStringAsync();

                    // The reply is "err", "noresult" or the asset as JSON; "err" changes nothing
                    // and shows no alert.
                    if (result != null && result != "err")
                    {
                        if (result == "noresult")
                        {
                            await DisplayAlert("알림", "자산정보가 없습니다.", "OK");
                            return;
                        }

                        var asset = JsonConvert.DeserializeObject<M_ObstacleReqChkAssetNoVM>(result);
                        ModelName.Text = asset.ModelName;
                        DeptName.Text = asset.DeptName;
                        PersonName.Text = asset.PersonName;
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        // 저장
        private async void Button_Clicked_1(object sender, EventArgs e)
        {
            // "-" is the XAML default, so it means no lookup has filled the fields yet.
            if (ModelName.Text == "-")
            {
                await DisplayAlert("알림", "자산번호를 조회해 주세요.", "OK");
                return;
            }

            // CptType sends 0 when no picker entry is chosen (SelectedIndex -1), otherwise the
            // chosen ITMS_ObstacleCode's Id. ObstacleType stays 0 unless a radio handler has run.
            var param = new M_ObstacleReqSaveVM
            {
                userName = ITMS_R.UserInfo.EmpNo,
                AssetNo = AssetNo.Text,
                ReqPhoneNumber = PhoneNo.Text,
                ReqComment = ReqComment.Text,
                ObstacleType = ObstacleType,
                CptType = CptType.SelectedIndex != -1 ? ((ITMS_ObstacleCode)CptType.SelectedItem).Id : 0,
                CptComment = CptComment.Text
            };

            // False covers both a reply other than "ok" and any exception, so both show the same
            // alert.
            if (await SaveReq(param))
            {
                // The // prefix makes the route absolute, so AboutPage replaces the current
                // navigation stack.
                await Shell.Current.GoToAsync("//AboutPage");
            }
            else
            {
                await DisplayAlert("알림", "저장에 실패하였습니다.", "OK");
            }
        }

        private async Task<bool> SaveReq(M_ObstacleReqSaveVM param)
        {
            try
            {
                var content = JsonContent.Create(param);
                var handler = new HttpClientHandler();

                using (var client = new HttpClient(handler))
                {
                    var url = ApiPath.Obstacle + "ObstacleReqSave";

                    client.BaseAddress = new Uri(url);
                    var response = await client.PostAsync(url, content);
                    response.EnsureSuccessStatusCode();

                    // Succeeds only when the body is exactly "ok"; any other text gives false.
                    return await response.Content.ReadAsStringAsync() == "ok";
                }
            }
            catch (Exception)
            {
            }

            return false;
        }

        private void RadioButton_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            // CheckedChanged also fires when a button is unchecked, so only the newly checked
            // button writes its value; the last one checked wins.
            if (e.Value)
                ObstacleType = 1;
        }

        private void RadioButton_CheckedChanged_1(object sender, CheckedChangedEventArgs e)
        {
            if (e.Value)
                ObstacleType = 2;
        }

        private void RadioButton_CheckedChanged_2(object sender, CheckedChangedEventArgs e)
        {
            if (e.Value)
                ObstacleType = 3;
        }
    }
}
