/*
 * Drives the asset-audit screens through the Phone harness: choosing a plan, scanning a barcode,
 * and checking or saving one asset by number. Each step is asserted on the rendered text and,
 * where it matters, on the API server's in-memory store. Some tests write to Api.Store directly to
 * stand in for an audit done elsewhere, then use refresh to make the page reload it.
 */
using System;
using System.Linq;
using Xunit;

namespace ITMSmobileApp.Tests
{
    public class AuditTests : Phone
    {
        [Fact]
        public void PlanChoiceDrivesPeriodCountsAndListAndIsKept()
        {
            Login();
            var shown = Do("menu 자산실사관리");
            // The page opens on the first plan, showing its period, its audited and unaudited
            // counts, and a row per target ending in its audited flag.
            Assert.Contains("= 2026년 하반기 정기실사>", shown);
            Assert.Contains("2026-11-01 ~ 2026-12-31", shown);
            Assert.Contains("실사 2 미실사 5", shown);
            Assert.Contains("20230100000001 | LG 그램 15 | Y | 본관 3층 301호 | 정보전략팀 김민수", shown);

            // Picking index 1 switches the period, the counts and the rows to the second plan.
            shown = Do("pick PlanPicker 1");
            Assert.Contains("2026-12-01 ~ 2026-12-20", shown);
            Assert.Contains("실사 0 미실사 3", shown);
            Assert.Contains("20230100000009 | Apple iPad Air | N", shown);

            // Leaving through Home and coming back still shows the second plan, so the choice
            // outlives navigation.
            Assert.Contains("= 2026년 전산장비 특별실사>", Do("menu Home", "menu 자산실사관리"));

            // Marking a target of the picked plan as audited behind the page's back must turn 0/3
            // into 1/2 once the page refreshes.
            var target = Api.Store.Plans[1].Targets[0];
            (target.TranEmpNo, target.TranAt) = ("2022002", DateTime.Now);
            Assert.Contains("실사 1 미실사 2", Do("refresh"));
        }

        [Fact]
        public void ScanRecordsTheAssetAndAlertsAlreadyOrNoTarget()
        {
            Login();
            Assert.Contains("== 바코드 스캔 ==", Do("menu 자산실사관리", "tap 바코드실사"));

            var shown = Do("scan 20230100000002");
            // Counted after the scan, so today's figure includes this audit as well as any seeded
            // target dated today.
            var today = Api.Store.Plans[0].Targets.Count(t => t.TranAt?.Date == DateTime.Today);
            Assert.Contains("== 바코드실사 ==", shown);
            Assert.Contains("실사계획명 : 2026년 하반기 정기실사", shown);
            Assert.Contains("모델명 : 삼성 갤럭시북3", shown);
            // Two audited targets before the scan plus this one give 3.
            Assert.Contains("전체실사 : 3", shown);
            Assert.Contains("오늘실사 : " + today, shown);

            Assert.Contains("20230100000002 | 삼성 갤럭시북3 | Y", Do("back"));
            // Scanning the same asset again is refused as already audited.
            Assert.Contains("이미 실사완료된 자산입니다.", Do("tap 바코드실사", "scan 20230100000002"));
            // This asset is known but is not a target of the plan.
            Assert.Contains("실사대상 자산이 아닙니다.", Do("back", "tap 바코드실사", "scan 20230100000008"));
        }

        [Fact]
        public void IndividualCheckAlertsByAnswerAndHidesSaveWhenAudited()
        {
            Login();
            Assert.Contains("실사계획명 2026년 하반기 정기실사", Do("menu 자산실사관리", "tap 개별실사"));
            // A partial number is rejected before any lookup is made.
            Assert.Contains("자산번호를 정확히 입력해 주세요", Do("type AssetNo 2023", "tap 확인"));
            Assert.Contains("자산정보가 없습니다.", Do("type AssetNo 20230100000099", "tap 확인"));
            Assert.Contains("실사대상 자산이 아닙니다.", Do("type AssetNo 20230100000008", "tap 확인"));

            // An already audited asset is shown without the save button.
            var shown = Do("type AssetNo 20230100000001", "tap 확인");
            Assert.Contains("이미 실사완료된 자산입니다.", shown);
            Assert.DoesNotContain("[ 저장 ]", shown);

            shown = Do("type AssetNo 20230100000004", "tap 확인");
            Assert.Contains("모델명 Dell OptiPlex 7010", shown);
            Assert.Contains("상세설치처 본관 2층 201호", shown);
            Assert.Contains("[ 저장 ]", shown);
        }

        [Fact]
        public void IndividualSaveUploadsPhotoAndRecordsAudit()
        {
            Login();
            Do("menu 자산실사관리");
            // Saving before a lookup only alerts.
            Assert.Contains("자산번호를 조회해 주세요.", Do("tap 개별실사", "tap 저장"));

            Assert.Contains("(PhotoImage: photo)", Do("type AssetNo 20230100000004", "tap 확인", "tap PhotoImage"));
            var shown = Do("tap 저장");
            Assert.Contains("20230100000004 | Dell OptiPlex 7010 | Y", shown);

            var target = Api.Store.Plans[0].Targets.First(t => t.AssetNo == "20230100000004");
            Assert.Equal("-", target.Comment);
            // The upload lands in Store.Files under the target's Image key, and its first byte is
            // checked.
            Assert.Equal(0xFF, Api.Store.Files[target.Image][0]);

            // Cancelling leaves the asset unaudited.
            shown = Do("tap 개별실사", "type AssetNo 20230100000005", "tap 확인", "tap 취소");
            Assert.Contains("20230100000005 | LG 울트라기어 모니터 | N", shown);
        }
    }
}
