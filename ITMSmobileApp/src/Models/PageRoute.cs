namespace ITMSmobileApp.Models
{
    /// <summary>
    /// Values of ITMS_R.NowPageRoute read by AppShell's back button: 0 main/login, 1 menu page, 2 detail.
    /// </summary>
    public class PageRoute
    {
        public const int InWard_Unregist = 2; //개별실사 (상세)
    }
}
