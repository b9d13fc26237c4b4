/*
 * Shows one obstacle record fetched by its item id and lets the user classify the work done
 * through three cascading pickers. On appearing, the first picker is filled from the cached
 * ITMS_R.ObstacleCodeList, the record is fetched from Obstacle/ObstacleDetail, and any stored
 * DoneType codes are mapped back to code entries. Setting VMListPick1 rebuilds VMListvalue2 and
 * clears VMListvalue3. Setting VMListPick2 rebuilds VMListvalue3. Because of this, saved picks
 * have to be restored in the order 1, 2, 3. ObstacleDetail_mobile carries the record together with
 * derived flags that decide which buttons and type sections are visible.
 */
using ITMSmobileApp.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using Xamarin.Forms;

namespace ITMSmobileApp.ViewModels
{
    /// <summary>
    /// Shell navigation copies the "itemid" query key into the itemid property, which is later sent
    /// to the server as the record key.
    /// </summary>
    [QueryProperty("itemid", "itemid")]
    internal class FailureManageDetailViewModel : BaseViewModel
    {
        string _itemid;
        public string itemid
        {
            set
            {
                // The incoming value is unescaped, so an encoded "%20" becomes a space before it
                // is used in the request.
                _itemid = Uri.UnescapeDataString(value);
            }
            get => _itemid;
        }

        /// <summary>
        /// These hold the choices for the three pickers, which use code levels 2, 3 and 4 in turn.
        /// </summary>
        List<ITMS_ObstacleCode> _vmlistvalue1;
        List<ITMS_ObstacleCode> _vmlistvalue2;
        List<ITMS_ObstacleCode> _vmlistvalue3;

        /// <summary>
        /// These are the current selections. Each of the first two drives the choices of the picker
        /// below it.
        /// </summary>
        ITMS_ObstacleCode _vmlistPick1;
        ITMS_ObstacleCode _vmlistPick2;
        ITMS_ObstacleCode _vmlistPick3;

        public List<ITMS_ObstacleCode> VMListvalue1
        {
            get => _vmlistvalue1;
            set
            {
                _vmlistvalue1 = value;
                OnPropertyChanged("VMListvalue1");
            }
        }
        public List<ITMS_ObstacleCode> VMListvalue2
        {
            get => _vmlistvalue2;
            set
            {
                _vmlistvalue2 = value;
                OnPropertyChanged("VMListvalue2");
            }
        }
        public List<ITMS_ObstacleCode> VMListvalue3
        {
            get => _vmlistvalue3;
            set
            {
                _vmlistvalue3 = value;
                OnPropertyChanged("VMListvalue3");
            }
        }

        /// <summary>
        /// Choosing a level-2 type rebuilds the level-3 choices and clears the level-4 list,
        /// keeping the three pickers consistent.
        /// </summary>
        public ITMS_ObstacleCode VMListPick1
        {
            get => _vmlistPick1;
            set
            {
                _vmlistPick1 = value;
                // Children are found by matching ParentsCodeDepth to the parent's Id. If the
                // picked entry has Id 7, VMListvalue2 becomes the level-3 codes whose
                // ParentsCodeDepth is 7. A null pick gives a null list.
                VMListvalue2 = value == null ? null : ITMS_R.ObstacleCodeList.Where(m => m.CodeLevel == 3 && m.ParentsCodeDepth == value.Id).ToList();
                VMListvalue3 = null;
                OnPropertyChanged("VMListPick1");
            }
        }
        public ITMS_ObstacleCode VMListPick2
        {
            get => _vmlistPick2;
            set
            {
                _vmlistPick2 = value;
                // This works the same way one level down: level-4 codes whose ParentsCodeDepth
                // equals this pick's Id. A null pick gives a null list.
                VMListvalue3 = value == null ? null : ITMS_R.ObstacleCodeList.Where(m => m.CodeLevel == 4 && m.ParentsCodeDepth == value.Id).ToList();
                OnPropertyChanged("VMListPick2");
            }
        }
        public ITMS_ObstacleCode VMListPick3
        {
            get => _vmlistPick3;
            set
            {
                _vmlistPick3 = value;
                OnPropertyChanged("VMListPick3");
            }
        }

        ObstacleDetail_mobile _detailModel;
        public ObstacleDetail_mobile DetailModel
        {
            get => _detailModel;
            set
            {
                _detailModel = value;
                OnPropertyChanged("DetailModel");
            }
        }

        public string OrtTypeCode { get; set; }

        public FailureManageDetailViewModel()
        {

        }

        /// <summary>
        /// The level-2 list is filled before the request, so the first picker has its choices even
        /// if the fetch fails. Root entries are those at level 2 whose ParentsCodeDepth is 1.
        /// </summary>
        protected override async void CurrentPageOnAppearing(object osender, EventArgs eventArgs)
        {
            VMListvalue1 = new List<ITMS_ObstacleCode>();
            try
            {
                VMListvalue1 = ITMS_R.ObstacleCodeList.Where(m => m.CodeLevel == 2 && m.ParentsCodeDepth == 1).ToList();

                var clientHandler = new HttpClientHandler();

                using (HttpClient client = new HttpClient(clientHandler))
                {
                    string apiUrl = ApiPath.ApiPathURL + "Obstacle/ObstacleDetail";
                    string eventParam = "?itemid=" + itemid;

                    client.BaseAddress = new Uri(apiUrl);
                    HttpResponseMessage response = await client.GetAsync(apiUrl + eventParam);
                    response.EnsureSuccessStatusCode();

                    string result = await response.Content.ReadAsStringAsync();

                    if (result != null && result != "err")
                    {
                        // DetailModel has to be set before the lookups below, because they read
                        // its DoneType codes.
                        DetailModel = Newtonsoft.Json.JsonConvert.DeserializeObject<ObstacleDetail_mobile>(result);

                        if (!string.IsNullOrEmpty(DetailModel.DoneType1Code))
                        {
                            // The level-2 match uses only CodeLevel and CodeValue. If nothing
                            // matches, FirstOrDefault returns null, and the setter then sets
                            // VMListvalue2 to null.
                            VMListPick1 = ITMS_R.ObstacleCodeList.Where(m => m.CodeLevel == 2 && m.CodeValue == DetailModel.DoneType1Code).FirstOrDefault();
                        }
                        if (!string.IsNullOrEmpty(DetailModel.DoneType2Code))
                        {
                            // This depends on VMListPick1 having been restored just above. If it
                            // is null, reading its Id throws, and the outer catch ends the restore
                            // with the lower pickers left unset.
                            VMListPick2 = ITMS_R.ObstacleCodeList.Where(m => m.CodeLevel == 3 && m.CodeValue == DetailModel.DoneType2Code && m.ParentsCodeDepth == VMListPick1.Id).FirstOrDefault();
                        }
                        if (!string.IsNullOrEmpty(DetailModel.DoneType3Code))
                        {
                            // This depends on VMListPick2 in the same way. The parent filter
                            // ensures a level-4 code value shared by several parents resolves to
                            // the one under the chosen level-3 entry.
                            VMListPick3 = ITMS_R.ObstacleCodeList.Where(m => m.CodeLevel == 4 && m.CodeValue == DetailModel.DoneType3Code && m.ParentsCodeDepth == VMListPick2.Id).FirstOrDefault();
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// This is the server's detail record. Plain properties are filled from JSON by name, and
        /// the read-only ones are computed on each read for binding.
        /// </summary>
        public class ObstacleDetail_mobile
        {
            public string DoneStat { get; set; }
            public string AssetNo { get; set; }
            public string AssetModelName { get; set; }
            public string DeptName { get; set; }


            public string ReqDeptName { get; set; }
            public string ReqUserName { get; set; }
            public string ReqDate { get; set; }
            public string ReqTime { get; set; }
            /// <summary>
            /// The result ends with a trailing space. For example, ReqDeptName "IT" and ReqUserName
            /// "U1" give "IT U1 ". OatString and DoneString follow the same pattern.
            /// </summary>
            public string ReqString { get => ReqDeptName + " " + ReqUserName + " "; }


            public string OatDept { get; set; }
            public string OatUser { get; set; }
            public string OatDate { get; set; }
            public string OatTime { get; set; }
            public string OatString { get => OatDept + " " + OatUser + " "; }


            public string DoneDept { get; set; }
            public string DoneUser { get; set; }
            public string DoneDate { get; set; }
            public string DoneTime { get; set; }
            public string DoneString { get => DoneDept + " " + DoneUser + " "; }

            public string ConfDept { get; set; }
            public string ConfUser { get; set; }
            public string ConfTime { get; set; }
            public string PassTime { get; set; }
            public string ReqType { get; set; }
            public string ReqComment { get; set; }
            public string ObstacleType { get; set; }
            public string ObstacleTypeCode { get; set; }
            public string DoneType1 { get; set; }
            public string DoneType2 { get; set; }
            public string DoneType3 { get; set; }

            public string DoneType1Code { get; set; }

            public string DoneType2Code { get; set; }

            public string DoneType3Code { get; set; }
            public string DoneComment { get; set; }
            public bool IngReq { get; set; }
            public bool IngView { get; set; }
            public bool IngDone { get; set; }

            public bool SaveBtnVisible { //저장버튼
                /*
                *-조치중 (IngView =true, IngDone = false)      
                */
                get //조치중이고 조치완료가 아닌애들만
                {
                    if (IngView && !IngDone) return true;
                    else return false;
                }
            }

            public bool CloseBtnVisible //닫기버튼
            {
                /*
                * IngView = true, IngDone = false : 저장버튼 보임(SaveBtnVisible), 닫기버튼 안보임
                * IngView = true, IngDone = true : 저장버튼 안보임, 닫기버튼 보임
                * IngView = false, IngDone = false  : 저장버튼 안보임, 닫기버튼 보임
                *  IngView = false, IngDone = true  : 저장버튼 안보임, 닫기버튼 보임
                */
                get => !SaveBtnVisible;
            }

            /// <summary>
            /// Each flag is true only for an exact code. A null or unknown ObstacleTypeCode makes
            /// all three false, and at most one can be true at a time.
            /// </summary>
            public bool ObstacleType01 { get => ObstacleTypeCode == "01" ? true : false; }
            public bool ObstacleType02 { get => ObstacleTypeCode == "02" ? true : false; }
            public bool ObstacleType03 { get => ObstacleTypeCode == "03" ? true : false; }
        }
    }
}
