/*
 * Checks that a fresh launch shows the login page and that tapping LOGIN with empty fields alerts
 * and stays there.
 */
using Xunit;

namespace ITMSmobileApp.Tests
{
    public class StartTests : Phone
    {
        [Fact]
        public void LaunchShowsLoginAndEmptyLoginAlerts()
        {
            var shown = Do("show");
            Assert.Contains("ITMS 자산관리시스템", shown);
            Assert.Contains("[ LOGIN ]", shown);
            Assert.Contains("ver. 1.0", shown);

            // Both fields are empty here.
            shown = Do("tap LOGIN");
            Assert.Contains("로그인 정보를 입력하세요", shown);
            Assert.Contains("== LoginPage ==", shown);
        }
    }
}
