/*
 * Checks a scanned asset number against the selected due-diligence plan on the server when the
 * scan page appears. The number arrives as the codenum query value. On appearing, it is posted as
 * JSON together with the user's employee number and the plan Id from ITMS_R. The reply is either
 * the marker "err", "notarget" (shown as an alert), or a ReturnScanResult stored for binding, and
 * an asset that was already checked raises an alert on platforms other than iOS.
 */
using ITMSmobileApp.Models;
using ITMSmobileApp.Views;
using System;
using System.Net.Http;
using System.Net.Http.Json;
using System.Net.Security;
using Xamarin.Forms;

namespace ITMSmobileApp.ViewModels
{
    /// <summary>
    /// Shell navigation copies the codenum query value into the codenum property.
    /// </summary>
    [QueryProperty("codenum", "codenum")]
    class BarcodeScanViewModel : BaseViewModel
    {
        public ReturnScanResult _scanresultmodel = null;

        public ReturnScanResult ScanResultmodel
        {
            get
            {
                return _scanresultmodel;
            }

            set
            {
                _scanresultmodel = value;
                // The plan name always comes from the shared selected plan and replaces whatever
                // the reply carried.
                _scanresultmodel.PlanName = ITMS_R.DueDiligence.PlanName;
                OnPropertyChanged(nameof(ScanResultmodel));
            }
        }

        string _codenum = string.Empty;
        public string codenum
        {
            get
            {
                return _codenum;
            }
            set
            {
                // Query values arrive URL-encoded, e.g. "A%2D1" becomes "A-1".
                _codenum = Uri.UnescapeDataString(value);
                OnPropertyChanged(nameof(codenum));
            }
        }

        public BarcodeScanViewModel() : base()
        {
            

        }

        protected override async void CurrentPageOnAppearing(object osender, EventArgs eventArgs)
        {
            try
            {
                // An empty code sends no request, so no result is shown.
                if (!string.IsNullOrEmpty(codenum))
                {
                    var param = new DueDiligence_Param()
                    {
                        UserEmpno = ITMS_R.UserInfo.EmpNo,
                        DueDiligenceId = ITMS_R.DueDiligence.Id.ToString(),
                        AssetNo = codenum,
                        DueDiligenceType = "",
                        Comment = "",
                        DueDiligenceAssetImg = "",
                    };

                    JsonContent content = JsonContent.Create(param);


                    var handler = new HttpClientHandler();
                    handler.ServerCertificateCustomValidationCallback = (sender, cert, chain, sslPolicyErrors) => { return sslPolicyErrors == SslPolicyErrors.None; };

                    using (var client = new HttpClient(handler))
                    {
                        var baseUrl = ApiPath.ApiPathURL + "DueDiligence/DueDiligenceAssetCheck";
                        client.BaseAddress = new Uri(baseUrl);

                        HttpResponseMessage response = await client.PostAsync(baseUrl, content);
                        response.EnsureSuccessStatusCode();

                        string responseBody = await response.Content.ReadAsStringAsync();

                        if (responseBody != null && responseBody != "err")
                        {
                            // "notarget" means the asset is not in the selected plan; the alert
                            // takes the place of parsing a result.
                            if (responseBody == "notarget")
                            {
                                await Application.Current.MainPage.DisplayAlert("알림", "실사대상 자산이 아닙니다.","Ok");
                                return;
                            }

                            ScanResultmodel = Newtonsoft.Json.JsonConvert.DeserializeObject<ReturnScanResult>(responseBody);

                            if (ScanResultmodel.Already == true)
                            {

                                // On iOS this case returns without an alert; elsewhere an alert is
                                // shown first. ScanResultmodel is set in both cases.
                                if(Device.RuntimePlatform != Device.iOS)
                                    await Application.Current.MainPage.DisplayAlert("알림", "이미 실사완료된 자산입니다.", "Ok");

                                return;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {

            }
        }
    }
}
