// Replacement of the ITMS web API's data: state in memory, seeded from data.json. Times in the
// seed are hours before start, so "today" and "late" hold whenever it runs.
using ITMSmobileApp.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace ItmsApi
{
    public class User
    {
        public string UserId { get; set; }
        public string Password { get; set; }
        public M_UserInfo Info { get; set; }
    }

    public class Asset
    {
        public string AssetNo { get; set; }
        public string ModelName { get; set; }
        public string DeptName { get; set; }
        public string PersonName { get; set; }
        public string DetailLoc { get; set; }
    }

    public class Failure
    {
        public const string Requested = "01", Handling = "02", Done = "03";

        public int Id { get; set; }
        public string AssetNo { get; set; }
        public string Stat { get; set; }
        public string ReqEmpNo { get; set; }
        public DateTime ReqAt { get; set; }
        public double ReqHoursAgo { set => ReqAt = DateTime.Now.AddHours(-value); }
        public string ReqPhone { get; set; }
        public string ReqComment { get; set; }
        public string OatEmpNo { get; set; }
        public DateTime? OatAt { get; set; }
        public double OatHoursAgo { set => OatAt = DateTime.Now.AddHours(-value); }
        public string DoneEmpNo { get; set; }
        public DateTime? DoneAt { get; set; }
        public double DoneHoursAgo { set => DoneAt = DateTime.Now.AddHours(-value); }
        public string ObstacleTypeCode { get; set; }
        public int DoneType1 { get; set; }
        public int DoneType2 { get; set; }
        public int DoneType3 { get; set; }
        public string DoneComment { get; set; }
    }

    public class Target
    {
        public string AssetNo { get; set; }
        public string TranEmpNo { get; set; }
        public DateTime? TranAt { get; set; }
        public double TranHoursAgo { set => TranAt = DateTime.Now.AddHours(-value); }
        public string Comment { get; set; }
        public string Image { get; set; }
    }

    public class Plan
    {
        public int Id { get; set; }
        public string PlanName { get; set; }
        public string FromDt { get; set; }
        public string ToDt { get; set; }
        public List<Target> Targets { get; set; }
    }

    public class Store
    {
        public List<User> Users { get; set; }
        public List<ITMS_ObstacleCode> Codes { get; set; }
        public List<Asset> Assets { get; set; }
        public List<Failure> Failures { get; set; }
        public List<Plan> Plans { get; set; }

        /// <summary>Uploaded audit photos by file name.</summary>
        public Dictionary<string, byte[]> Files { get; } = new Dictionary<string, byte[]>();

        public static Store Load(string path) => JsonConvert.DeserializeObject<Store>(File.ReadAllText(path));

        public User UserByEmpNo(string empNo) => Users.FirstOrDefault(u => u.Info.EmpNo == empNo);

        public Asset AssetByNo(string assetNo) => Assets.FirstOrDefault(a => a.AssetNo == assetNo);

        public ITMS_ObstacleCode Code(int id) => Codes.FirstOrDefault(c => c.Id == id);
    }
}
