/*
 * Covers the failure request form. Saving needs a lookup first. A save with no completion type is
 * listed as requested with a receive button, while a save with one is listed as done. A refused
 * save shows an alert. The phone field formats digits with a mask.
 */
using ItmsApi;
using System.Linq;
using Xunit;

namespace ITMSmobileApp.Tests
{
    public class FailureReqTests : Phone
    {
        [Fact]
        public void RequestNeedsCheckThenSavesAsRequestedOrDone()
        {
            Login();
            Assert.Contains("자산번호를 조회해 주세요.", Do("menu 장애접수/등록", "tap 저장"));
            Assert.Contains("자산정보가 없습니다.", Do("type 자산번호 20230100000099", "tap 조회"));

            var shown = Do("type 자산번호 20230100000006", "tap 조회");
            Assert.Contains("Cisco 스위치 C9200", shown);
            Assert.Contains("정보전략팀", shown);
            Assert.Contains("김민수", shown);

            // Checking the remote-action box is stored on the server as obstacle type "02".
            shown = Do("type ReqComment 포트 불량", "check 원격조치", "tap 저장");
            Assert.Contains("== 자산관리시스템 ==", shown);
            Assert.Equal("02", Api.Store.Failures.Last().ObstacleTypeCode);
            Assert.Contains("신청중 | [ 접수 ] | 20230100000006", Do("menu 장애조치관리"));

            // Picking completion type index 1 with a comment saves the request straight away as
            // done, with DoneType1 set to 3.
            Do("menu 장애접수/등록", "type 자산번호 20230100000007", "tap 조회", "pick CptType 1", "type CptComment 재부팅", "tap 저장");
            Assert.Contains("조치완료 | 20230100000007", Do("menu 장애조치관리"));
            Assert.Equal(3, Api.Store.Failures.Last().DoneType1);

            // An unknown number saved without a new lookup ends in the save-failure alert.
            shown = Do("menu 장애접수/등록", "type 자산번호 20230100000098", "tap 저장");
            Assert.Contains("저장에 실패하였습니다.", shown);
        }

        [Fact]
        public void PhoneNumberTakesTheMask()
        {
            Login();
            Do("menu 장애접수/등록");
            Assert.Contains("[PhoneNo: 010-1234-5678]", Do("type PhoneNo 01012345678"));
            // A twelfth digit is dropped, so the masked value stays the same.
            Assert.Contains("[PhoneNo: 010-1234-5678]", Do("type PhoneNo 010123456789"));
        }
    }
}
