/*
 * Loads the user's due-diligence plans and the assets of the selected plan from the server and
 * exposes them for binding. Each time the page appears, PageLoading fetches the plan list. Setting
 * VmList picks the plan whose Id matches the stored ITMS_R.DueDiligence, or the first plan when
 * none is stored. Setting SelectedDDGItem stores that plan back in ITMS_R and starts GetAssetList,
 * which fills the asset lists and counts checked and unchecked assets into the two labels. Both
 * requests are GET calls carrying the employee number from ITMS_R.UserInfo; exceptions are
 * swallowed, so the lists keep their earlier values.
 */
using ITMSmobileApp.Models;
using ITMSmobileApp.Views;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Security;
using System.Windows.Input;
using Xamarin.Forms;

namespace ITMSmobileApp.ViewModels
{
    class AssetManageViewModel : BaseViewModel
    {
        List<DueDiligence_mobile> _vmList;
        DueDiligence_mobile _selectDDGItem;

        /// <summary>
        /// A new Command is built on each read. IsBusy is reset as soon as PageLoading returns at
        /// its first await, not when loading finishes.
        /// </summary>
        public ICommand AssetListRefreshComm => new Command(() => { IsBusy = true; PageLoading(); IsBusy = false; });

        public List<DueDiligence_mobile> VmList
        {
            get
            {
                return _vmList;
            }

            set
            {
                IsBusy = true;
                _vmList = value;
                OnPropertyChanged(nameof(VmList));

                // A null or empty list leaves the current selection and asset list unchanged.
                if (value != null && value.Count > 0)
                {
                    if (ITMS_R.DueDiligence == null)
                    {
                        SelectedDDGItem = value.FirstOrDefault();
                    }
                    else
                    {
                        // If the stored plan is missing from the new list, FirstOrDefault yields
                        // null and the SelectedDDGItem setter ignores it, so the previous
                        // selection stays.
                        SelectedDDGItem = value.FirstOrDefault(m => m.Id == ITMS_R.DueDiligence.Id);
                    }
                }

                IsBusy = false;
            }
        }

        public DueDiligence_mobile SelectedDDGItem
        {
            get
            {
                return _selectDDGItem;
            }

            set
            {
                IsBusy = true;
                // A null value leaves the selection, the shared plan and the asset list untouched.
                if (value != null)
                {
                    _selectDDGItem = value;
                    ITMS_R.DueDiligence = _selectDDGItem;
                    // GetAssetList is async void and is not awaited, so the change notification
                    // below is raised before its assets arrive.
                    GetAssetList(_selectDDGItem.Id);
                    OnPropertyChanged(nameof(SelectedDDGItem));
                }
                IsBusy = false;
            }
        }

        protected override async void CurrentPageOnAppearing(object osender, EventArgs eventArgs)
        {
            IsBusy = true;
            PageLoading(); // 계획목록로딩
            IsBusy = false;
        }

        public AssetManageViewModel()  
        {
            
        }

        public async void PageLoading()  // 계획목록로딩
        {
            try
            {
                var handler = new HttpClientHandler();
                // The callback accepts the server certificate only when the platform reports no
                // policy errors.
                handler.ServerCertificateCustomValidationCallback = (sender, cert, chain, sslPolicyErrors) => { return sslPolicyErrors == SslPolicyErrors.None; };

                using (var client = new HttpClient(handler))
                {
                    var baseUrl = ApiPath.ApiPathURL + "DueDiligence/DueDiligenceList";
                    // e.g. EmpNo "E1" gives the request URL ending "DueDiligenceList?username=E1".
                    var subUrl = $"?username={ITMS_R.UserInfo.EmpNo}";
                    client.BaseAddress = new Uri(baseUrl);

                    HttpResponseMessage response = await client.GetAsync(baseUrl + subUrl);
                    response.EnsureSuccessStatusCode();

                    string responseBody = await response.Content.ReadAsStringAsync();

                    // The server signals failure with the literal body "err"; only other bodies
                    // are parsed as a plan list.
                    if (responseBody != null && responseBody != "err")
                    {
                        this.VmList = Newtonsoft.Json.JsonConvert.DeserializeObject<List<DueDiligence_mobile>>(responseBody);
                    }
                }
            }
            catch (Exception e)
            {

            }
        }



        string _doneCntLabel;
        public string _yetCntLabel;
        /// <summary>
        /// One asset row of the selected plan; GetAssetList counts rows with TranYN true under 실사
        /// and rows with TranYN false under 미실사.
        /// </summary>
        public class DueDiligenceAsset_mobile
        {
            public int Id { get; set; }
            public bool TranYN { get; set; }
            public string AssetNo { get; set; }
            public string ModelName { get; set; }
            public string DetailLoc { get; set; }
            public string TranUserDept { get; set; }
            public string TranUser { get; set; }
            public string TranDate { get; set; }
            public string ImagePath { get; set; }



            public string TranYNString
            {
                get
                {
                    return TranYN == true ? "Y" : "N";
                }
            }

            public string TranUserAndDept
            {
                get
                {
                    return this.TranUserDept + " " + this.TranUser;
                }
            }
        }


        List<DueDiligenceAsset_mobile> _vmAssetList;

        public List<DueDiligenceAsset_mobile> VmAssetList
        {
            get
            {
                return _vmAssetList;
            }

            set
            {
                IsBusy = true;
                _vmAssetList = value;
                OnPropertyChanged(nameof(VmAssetList));
                IsBusy = false;
            }
        }

        /// <summary>
        /// Full list from the last accepted response; VmAssetList is set to the same instance.
        /// </summary>
        public List<DueDiligenceAsset_mobile> AllAssetList { get; set; } = null;


        public string DoneCntLabel
        {
            get
            {
                return _doneCntLabel;
            }

            set
            {
                IsBusy = true;
                _doneCntLabel = value;
                OnPropertyChanged(nameof(DoneCntLabel));
                IsBusy = false;
            }
        }

        public string YetCntLabel
        {
            get
            {
                return _yetCntLabel;
            }

            set
            {
                IsBusy = true;
                _yetCntLabel = value;
                OnPropertyChanged(nameof(YetCntLabel));
                IsBusy = false;
            }
        }


        public async void GetAssetList(int planid)
        {
            try
            {
                var handler = new HttpClientHandler();
                handler.ServerCertificateCustomValidationCallback = (sender, cert, chain, sslPolicyErrors) => { return sslPolicyErrors == SslPolicyErrors.None; };

                using (var client = new HttpClient(handler))
                {
                    var baseUrl = ApiPath.ApiPathURL + "DueDiligence/DueDiligenceDetailList";
                    var subUrl = $"?planid={planid}&username={ITMS_R.UserInfo.EmpNo}";

                    client.BaseAddress = new Uri(baseUrl);

                    HttpResponseMessage response = await client.GetAsync(baseUrl + subUrl);
                    response.EnsureSuccessStatusCode();

                    string responseBody = await response.Content.ReadAsStringAsync();

                    // An answer for a plan that is no longer selected is dropped, so a slower
                    // earlier request cannot overwrite the selected plan's assets.
                    if (responseBody != null && responseBody != "err" && planid == _selectDDGItem.Id)
                    {
                        AllAssetList = Newtonsoft.Json.JsonConvert.DeserializeObject<List<DueDiligenceAsset_mobile>>(responseBody);
                        // e.g. three rows with TranYN true and two with false give "실사 3" and "미실사
                        // 2".
                        this.DoneCntLabel = "실사 " + AllAssetList.Count(m => m.TranYN == true).ToString();
                        this.YetCntLabel = "미실사 " + AllAssetList.Count(m => m.TranYN == false).ToString();
                        VmAssetList = AllAssetList;
                    }
                }
            }
            catch (Exception e)
            {

            }
        }
    }
}
