using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ITMSmobileApp.Views
{
    public partial class FailureManageDetail : ContentPage
    {
        /// <summary>
        /// Holds the values gathered on the screen that are saved together for one failure record.
        /// </summary>
        private class RegisterParam
        {
            /// <summary>
            /// Every field starts as an empty string rather than null, so a value the form never
            /// filled is read as empty text.
            /// </summary>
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
