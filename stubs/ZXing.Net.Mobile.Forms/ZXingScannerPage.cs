// Stand-in for ZXing.Net.Mobile.Forms' scanner page (the package is not served here): no camera
// runs, so the host's screen hands the page the code its camera sees through ShowToCamera.
// ZXing.Result comes from the served ZXing.Net.
using Xamarin.Forms;
using ZXing;

namespace ZXing.Net.Mobile.Forms
{
    public class ZXingScannerPage : ContentPage
    {
        public delegate void ScanResultDelegate(Result result);

        public event ScanResultDelegate OnScanResult;

        public bool IsScanning { get; set; } = true;

        public ZXingScannerPage()
        {
            Title = "바코드 스캔";
        }

        /// <summary>What the camera sees: while scanning, the code is read and reported.</summary>
        public void ShowToCamera(string code)
        {
            if (IsScanning)
                OnScanResult?.Invoke(new Result(code, null, null, BarcodeFormat.CODE_128));
        }
    }
}
