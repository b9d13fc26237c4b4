/*
 * Exercises the home counts and the failure handling list and detail. The list tests filter by
 * state, search, receive a request, and read the late flag from the ListView's items. The detail
 * tests cover the three cascading type pickers, restoring a draft, the checks before completion,
 * and a save the server refuses. Expected figures either come from seeded data or are recomputed
 * from Api.Store when they depend on today's date.
 */
using ItmsApi;
using System;
using System.Collections;
using System.Linq;
using Xamarin.Forms;
using Xunit;

namespace ITMSmobileApp.Tests
{
    public class FailureTests : Phone
    {
        /// <summary>
        /// Counts list rows, taken as lines indented by two spaces whose first visible character is
        /// a digit.
        /// </summary>
        static int Rows(string shown) => shown.Split('\n').Count(l => l.StartsWith("  ") && char.IsDigit(l.Trim()[0]));

        /// <summary>
        /// Filters the list to in-progress failures and opens the first row's detail.
        /// </summary>
        string OpenHandlingDetail() => Do("menu 장애조치관리", "tap 조치중", "tap arrow01.png 1");

        [Fact]
        public void HomeShowsComputedCountsAndOpensPages()
        {
            // Request dates may fall on today, so today's count is derived from the store rather
            // than hard-coded.
            var today = Api.Store.Failures.Count(f => f.ReqAt.Date == DateTime.Today);
            var shown = Login();
            Assert.Contains($"오늘 {today} 조치완료 1 지연 2", shown);
            Assert.Contains("실사대상 10 실사완료 2 나의실적 1", shown);
            Assert.Contains("진행률 : 14 % |  전체진행률 : 20 %", shown);

            Assert.Contains("== 장애접수/등록 ==", Do("tap 장애접수/등록"));
            Assert.Contains("== 장애조치 관리 ==", Do("menu Home", "tap 장애조치관리"));
            Assert.Contains("== 자산실사관리 ==", Do("menu Home", "tap 실사관리"));
            // The first more-icon opens the handling list and the second opens the audit page.
            Assert.Contains("== 장애조치 관리 ==", Do("menu Home", "tap ic_more.png 1"));
            Assert.Contains("== 자산실사관리 ==", Do("menu Home", "tap ic_more.png 2"));
        }

        [Fact]
        public void ListFiltersSearchesReceivesAndRefreshes()
        {
            Login();
            var shown = Do("menu 장애조치관리");
            Assert.Contains("신청중 2 조치중 2 조치완료 1 지연 2", shown);
            // Late failures are also counted under their own state, so the rows number 2 + 2 + 1 =
            // 5, not 7.
            Assert.Equal(5, Rows(shown));

            shown = Do("tap 신청중");
            Assert.Equal(2, Rows(shown));
            Assert.DoesNotContain("조치중 |", shown);

            // After the search, the counts describe only the matching failures.
            shown = Do("tap 조치완료", "type 검색 LG", "tap 조회");
            Assert.Contains("신청중 0 조치중 2 조치완료 0 지연 1", shown);
            Assert.Equal(2, Rows(shown));

            shown = Do("type 검색 이지은", "tap 조회", "tap 접수 1");
            Assert.Contains("신청중 1 조치중 2 조치완료 0", shown);

            // Reads the list's bound items by reflection, because their type is not visible here,
            // and looks up PassOver by asset number.
            var items = ((ListView)Screen.CurrentPage.FindByName("FailureList")).ItemsSource.Cast<object>();
            bool Late(string assetNo) => (bool)items.Select(i => i.GetType()).First().GetProperty("PassOver")
                .GetValue(items.First(i => (string)i.GetType().GetProperty("AssetNo").GetValue(i) == assetNo));
            Assert.True(Late("20230100000003"));
            Assert.False(Late("20230100000004"));

            // A request added straight to the store shows up only after refresh.
            Api.Store.Failures.Add(new Failure { Id = 9, AssetNo = "20230100000008", Stat = Failure.Requested, ReqEmpNo = "2022002", ReqAt = DateTime.Now, ReqComment = "새 장애" });
            Assert.Contains("새 장애", Do("refresh"));
            Assert.Contains("== 장애조치 상세 ==", Do("tap arrow01.png 1"));
        }

        [Fact]
        public void DetailTypeChoicesCascade()
        {
            Login();
            OpenHandlingDetail();
            var shown = Do("pick picker1 0");
            Assert.Contains("<picker2: 0 본체, 1 주변기기 = ->", shown);
            // Changing picker1 clears picker3's options and its selection.
            Assert.Contains("<picker3:  = ->", Do("pick picker2 1", "pick picker3 0", "pick picker1 1"));
            // Choosing picker1 0 and picker2 1 again brings picker3's options back.
            Assert.Contains("<picker3: 0 모니터교체, 1 프린터수리 = ->", Do("pick picker1 0", "pick picker2 1"));
        }

        [Fact]
        public void DraftIsRestoredWhenReopened()
        {
            Login();
            OpenHandlingDetail();
            var shown = Do("check 원격조치", "pick picker1 0", "pick picker2 1", "pick picker3 0", "type DoComment 케이블 교체", "tap 임시저장");
            Assert.Contains("== 장애조치 관리 ==", shown);

            // Reopening the same row restores every draft choice and the comment.
            shown = Do("tap arrow01.png 1");
            Assert.Contains("(x) 원격조치", shown);
            Assert.Contains("= 하드웨어>", shown);
            Assert.Contains("= 주변기기>", shown);
            Assert.Contains("= 모니터교체>", shown);
            Assert.Contains("[DoComment: 케이블 교체]", shown);
        }

        [Fact]
        public void CompleteNeedsEveryTypeThenOnlyCloseShows()
        {
            Login();
            OpenHandlingDetail();
            // With no action type checked, completing is refused first; with one checked but types
            // missing, it is refused next.
            Assert.Contains("조치 유형을 선택해 주세요", Do("tap 조치완료"));
            Assert.Contains("완료 유형을 선택해 주세요", Do("check 현장조치", "pick picker1 0", "tap 조치완료"));

            var shown = Do("pick picker2 0", "pick picker3 0", "tap 조치완료");
            Assert.Contains("== 장애조치 관리 ==", shown);
            // The opened row is failure 3, now stored as done.
            Assert.Equal(Failure.Done, Api.Store.Failures.First(f => f.Id == 3).Stat);

            shown = Do("tap 조치완료", "tap arrow01.png 1");
            Assert.Contains("[ 닫기 ]", shown);
            // A completed failure offers only the close button, with no draft save.
            Assert.DoesNotContain("[ 임시저장 ]", shown);
            Assert.Contains("== 장애조치 관리 ==", Do("tap 닫기"));
        }

        [Fact]
        public void RefusedSaveAlerts()
        {
            Login();
            OpenHandlingDetail();
            // The failure is closed on the server after the detail is open, so the draft save is
            // refused and the page stays on the detail.
            Api.Store.Failures.First(f => f.Id == 3).Stat = Failure.Done;

            var shown = Do("tap 임시저장");
            Assert.Contains("저장에 실패하였습니다.", shown);
            Assert.Contains("== 장애조치 상세 ==", shown);
        }
    }
}
