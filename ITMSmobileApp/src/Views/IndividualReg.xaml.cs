/*
 * Runs a page that records a check of one asset in the current due-diligence plan. The user takes
 * a photo and types an asset number, and a lookup on the server fills the model, organisation,
 * manager and location fields; if the asset can still be checked, the lookup stores the number in
 * CheckedAssetNo. Saving is allowed only for that looked-up number. SaveDueInfo first uploads the
 * photo as a multipart file, then posts the check record as JSON with the uploaded file name, or
 * "-" if the upload failed. The user and plan come from the static ITMS_R, and the photo and
 * checked number are kept in RegImage and CheckedAssetNo.
 */
using ITMSmobileApp.Models;
using ITMSmobileApp.ViewModels;
using Newtonsoft.Json;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using System.IO;
using System.Net.Http;
using Plugin.Media;
using Plugin.Media.Abstractions;

using System.Threading.Tasks;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Net.Http.Json;
using System.Net.Http.Headers;
using System.Security.Cryptography.X509Certificates;

namespace ITMSmobileApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class IndividualReg : ContentPage
    {
        /// <summary>
        /// Holds the bytes of the latest photo, and each new photo replaces it; it stays null until
        /// a photo is taken, and SaveDueInfo uploads it.
        /// </summary>
        Stream RegImage { get; set; }
        // The asset number that the last lookup found and that may be saved; null until then.
        string CheckedAssetNo { get; set; }

        public IndividualReg()
        {
            InitializeComponent();
            // Records this page as the current route before the view model is initialised with the
            // page.
            ITMS_R.NowPageRoute = PageRoute.InWard_Unregist;

            // The plan name is filled only when a plan is selected; otherwise the label keeps its
            // XAML text.
            if (ITMS_R.DueDiligence != null)
            {
                this.PlanName.Text = ITMS_R.DueDiligence.PlanName;
            }
            ((IndividualRegViewModel)BindingContext).Initialize(this);
        }
        
        private async void OnPhotoTapped(object sender, EventArgs e)
        {
            var media = Plugin.Media.CrossMedia.Current;
            // With PhotoSize.Custom, the plugin scales the picture to CustomPhotoSize percent of
            // its full size, here 10 percent, which keeps the upload small; a cancelled capture
            // returns null and leaves RegImage unchanged.
            var photo = await media.TakePhotoAsync(new StoreCameraMediaOptions
            {
                Name = "ITMS_Asset",
                PhotoSize = PhotoSize.Custom,
                CustomPhotoSize = 10
            });

            if (photo != null)
            {
                // The photo is read once, before its file is deleted: RegImage is what SaveDueInfo
                // later uploads, and the preview opens its own copy of the same bytes.
                var photoCopy = new MemoryStream();
                using (var photoStream = photo.GetStream())
                    photoStream.CopyTo(photoCopy);
                RegImage = new MemoryStream(photoCopy.ToArray());

                
                // The factory builds a fresh stream on each call, so the image control can reload
                // the preview without reusing a stream that was already read.
                PhotoImage.Source = ImageSource.FromStream(() => { return new MemoryStream(photoCopy.ToArray()); });

                // The path is taken before Dispose, and the file is deleted only after Dispose has
                // released the plugin's handle to it.
                string _path = photo.Path;

                photo.Dispose();
                File.Delete(_path);
                
            }
                
        }

        private async void Button_Clicked(object sender, EventArgs e)
        {
            string strAssetNo = AssetNo.Text;
            // An empty box does nothing and shows no alert.
            if (!string.IsNullOrEmpty(strAssetNo))
            {
                // Spaces are removed before the length check, so "1234 5678 9012 34" becomes 14
                // characters and passes, while 13 characters after stripping are rejected.
                strAssetNo = strAssetNo.Replace(" ", "");
                if(strAssetNo.Length < 14)
                {
                    await DisplayAlert("알림", "자산번호를 정확히 입력해 주세요", "OK");
                    return;
                }
                else
                {
                    GetAssetInfo(strAssetNo);
                }
            }
        }

        private async void GetAssetInfo(string assetNo)
        {
            // Cleared first, so a lookup that fails, finds nothing or hits a checked asset leaves
            // no number that can be saved.
            CheckedAssetNo = null;
            try
            {
                HttpClientHandler clientHandler = new HttpClientHandler();

                using (HttpClient client = new HttpClient(clientHandler))
                {
                    var uri = ApiPath.ApiPathURL + "Obstacle/GetAssetInfo";

                    string strPara = string.Format("?assetno={0}&DueDiligenceId={1}", assetNo, ITMS_R.DueDiligence.Id);

                    client.BaseAddress = new Uri(uri);
                    // A non-success status makes EnsureSuccessStatusCode throw, and the empty
                    // catch swallows it along with any network or JSON error, so the fields simply
                    // stay as they were.
                    HttpResponseMessage response = await client.GetAsync(uri + strPara);

                    response.EnsureSuccessStatusCode();

                    string ret = await response.Content.ReadAsStringAsync();

                    // The server answers with plain markers ("err", "noresult", "notarget") or
                    // with an AssetInfo JSON body; "err" shows nothing.
                    if (ret != null && ret != "err")
                    {
                        if (ret == "noresult")
                        {
                            await DisplayAlert("알림", "자산정보가 없습니다.", "OK");
                            return;
                        }
                        else if (ret == "notarget")
                        {
                            await DisplayAlert("알림", "실사대상 자산이 아닙니다.", "OK");
                            return;
                        }
                        else
                        {
                            var assetInfo = JsonConvert.DeserializeObject<AssetInfo>(ret);

                            ModelName.Text = assetInfo.ModelName;
                            OrgName.Text = assetInfo.OrgName;
                            ManagerName.Text = assetInfo.ManagerName;
                            Location.Text = assetInfo.DetailLoc;

                            // An asset already checked is shown with its details but in red, with
                            // Save hidden and CheckedAssetNo left null.
                            if (assetInfo.Already)
                            {
                                ModelName.TextColor = Color.Red;
                                SaveButton.IsVisible = false;
                                await DisplayAlert("알림", "이미 실사완료된 자산입니다.", "OK");
                                return;
                            }
                            else
                            {
                                // Resets the red colour and hidden button that an earlier
                                // already-checked lookup may have set.
                                ModelName.TextColor = Color.Black;
                                SaveButton.IsVisible = true;
                                CheckedAssetNo = assetNo;
                            }


                        }
                    }
                    
                }

            }
            catch (Exception ex)
            {

            }
        }
        
        private async void Button_Clicked_1(object sender, EventArgs e)
        {
            // Comment falls back to "-" when empty, and DueDiligenceAssetImg starts empty until
            // SaveDueInfo replaces it with the uploaded file name or "-".
            var param = new DueDiligence_Param
            {
                UserEmpno = ITMS_R.UserInfo.EmpNo,
                DueDiligenceId = ITMS_R.DueDiligence.Id.ToString(),
                AssetNo = AssetNo.Text,
                DueDiligenceType = "1",  //1 : 개별실사, 2 : 일괄실사
                Comment = string.IsNullOrEmpty(Comment.Text) ? "-" : Comment.Text
                ,DueDiligenceAssetImg = ""


            };

            // "-" is the XAML default for ManagerName, so it means no lookup has filled the fields
            // yet; a number edited since, or one that a later lookup did not find, is not saved.
            if (ManagerName.Text == "-" || AssetNo.Text != CheckedAssetNo)
            {
                await DisplayAlert("알림", "자산번호를 조회해 주세요.", "OK");
            }
            else
            {
                var bindingModel = ((IndividualRegViewModel)BindingContext);
                // IsBusy is set for the whole upload and save and cleared on both outcomes,
                // because SaveDueInfo shows its own alerts and returns false instead of throwing.
                bindingModel.IsBusy = true;
                if (await this.SaveDueInfo(param))
                    bindingModel.IsBusy = false;
                else
                {
                    bindingModel.IsBusy = false;
                    return;
                }
            }
        }

        async Task<bool> SaveDueInfo(DueDiligence_Param param)
        {
            var assetImgName = "-";

            if (param.DueDiligenceType == "1")  //개별 실사의 경우
            {
                // The name is built from the asset number and the time to the minute, so two saves
                // of the same asset within one minute produce the same file name.
                assetImgName = "AssetImg" + '_' + param.AssetNo + '_' + (DateTime.Now.ToString("yyyyMMdd_HHmm")) + ".jpg";

                try
                {
                    using (var formData = new MultipartFormDataContent())
                    {
                        // When no photo was taken, RegImage is null and StreamContent throws; the
                        // catch below then sets the name to "-" and the record is still saved,
                        // only without an image.
                        var streamContent = new StreamContent(RegImage);
                        formData.Add(streamContent, "assetimgfile", assetImgName);

                        string _mainurl = ApiPath.ApiPathURL + "DueDiligence/DueDiligenceAssetImageFile";

                        HttpClientHandler clientHandler = new HttpClientHandler();

                        using (var client = new HttpClient(clientHandler))
                        {
                            client.BaseAddress = new Uri(_mainurl);

                            var result = await client.PostAsync(_mainurl, formData);

                            // Only status 200 counts as an upload; any other status keeps the
                            // record but sends "-" as its image name.
                            if (result.StatusCode != System.Net.HttpStatusCode.OK)
                            {
                                assetImgName = "-";
                            }
                                

                        }
                    }

                }
                catch (Exception ex)
                {
                    assetImgName = "-";
                }

                param.DueDiligenceAssetImg = assetImgName;
            }

            try
            {
                var jsonContent = JsonContent.Create(param);

                HttpClientHandler clientHandler = new HttpClientHandler();

                using (var client = new HttpClient(clientHandler))
                {
                    var uri = ApiPath.ApiPathURL + "DueDiligence/DueDiligenceAssetCheck";
                    client.BaseAddress = new Uri(uri);

                    var response = await client.PostAsync(uri, jsonContent);

                    response.EnsureSuccessStatusCode();

                    var body = await response.Content.ReadAsStringAsync();

                    // "ok" navigates back and returns true, and "already" and "notarget" show
                    // their own alert and return false. Any other body, an error status or an
                    // exception falls through to the general failure alert below.
                    if (body != null && body != "err")
                    {
                        if (body == "ok")
                        {
                            await Shell.Current.GoToAsync("//AssetManage");
                            return true;
                        }

                        else if (body == "already")
                        {
                            await DisplayAlert("알림", "이미 실사완료된 자산입니다.", "OK");
                            return false;
                        }
                        else if (body == "notarget")
                        {
                            await DisplayAlert("알림", "실사대상 자산이 아닙니다.", "OK");
                            return false;
                        }
                    }

                }

            }
            catch (Exception ex)
            {

            }

            await DisplayAlert("알림", "저장에 실패하였습니다.", "OK");

            return false;

        }

        /// <summary>
        /// Returns to the asset management route without saving anything.
        /// </summary>
        private async void Button_Clicked_2(object sender, EventArgs e)
        {
            await Shell.Current.GoToAsync("//AssetManage");

        }
    }

}
