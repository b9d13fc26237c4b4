// Replacement of the ITMS web API (the real server can't be had here): an ASP.NET Core minimal API
// serving every call the app makes, computed from the in-memory Store. Plain-text answers are the
// exact strings the app compares.
using ITMSmobileApp.Models;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using static ITMSmobileApp.ViewModels.AboutViewModel;

namespace ItmsApi
{
    public sealed class ItmsApiServer : IAsyncDisposable
    {
        static readonly Dictionary<string, string> StatNames = new Dictionary<string, string>
        {
            [Failure.Requested] = "신청중", [Failure.Handling] = "조치중", [Failure.Done] = "조치완료"
        };
        static readonly Dictionary<string, string> ObstacleTypeNames = new Dictionary<string, string>
        {
            ["01"] = "현장조치", ["02"] = "원격조치", ["03"] = "보류"
        };

        readonly WebApplication _app;

        public Store Store { get; }

        public string Url { get; private set; }

        ItmsApiServer(WebApplication app, Store store)
        {
            _app = app;
            Store = store;
        }

        public static async Task Main(string[] args)
        {
            var url = args.SkipWhile(a => a != "--urls").Skip(1).FirstOrDefault() ?? "http://127.0.0.1:8087";
            await using var server = await StartAsync(url);
            Console.WriteLine("ITMS API replacement on " + server.Url);
            await server._app.WaitForShutdownAsync();
        }

        /// <summary>Starts the API on the URL (port 0 picks a free one), seeded from data.json.</summary>
        public static async Task<ItmsApiServer> StartAsync(string url)
        {
            var builder = WebApplication.CreateSlimBuilder();
            builder.Logging.ClearProviders();
            builder.WebHost.UseUrls(url);
            var app = builder.Build();
            var server = new ItmsApiServer(app, Store.Load(Path.Combine(AppContext.BaseDirectory, "data.json")));
            server.Map(app.MapGroup("/api"));
            await app.StartAsync();
            server.Url = app.Urls.First() + "/";
            return server;
        }

        public async ValueTask DisposeAsync() => await _app.DisposeAsync();

        void Map(RouteGroupBuilder api)
        {
            api.MapPost("/Login/ITMS_Login", (LoginParameter p) => Locked(() => Login(p)));
            api.MapGet("/Login/ITMS_ObstacleCodeList", () => Locked<object>(() => Store.Codes));
            api.MapGet("/Login/Main", (string userName) => Locked(() => Main(userName)));
            api.MapPost("/Obstacle/ObstacleList", (M_ObstacleListVM p) => Locked(() => ObstacleList(p)));
            api.MapGet("/Obstacle/SetViewOK", (string userName, int itemid, string codevalue) => Locked(() => Receive(userName, itemid)));
            api.MapGet("/Obstacle/ObstacleDetail", (int itemid) => Locked(() => Detail(itemid)));
            api.MapPost("/Obstacle/ObstacleDetailSaveDone", (SaveDoneParameter p) => Locked(() => SaveDone(p)));
            api.MapGet("/Obstacle/ObstacleReqChkAssetNo", (string assetno) => Locked(() => CheckAsset(assetno)));
            api.MapPost("/Obstacle/ObstacleReqSave", (M_ObstacleReqSaveVM p) => Locked(() => Request(p)));
            api.MapGet("/Obstacle/GetAssetInfo", (string assetno, int DueDiligenceId) => Locked(() => AssetInfo(assetno, DueDiligenceId)));
            api.MapGet("/DueDiligence/DueDiligenceList", (string username) => Locked(() => Plans(username)));
            api.MapGet("/DueDiligence/DueDiligenceDetailList", (int planid, string username) => Locked(() => PlanAssets(planid)));
            api.MapPost("/DueDiligence/DueDiligenceAssetCheck", (DueDiligence_Param p) => Locked(() => AuditCheck(p)));
            api.MapPost("/DueDiligence/DueDiligenceAssetImageFile", async (HttpRequest request) =>
            {
                var file = (await request.ReadFormAsync()).Files["assetimgfile"];
                if (file == null)
                    return Results.BadRequest();
                using var bytes = new MemoryStream();
                await file.CopyToAsync(bytes);
                lock (Store)
                    Store.Files[file.FileName] = bytes.ToArray();
                return Results.Ok();
            }).DisableAntiforgery();
        }

        IResult Locked<T>(Func<T> answer)
        {
            lock (Store)
            {
                var value = answer();
                return value is string text ? Results.Text(text) : Results.Json(value);
            }
        }

        object Login(LoginParameter p)
        {
            var user = Store.Users.FirstOrDefault(u => u.UserId == p.UserId);
            string password;
            try
            {
                password = new JALRIRO_DES(ITMS_cryptoKey.CryptoKeyValue).CodeResult(DesType.Decrypt, p.UserPw);
            }
            catch (FormatException)
            {
                return "-1";
            }
            if (user == null || user.Password != password)
                return "-1";

            var info = user.Info;
            var answer = new M_UserInfo
            {
                EmpNo = info.EmpNo, RealName = info.RealName, DeptName = info.DeptName, DeptCode = info.DeptCode,
                AuthGroupName = info.AuthGroupName, AuthGroupCode = info.AuthGroupCode,
                ViewAuthName = info.ViewAuthName, ViewAuthCode = info.ViewAuthCode, LastLoginDate = info.LastLoginDate
            };
            info.LastLoginDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm");
            return answer;
        }

        static bool IsLate(Failure f) => f.Stat != Failure.Done && DateTime.Now - f.ReqAt > TimeSpan.FromHours(24);

        static string Percent(int part, int whole) => (whole == 0 ? 0 : part * 100 / whole) + " %";

        object Main(string userName)
        {
            var user = Store.UserByEmpNo(userName);
            if (user == null)
                return "err";
            var targets = Store.Plans.SelectMany(p => p.Targets).ToList();
            var deptTargets = targets.Where(t => Store.AssetByNo(t.AssetNo)?.DeptName == user.Info.DeptName).ToList();
            return new M_Main
            {
                ObstacleMNG_TodayCnt = Store.Failures.Count(f => f.ReqAt.Date == DateTime.Today).ToString(),
                ObstacleMNG_CompleteCnt = Store.Failures.Count(f => f.Stat == Failure.Done).ToString(),
                ObstacleMNG_LateCnt = Store.Failures.Count(IsLate).ToString(),
                DueDiligenceAssetCnt = targets.Count.ToString(),
                DueDiligenceAssetCompleteCnt = targets.Count(t => t.TranEmpNo != null).ToString(),
                DueDiligenceAssetMyCompleteCnt = targets.Count(t => t.TranEmpNo == userName).ToString(),
                DueDiligenceAssetDeptPercent = Percent(deptTargets.Count(t => t.TranEmpNo != null), deptTargets.Count),
                DueDiligenceAssetAllPercent = Percent(targets.Count(t => t.TranEmpNo != null), targets.Count)
            };
        }

        object ObstacleList(M_ObstacleListVM p)
        {
            var search = p.SearchText?.Trim();
            var found = Store.Failures.Where(f =>
            {
                if (string.IsNullOrEmpty(search))
                    return true;
                var requester = Store.UserByEmpNo(f.ReqEmpNo)?.Info;
                return f.AssetNo.Contains(search) || (Store.AssetByNo(f.AssetNo)?.ModelName ?? "").Contains(search)
                    || requester != null && (requester.RealName.Contains(search) || requester.EmpNo == search);
            }).ToList();
            var shown = found.Where(f => p.ViewOpt == 0 || (p.ViewOpt == 4 ? IsLate(f) : f.Stat == "0" + p.ViewOpt));
            return new
            {
                ObstacleMNG_ReqCnt = found.Count(f => f.Stat == Failure.Requested).ToString(),
                ObstacleMNG_WaitCnt = found.Count(f => f.Stat == Failure.Handling).ToString(),
                ObstacleMNG_CompleteCnt = found.Count(f => f.Stat == Failure.Done).ToString(),
                ObstacleMNG_LateCnt = found.Count(IsLate).ToString(),
                ObstacleList = shown.OrderByDescending(f => f.ReqAt).Select(f =>
                {
                    var requester = Store.UserByEmpNo(f.ReqEmpNo)?.Info;
                    return new
                    {
                        f.Id,
                        ObstacleStatName = StatNames[f.Stat],
                        IsReq = f.Stat == Failure.Requested,
                        f.AssetNo,
                        AssetModelName = Store.AssetByNo(f.AssetNo)?.ModelName,
                        ReqDeptName = requester?.DeptName,
                        ReqUserName = requester?.RealName,
                        PassTime = f.Stat == Failure.Done ? f.DoneAt?.ToString("yyyy-MM-dd HH:mm") : (int)(DateTime.Now - f.ReqAt).TotalHours + "시간 경과",
                        PassOver = IsLate(f),
                        ObstacleContents = f.ReqComment
                    };
                }).ToList()
            };
        }

        object Receive(string userName, int itemid)
        {
            var failure = Store.Failures.FirstOrDefault(f => f.Id == itemid);
            if (failure == null || failure.Stat != Failure.Requested || Store.UserByEmpNo(userName) == null)
                return "err";
            failure.Stat = Failure.Handling;
            failure.OatEmpNo = userName;
            failure.OatAt = DateTime.Now;
            return "ok";
        }

        object Detail(int itemid)
        {
            var f = Store.Failures.FirstOrDefault(x => x.Id == itemid);
            if (f == null)
                return "err";
            M_UserInfo Person(string empNo) => Store.UserByEmpNo(empNo)?.Info ?? new M_UserInfo();
            var asset = Store.AssetByNo(f.AssetNo);
            var (req, oat, done) = (Person(f.ReqEmpNo), Person(f.OatEmpNo), Person(f.DoneEmpNo));
            return new
            {
                DoneStat = StatNames[f.Stat],
                f.AssetNo,
                AssetModelName = asset?.ModelName,
                DeptName = asset?.DeptName,
                ReqDeptName = req.DeptName, ReqUserName = req.RealName, ReqDate = f.ReqAt.ToString("yyyy-MM-dd"), ReqTime = f.ReqAt.ToString("HH:mm"),
                OatDept = oat.DeptName, OatUser = oat.RealName, OatDate = f.OatAt?.ToString("yyyy-MM-dd"), OatTime = f.OatAt?.ToString("HH:mm"),
                DoneDept = done.DeptName, DoneUser = done.RealName, DoneDate = f.DoneAt?.ToString("yyyy-MM-dd"), DoneTime = f.DoneAt?.ToString("HH:mm"),
                PassTime = (int)(DateTime.Now - f.ReqAt).TotalHours + "시간",
                f.ReqComment,
                ObstacleType = f.ObstacleTypeCode == null ? null : ObstacleTypeNames[f.ObstacleTypeCode],
                f.ObstacleTypeCode,
                DoneType1 = Store.Code(f.DoneType1)?.CodeText, DoneType2 = Store.Code(f.DoneType2)?.CodeText, DoneType3 = Store.Code(f.DoneType3)?.CodeText,
                DoneType1Code = Store.Code(f.DoneType1)?.CodeValue, DoneType2Code = Store.Code(f.DoneType2)?.CodeValue, DoneType3Code = Store.Code(f.DoneType3)?.CodeValue,
                f.DoneComment,
                IngReq = f.Stat == Failure.Requested,
                IngView = f.Stat != Failure.Requested,
                IngDone = f.Stat == Failure.Done
            };
        }

        object SaveDone(SaveDoneParameter p)
        {
            var f = Store.Failures.FirstOrDefault(x => x.Id.ToString() == p.Itemid);
            if (f == null || f.Stat != Failure.Handling || Store.UserByEmpNo(p.UserEmpno) == null)
                return "err";
            int.TryParse(p.DoneType1, out var type1);
            int.TryParse(p.DoneType2, out var type2);
            int.TryParse(p.DoneType3, out var type3);
            f.ObstacleTypeCode = string.IsNullOrEmpty(p.OrtType) ? null : p.OrtType;
            (f.DoneType1, f.DoneType2, f.DoneType3, f.DoneComment) = (type1, type2, type3, p.DoneComment);
            if (p.SaveType == "1")
            {
                f.Stat = Failure.Done;
                f.DoneEmpNo = p.UserEmpno;
                f.DoneAt = DateTime.Now;
            }
            return "ok";
        }

        object CheckAsset(string assetno)
        {
            var asset = Store.AssetByNo(assetno);
            if (asset == null)
                return "noresult";
            return new M_ObstacleReqChkAssetNoVM { AssetId = asset.AssetNo, ModelName = asset.ModelName, DeptName = asset.DeptName, PersonName = asset.PersonName };
        }

        object Request(M_ObstacleReqSaveVM p)
        {
            if (Store.AssetByNo(p.AssetNo) == null || Store.UserByEmpNo(p.userName) == null)
                return "err";
            var now = DateTime.Now;
            var failure = new Failure
            {
                Id = Store.Failures.Max(f => f.Id) + 1,
                AssetNo = p.AssetNo,
                Stat = Failure.Requested,
                ReqEmpNo = p.userName,
                ReqAt = now,
                ReqPhone = p.ReqPhoneNumber,
                ReqComment = p.ReqComment,
                ObstacleTypeCode = p.ObstacleType > 0 ? "0" + p.ObstacleType : null
            };
            if (p.CptType > 0)
            {
                failure.Stat = Failure.Done;
                (failure.OatEmpNo, failure.OatAt, failure.DoneEmpNo, failure.DoneAt) = (p.userName, now, p.userName, now);
                failure.DoneType1 = p.CptType;
                failure.DoneComment = p.CptComment;
            }
            Store.Failures.Add(failure);
            return "ok";
        }

        object AssetInfo(string assetno, int planId)
        {
            var asset = Store.AssetByNo(assetno);
            if (asset == null)
                return "noresult";
            var target = Store.Plans.FirstOrDefault(p => p.Id == planId)?.Targets.FirstOrDefault(t => t.AssetNo == assetno);
            if (target == null)
                return "notarget";
            return new AssetInfo
            {
                AssetNumber = asset.AssetNo, ModelName = asset.ModelName, OrgName = asset.DeptName,
                ManagerName = asset.PersonName, DetailLoc = asset.DetailLoc, Already = target.TranEmpNo != null
            };
        }

        object Plans(string username) => Store.Plans.Select(p =>
        {
            int done = p.Targets.Count(t => t.TranEmpNo != null);
            return new DueDiligence_mobile
            {
                Id = p.Id, PlanName = p.PlanName, FromDt = p.FromDt, ToDt = p.ToDt,
                TargetCnt = p.Targets.Count.ToString(), DoneCnt = done.ToString(), YetCnt = (p.Targets.Count - done).ToString(),
                Rate = Percent(done, p.Targets.Count), MyCount = p.Targets.Count(t => t.TranEmpNo == username).ToString()
            };
        }).ToList();

        object PlanAssets(int planid)
        {
            var plan = Store.Plans.FirstOrDefault(p => p.Id == planid);
            if (plan == null)
                return "err";
            return plan.Targets.Select((t, i) =>
            {
                var asset = Store.AssetByNo(t.AssetNo);
                var auditor = Store.UserByEmpNo(t.TranEmpNo)?.Info;
                return new
                {
                    Id = i + 1,
                    TranYN = t.TranEmpNo != null,
                    t.AssetNo,
                    asset?.ModelName,
                    asset?.DetailLoc,
                    TranUserDept = auditor?.DeptName,
                    TranUser = auditor?.RealName,
                    TranDate = t.TranAt?.ToString("yyyy-MM-dd HH:mm"),
                    ImagePath = t.Image
                };
            }).ToList();
        }

        object AuditCheck(DueDiligence_Param p)
        {
            var plan = Store.Plans.FirstOrDefault(x => x.Id.ToString() == p.DueDiligenceId);
            if (plan == null || Store.UserByEmpNo(p.UserEmpno) == null)
                return "err";
            var target = plan.Targets.FirstOrDefault(t => t.AssetNo == p.AssetNo);
            if (target == null)
                return "notarget";
            bool already = target.TranEmpNo != null;
            if (!already)
            {
                (target.TranEmpNo, target.TranAt, target.Comment, target.Image) = (p.UserEmpno, DateTime.Now, p.Comment, p.DueDiligenceAssetImg);
            }
            if (p.DueDiligenceType == "1")
                return already ? "already" : "ok";

            var asset = Store.AssetByNo(p.AssetNo);
            return new ReturnScanResult
            {
                PlanName = plan.PlanName, AssetNumber = asset?.AssetNo ?? p.AssetNo, ModelName = asset?.ModelName, OrgName = asset?.DeptName,
                ManagerName = asset?.PersonName, DetailLoc = asset?.DetailLoc,
                TotalCount = plan.Targets.Count(t => t.TranEmpNo != null).ToString(),
                TodayCount = plan.Targets.Count(t => t.TranAt?.Date == DateTime.Today).ToString(),
                Already = already
            };
        }

        public class LoginParameter
        {
            public string UserId { get; set; }
            public string UserPw { get; set; }
            public string AppToken { get; set; }
        }

        public class SaveDoneParameter
        {
            public string Itemid { get; set; }
            public string UserEmpno { get; set; }
            public string OrtType { get; set; }
            public string DoneType1 { get; set; }
            public string DoneType2 { get; set; }
            public string DoneType3 { get; set; }
            public string DoneComment { get; set; }
            public string SaveType { get; set; }
        }
    }
}
