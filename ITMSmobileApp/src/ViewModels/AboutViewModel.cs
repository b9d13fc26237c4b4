/*
 * Loads dashboard counts for the employee number held in ITMS_R.UserInfo each time the page
 * appears, and exposes them through MainInfo for binding. The request is a GET to the Login/Main
 * endpoint, and a reply other than "err" is parsed into M_Main.
 */
using ITMSmobileApp.Models;
using System;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Windows.Input;
using Xamarin.Forms;

namespace ITMSmobileApp.ViewModels
{
    public class AboutViewModel : BaseViewModel
    {
        public AboutViewModel()
        {
        }

        public ICommand OpenWebCommand { get; }

        M_Main _mainInfo;
        /// <summary>
        /// The setter raises the change notification on every assignment, even when the same object
        /// is assigned again, so bound labels refresh after each load.
        /// </summary>
        public M_Main MainInfo
        {
            get => _mainInfo;
            set
            {
                _mainInfo = value;
                OnPropertyChanged("MainInfo");
            }
        }


        protected override async void CurrentPageOnAppearing(object osender, EventArgs eventArgs)
        {
            // MainInfo is reset to an empty object before the request. Bindings then show blank
            // counts while waiting, and they stay blank if any step in the try block throws,
            // including a non-success status caught through EnsureSuccessStatusCode.
            MainInfo = new M_Main();
            try
            {
                var clientHandler = new HttpClientHandler();

                using (HttpClient client = new HttpClient(clientHandler))
                {
                    string apiUrl = ApiPath.ApiPathURL + "Login/Main";
                    string eventParam = "?userName=" + ITMS_R.UserInfo.EmpNo;

                    client.BaseAddress = new Uri(apiUrl);
                    HttpResponseMessage response = await client.GetAsync(apiUrl + eventParam);
                    response.EnsureSuccessStatusCode();
                    string result = await response.Content.ReadAsStringAsync();

                    // The literal reply "err" is treated as a server-side failure. Any other text
                    // is parsed as JSON.
                    if (result != null && result != "err")
                    {
                        MainInfo = Newtonsoft.Json.JsonConvert.DeserializeObject<M_Main>(result);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// All counts and percentages arrive and are bound as strings. Newtonsoft matches JSON
        /// names to these properties case-insensitively by default.
        /// </summary>
        public class M_Main
        {
            public string ObstacleMNG_TodayCnt { get; set; }
            public string ObstacleMNG_CompleteCnt { get; set; }
            public string ObstacleMNG_LateCnt { get; set; }

            public string DueDiligenceAssetCnt { get; set; }
            public string DueDiligenceAssetCompleteCnt { get; set; }
            public string DueDiligenceAssetMyCompleteCnt { get; set; }
            public string DueDiligenceAssetDeptPercent { get; set; }
            public string DueDiligenceAssetAllPercent { get; set; }
        }
    }
}
