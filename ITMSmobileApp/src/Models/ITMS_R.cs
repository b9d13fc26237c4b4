/*
 * Holds the app's shared static state and the data shapes exchanged with the server or bound to
 * views. ITMS_R keeps the logged-in user, the obstacle code list, the selected due-diligence plan
 * and a page route number as process-wide statics that view models read and write directly. For
 * example, AssetManageViewModel stores the chosen plan in DueDiligence, and BarcodeScanViewModel
 * reads its Id and PlanName. The other classes are plain property bags filled from JSON or sent as
 * JSON, and a few add computed display labels.
 */
using System.Collections.Generic;

namespace ITMSmobileApp.Models
{
    public class ITMS_R
    {
        /// <summary>
        /// The logged-in user; the view models read EmpNo from it for every request without a null
        /// check, so it must be set before those pages load.
        /// </summary>
        public static M_UserInfo UserInfo { get; set; }

        /// <summary>
        /// Starts null, so readers must tell an unloaded list apart from an empty one.
        /// </summary>
        public static List<ITMS_ObstacleCode> ObstacleCodeList { get; set; } = null;

        /// <summary>
        /// The currently selected plan; AssetManageViewModel writes it when a plan is chosen and
        /// matches its Id to reselect the same plan after the list reloads.
        /// </summary>
        public static DueDiligence_mobile DueDiligence { get; set; } = null;

        public static int NowPageRoute { get; set; }
    }

    public class M_UserInfo
    {
        public string EmpNo { get; set; }
        public string RealName { get; set; }
        public string DeptName { get; set; }
        public string DeptCode { get; set; }
        public string AuthGroupName { get; set; }
        public string AuthGroupCode { get; set; }
        public string ViewAuthName { get; set; }
        public string ViewAuthCode { get; set; }
        public string LastLoginDate { get; set; }
    }

    public class ITMS_SystemCode
    {
        public string Code { get; set; }
        public string CodeValue { get; set; }
        public string CodeText { get; set; }
    }


    public class ITMS_ObstacleCode
    {
        public int Id { get; set; }
        public int Sort { get; set; }

        public string CodeValue { get; set; }
        public string CodeText { get; set; }
        public int CodeLevel { get; set; }

        public int ParentsCodeDepth { get; set; }
    }

    public class AssetInfo
    {
        public string AssetNumber { get; set; }
        public string ModelName { get; set; }
        public string OrgName { get; set; }
        public string ManagerName { get; set; }
        public string DetailLoc { get; set; }
        public bool Already { get; set; }
    }

    public class M_ObstacleReqChkAssetNoVM
    {
        public string AssetId { get; set; }
        public string ModelName { get; set; }
        public string DeptName { get; set; }
        public string PersonName { get; set; }
    }

    public class M_ObstacleReqSaveVM
    {
        public string userName { get; set; }
        public string AssetNo { get; set; }
        public string ReqPhoneNumber { get; set; }
        public string ReqComment { get; set; }
        public int ObstacleType { get; set; }


        public int CptType { get; set; }

        public string CptComment { get; set; }
    }

    public class M_ObstacleListVM
    {
        public string userName { get; set; }

        public int ViewOpt { get; set; }

        public int PageNumber { get; set; }

        public string SearchText { get; set; }

        public string ObstacleMNG_ReqCnt { get; set; }

        public string ObstacleMNG_WaitCnt { get; set; }

        public string ObstacleMNG_CompleteCnt { get; set; }

        public string ObstacleMNG_LateCnt { get; set; }
    }

    public static class ITMS_cryptoKey
    {
        public static string CryptoKeyValue
        {
            get { return "CHANGEME"; }
        }
    }

    public class DueDiligence_mobile
    {
        public int Id { get; set; }
        public string PlanName { get; set; }
        public string FromDt { get; set; }
        public string ToDt { get; set; }
        /// <summary>
        /// Joins the two dates as the server sent them, e.g. FromDt "A" and ToDt "B" give "A ~ B";
        /// a null side becomes empty text because string concatenation treats null as empty.
        /// </summary>
        public string PeriodLabel
        {
            get
            {
                return this.FromDt + " ~ " + this.ToDt;
            }
        }

        /// <summary>
        /// These defaults stand until deserialization overwrites them; the counts and the rate are
        /// kept as display text, not numbers.
        /// </summary>
        public string TargetCnt { get; set; } = "0";
        public string DoneCnt { get; set; } = "0";
        public string YetCnt { get; set; } = "미실사";
        public string Rate { get; set; } = "0 %";

        /// <summary>
        /// Prefixes the done count with 실사, e.g. DoneCnt "12" gives "실사 12".
        /// </summary>
        public string DoneCntLabel
        {
            get
            {
                return "실사 " + DoneCnt;
            }
        }

        public string YetCntLabel
        {
            get
            {
                return "미실사 " + YetCnt;
            }
        }

        public string MyCount { get; set; } = "0";
    }
    /// <summary>
    /// Request body for an asset check; BarcodeScanViewModel posts it as JSON with the plan Id
    /// converted to text and the type, comment and image fields left empty.
    /// </summary>
    public class DueDiligence_Param
    {
        public string UserEmpno { get; set; }
        public string DueDiligenceId { get; set; }
        public string AssetNo { get; set; }
        public string Comment { get; set; }
        public string DueDiligenceType { get; set; }
        public string DueDiligenceAssetImg { get; set; }

    }

    /// <summary>
    /// Reply to an asset check; BarcodeScanViewModel overwrites PlanName with the selected plan's
    /// name after deserializing, and Already marks an asset that was checked before.
    /// </summary>
    public class ReturnScanResult
    {
        public string PlanName { get; set; }
        public string AssetNumber { get; set; }
        public string ModelName { get; set; }
        public string OrgName { get; set; }
        public string ManagerName { get; set; }
        public string DetailLoc { get; set; }
        public string TotalCount { get; set; }

        public string TodayCount { get; set; }
        public bool Already { get; set; }
    }
}
