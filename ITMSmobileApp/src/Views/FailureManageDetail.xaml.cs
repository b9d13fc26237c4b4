/*
 * Detail page where a user records how a failure was handled and saves it to the server. The three
 * radio-button handlers store the chosen action code in OrtTypeCode. The two save buttons read
 * that code, the three pickers and the comment box into a RegisterParam, and pass it to
 * SaveDoneInfo. The first save button sends SaveType "0" without checks; the second sends "1" only
 * after validating the inputs. Both buttons return to //FailureManage when the server answers "ok"
 * and show an alert otherwise.
 */
using ITMSmobileApp.Models;
using ITMSmobileApp.ViewModels;
using System;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ITMSmobileApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FailureManageDetail : ContentPage
    {
        /// <summary>
        /// The cast relies on InitializeComponent having set BindingContext to a
        /// FailureManageDetailViewModel: a null context makes model.Initialize throw
        /// NullReferenceException, and any other type throws InvalidCastException.
        /// </summary>
        public FailureManageDetail()
        {
            InitializeComponent();
            ITMS_R.NowPageRoute = 2;

            FailureManageDetailViewModel model = (FailureManageDetailViewModel)BindingContext;
            model.Initialize(this);
        }

        /// <summary>
        /// Saves with SaveType "0" and no validation. An empty picker is sent as "", while OrtType
        /// is sent as null until a radio button has been checked, because assigning OrtTypeCode
        /// replaces the "" default.
        /// </summary>
        private async void Button_Clicked(object sender, EventArgs e)
        {
            {
                FailureManageDetailViewModel model = (FailureManageDetailViewModel)this.BindingContext;
                string itemid = model.itemid;
                RegisterParam p = new RegisterParam()
                {
                    Itemid = itemid,
                    UserEmpno = ITMS_R.UserInfo.EmpNo,
                    OrtType = OrtTypeCode,
                    DoneType1 = picker1.SelectedIndex != -1 ? ((ITMS_ObstacleCode)picker1.SelectedItem).Id.ToString() : "",
                    DoneType2 = picker2.SelectedIndex != -1 ? ((ITMS_ObstacleCode)picker2.SelectedItem).Id.ToString() : "",
                    DoneType3 = picker3.SelectedIndex != -1 ? ((ITMS_ObstacleCode)picker3.SelectedItem).Id.ToString() : "",
                    DoneComment = DoComment.Text,
                    SaveType = "0"
                };

                // A false result keeps the user on the page with their inputs intact, so they can
                // retry.
                if (await SaveDoneInfo(p))
                {
                    await Shell.Current.GoToAsync("//FailureManage");
                }
                else
                {
                    await DisplayAlert("알림", "저장에 실패하였습니다.", "OK");
                }
            }
        }

        /// <summary>
        /// Saves with SaveType "1", but only once an action type is chosen and all three pickers
        /// have a selection; otherwise an alert is shown and nothing is sent.
        /// </summary>
        private async void Button_Clicked_1(object sender, EventArgs e)
        {
            FailureManageDetailViewModel model = (FailureManageDetailViewModel)this.BindingContext;
            string itemid = model.itemid;

            if (string.IsNullOrEmpty(OrtTypeCode))
            {
                await DisplayAlert("알림", "조치 유형을 선택해 주세요", "OK");
            }
            else if (picker1.SelectedIndex == -1 || picker2.SelectedIndex == -1 || picker3.SelectedIndex == -1)
            {
                await DisplayAlert("알림", "완료 유형을 선택해 주세요", "OK");
            }
            else
            {
                // Every picker index was checked above, so SelectedItem is set before its Id is
                // read.
                RegisterParam p = new RegisterParam()
                {
                    Itemid = itemid,
                    UserEmpno = ITMS_R.UserInfo.EmpNo,
                    OrtType = OrtTypeCode,
                    DoneType1 = ((ITMS_ObstacleCode)picker1.SelectedItem).Id.ToString(),
                    DoneType2 = ((ITMS_ObstacleCode)picker2.SelectedItem).Id.ToString(),
                    DoneType3 = ((ITMS_ObstacleCode)picker3.SelectedItem).Id.ToString(),
                    DoneComment = DoComment.Text,
                    SaveType = "1"
                };

                if (await SaveDoneInfo(p))
                {
                    await Shell.Current.GoToAsync("//FailureManage");
                }
                else
                {
                    await DisplayAlert("알림", "저장에 실패하였습니다.", "OK");
                }
            }

        }


        /// <summary>
        /// Returns true only when the response body is exactly "ok"; the match is case-sensitive,
        /// so "OK" gives false. Any other text, including "err", gives false. A non-success status
        /// makes EnsureSuccessStatusCode throw, and that exception, like every other, is written to
        /// debug output and ends in false.
        /// </summary>
        private async Task<bool> SaveDoneInfo(RegisterParam param)
        {
            try
            {
                var content = JsonContent.Create(param);
                var handler = new HttpClientHandler();

                // A new client is created for each save and disposed when the using block ends.
                using (var client = new HttpClient(handler))
                {
                    var apiPath = ApiPath.ApiPathURL + "Obstacle/ObstacleDetailSaveDone";

                    // PostAsync receives the same absolute URI, so BaseAddress is not needed to
                    // resolve the request.
                    client.BaseAddress = new Uri(apiPath);
                    var result = await client.PostAsync(apiPath, content);
                    result.EnsureSuccessStatusCode();

                    var resultString = await result.Content.ReadAsStringAsync();

                    if (resultString != null && resultString != "err")
                    {
                        if (resultString == "ok")
                        {
                            return true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(ex);
            }

            return false;
        }

        /// <summary>
        /// Stays null until one of the three radio buttons is checked.
        /// </summary>
        public string OrtTypeCode { get; set; } // '01':현장조치, '02' 원격조치, '03' 보류


        /// <summary>
        /// These handlers act only on the checked event and ignore unchecking, so the last button
        /// checked decides the code.
        /// </summary>
        private void RadioButton_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            if (e.Value)
                OrtTypeCode = "01";
        }

        private void RadioButton_CheckedChanged_1(object sender, CheckedChangedEventArgs e)
        {
            if (e.Value)
                OrtTypeCode = "02";
        }

        private void RadioButton_CheckedChanged_2(object sender, CheckedChangedEventArgs e)
        {
            if (e.Value)
                OrtTypeCode = "03";
        }

        /// <summary>
        /// Leaves without saving anything.
        /// </summary>
        private async void Button_Clicked_2(object sender, EventArgs e)
        {
            //이전으로 가기. (상세보기.. -> 고장관리;
            await Xamarin.Forms.Shell.Current.GoToAsync("//FailureManage");
        }

        /// <summary>
        /// JsonContent.Create serializes this with web defaults, so property names go out in
        /// camelCase, such as "itemid" and "doneType1". AssetNo, PhoneNo and ReqComment are never
        /// assigned on this page and go out as "".
        /// </summary>
        private class RegisterParam
        {
            public string AssetNo { get; set; } = "";
            public string Itemid { get; set; } = "";
            public string UserEmpno { get; set; } = "";
            public string PhoneNo { get; set; } = "";
            public string ReqComment { get; set; } = "";
            public string OrtType { get; set; } = "";
            public string DoneType1 { get; set; } = "";
            public string DoneType2 { get; set; } = "";
            public string DoneType3 { get; set; } = "";
            public string DoneComment { get; set; } = "";
            public string SaveType { get; set; } = "";
        }

    }
}
