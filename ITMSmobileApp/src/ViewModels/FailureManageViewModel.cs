/*
 * Lists obstacle reports for the current employee, filtered by a status value and search text, and
 * lets the user mark an item as received. PageLoading posts StatCode, SearchText and the employee
 * number to Obstacle/ObstacleList. It stores the summary counts in OTM and the rows in
 * ObstacleList. The page-appearing handler and the search, refresh and tab commands all call
 * PageLoading. ReceiveClick calls Obstacle/SetViewOK for one item and, on a reply other than
 * "err", reloads the list the same way. Exceptions during loading are caught, leaving OTM as an
 * empty object and ObstacleList unchanged.
 */
using ITMSmobileApp.Models;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Windows.Input;
using Xamarin.Forms;

namespace ITMSmobileApp.ViewModels
{
    internal class FailureManageViewModel : BaseViewModel
    {
        ObstacleTotal_mobile _otm;
        public ObstacleTotal_mobile OTM
        {
            get => _otm;
            set
            {
                IsBusy = true;

                _otm = value;
                OnPropertyChanged("OTM");

                IsBusy = false;
            }
        }

        List<AMS_ObstacleApproval_Mobile> _obstacleList;
        public List<AMS_ObstacleApproval_Mobile> ObstacleList
        {
            get => _obstacleList;
            set
            {
                IsBusy = true;

                _obstacleList = value;
                OnPropertyChanged("ObstacleList");

                IsBusy = false;
            }
        }

        AMS_ObstacleApproval_Mobile _selectedItem;
        public AMS_ObstacleApproval_Mobile SelectedItem
        {
            get => _selectedItem;
            set
            {
                IsBusy = true;

                _selectedItem = value;
                OnPropertyChanged("SelectedItem");

                IsBusy = false;
            }
        }

        public string SearchText { get; set; }

        public int ClickPage { get; set; }

        /// <summary>
        /// The getter builds a new Command on each read. Search resets StatCode to 0, so the search
        /// is sent with ViewOpt 0 whatever tab was last chosen.
        /// </summary>
        public ICommand SearchClickCommand => new Command(() =>
        {
            IsBusy = true;

            StatCode = 0;
            PageLoading();

            IsBusy = false;
        });

        /// <summary>
        /// Refresh keeps the current StatCode and SearchText and only reloads.
        /// </summary>
        public ICommand FailureListRefreshComm
        {
            get
            {
                return new Command(() =>
                {
                    IsBusy = true;

                    PageLoading();

                    IsBusy = false;
                });
            }
        }

        public ICommand ReceiveClickCommand
        {
            get
            {
                return new Command((e) =>
                {
                    IsBusy = true;

                    // The parameter is cast with "as". A null parameter, or one of another type,
                    // skips the server call.
                    var itemParam = e as AMS_ObstacleApproval_Mobile;

                    if (itemParam != null)
                    {
                        ReceiveClick(itemParam);
                    }

                    IsBusy = false;
                });
            }
        }

        /// <summary>
        /// These fixed values 1 to 4 let the view bind tab parameters. StatTabClickCommand stores
        /// the value in StatCode, and PageLoading sends it as ViewOpt.
        /// </summary>
        public int OBSstat1 { get => 1; }
        public int OBSstat2 { get => 2; }
        public int OBSstat3 { get => 3; }
        public int OBSstat4 { get => 4; }

        public int StatCode { get; set; }

        public ICommand StatTabClickCommand => new Command((e) =>
        {
            if (e.ToString() != null)
            {
                IsBusy = true;

                // The parameter has to be a boxed int. A string such as "2" would throw
                // InvalidCastException here.
                StatCode = (int)e;
                PageLoading();

                IsBusy = false;
            }
        });


        public FailureManageViewModel()
        {
        }

        protected override async void CurrentPageOnAppearing(object osender, EventArgs eventArgs)
        {
            IsBusy = true;

            PageLoading();

            IsBusy = false;
        }

        public async void PageLoading()
        {
            OTM = new ObstacleTotal_mobile();
            try
            {
                // JsonContent.Create serializes with System.Text.Json web defaults, so property
                // names go out camel-cased, for example ViewOpt as "viewOpt". PageNumber is always
                // 0, so only the first page is requested.
                JsonContent content = JsonContent.Create
                    (
                        new M_ObstacleListVM()
                        {
                            userName = ITMS_R.UserInfo.EmpNo, ViewOpt = StatCode,
                            PageNumber = 0, SearchText = SearchText
                        }
                    );

                var clientHandler = new HttpClientHandler();

                using (HttpClient client = new HttpClient(clientHandler))
                {
                    string apiUrl = ApiPath.ApiPathURL + "Obstacle/ObstacleList";

                    client.BaseAddress = new Uri(apiUrl);
                    HttpResponseMessage response = await client.PostAsync(apiUrl, content);
                    response.EnsureSuccessStatusCode();

                    string result = await response.Content.ReadAsStringAsync();

                    if (result != null && result != "err")
                    {
                        OTM = Newtonsoft.Json.JsonConvert.DeserializeObject<ObstacleTotal_mobile>(result);

                        // The rows are copied out of the summary object. ObstacleList is null if
                        // the reply has no list.
                        ObstacleList = OTM.ObstacleList;
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        public async void ReceiveClick(AMS_ObstacleApproval_Mobile item)
        {
            try
            {
                var clientHandler = new HttpClientHandler();

                using (HttpClient client = new HttpClient(clientHandler))
                {
                    string apiUrl = ApiPath.ApiPathURL + "Obstacle/SetViewOK";
                    // The item's integer Id is sent as itemid, with codevalue fixed at 02.
                    string eventParam = string.Format("?userName={0}&itemid={1}&codevalue=02",
                                                            ITMS_R.UserInfo.EmpNo, item.Id);

                    client.BaseAddress = new Uri(apiUrl);
                    HttpResponseMessage response = await client.GetAsync(apiUrl + eventParam);
                    response.EnsureSuccessStatusCode();

                    string result = await response.Content.ReadAsStringAsync();

                    if (result != null && result != "err")
                    {
                        // The reload passes null sender and args. It reruns PageLoading with the
                        // current StatCode and SearchText, so the received item shows its new
                        // state.
                        CurrentPageOnAppearing(null, null);
                    }
                }
            }
            catch (Exception)
            {
            }
        }



        /// <summary>
        /// This is the POST body for the list request. It is serialized as described at the call
        /// site.
        /// </summary>
        public class M_ObstacleListVM
        {

            public string userName { get; set; }
            public int ViewOpt { get; set; }
            public int PageNumber { get; set; }
            public string SearchText { get; set; }
        }

        public class ObstacleTotal_mobile
        {
            public string ObstacleMNG_ReqCnt { get; set; }
            public string ObstacleMNG_WaitCnt { get; set; }
            public string ObstacleMNG_CompleteCnt { get; set; }
            public string ObstacleMNG_LateCnt { get; set; }
            public List<AMS_ObstacleApproval_Mobile> ObstacleList { get; set; }
        }

        public class AMS_ObstacleApproval_Mobile
        {
            public int Id { get; set; }
            public string ObstacleStatName { get; set; }
            public bool IsReq { get; set; }
            public string AssetNo { get; set; }
            public string AssetModelName { get; set; }
            public string ReqDeptName { get; set; }
            public string ReqUserName { get; set; }
            /// <summary>
            /// Unlike the detail model's strings, this joins the two parts with a single space and
            /// adds no trailing space.
            /// </summary>
            public string DeptAndUser { get => ReqDeptName + " " + ReqUserName; }
            public string PassTime { get; set; }
            public bool PassOver { get; set; }                                          //24시간 지연
            public string ObstacleContents { get; set; }

        }
    }
}
