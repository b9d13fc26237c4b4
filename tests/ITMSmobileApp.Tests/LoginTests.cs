/*
 * Covers login, the remembered ID, automatic login on restart, logout, the side menu and the back
 * button. Restart relaunches on the same storage, so the settings must survive it. Failed logins
 * stay on the login page. A successful login loads the obstacle codes and shows the user line.
 */
using ITMSmobileApp.Models;
using Xamarin.Forms;
using Xunit;

namespace ITMSmobileApp.Tests
{
    public class LoginTests : Phone
    {
        [Fact]
        public void WrongPasswordStaysAndRightOneOpensHomeWithCodes()
        {
            var shown = Login(password: "wrong");
            Assert.Contains("로그인 정보를 확인해주세요", shown);
            Assert.Contains("== LoginPage ==", shown);

            shown = Login();
            Assert.Contains("정보전략팀 / 김민수 / 관리자", shown);
            // Every code the server holds must be loaded into ITMS_R.ObstacleCodeList.
            Assert.Equal(Api.Store.Codes.Count, ITMS_R.ObstacleCodeList.Count);
        }

        [Fact]
        public void RememberIdKeepsTheIdOnlyWhileOn()
        {
            // IDsave starts off, so the first toggle turns it on and the second turns it off.
            Do("toggle IDsave");
            Login();
            Do("menu Logout");
            var shown = Restart();
            Assert.Contains("IDsave (on)", shown);
            Assert.Contains("[LoginID: kim01]", shown);

            Do("toggle IDsave");
            Login();
            Do("menu Logout");
            shown = Restart();
            Assert.Contains("IDsave (off)", shown);
            Assert.Contains("[LoginID: ]", shown);
        }

        [Fact]
        public void AutoLoginUntilLogout()
        {
            Do("toggle IDsave");
            Login();
            // A restart while logged in goes straight to home until the user logs out.
            Assert.Contains("== 자산관리시스템 ==", Restart());

            Do("menu Logout");
            Assert.Contains("== LoginPage ==", Restart());
        }

        [Fact]
        public void LogoutReturnsToLoginAndClearsStoredPassword()
        {
            Login();
            // The stored password is not the one typed, and logout empties it.
            Assert.NotEqual("pass1234", Application.Current.Properties["InputPass"]);

            var shown = Do("menu Logout");
            Assert.Contains("== LoginPage ==", shown);
            Assert.Null(Application.Current.Properties["InputPass"]);
        }

        [Fact]
        public void MenuShowsUserLastLoginAndVersion()
        {
            Login();
            var shown = Do("menu");
            Assert.Contains("김민수 2026-12-01 09:12", shown);
            Assert.Contains("장애조치관리", shown);
            Assert.Contains("ITMS   ver. 1.0", shown);
        }

        [Fact]
        public void BackAsksOnHomeGoesHomeFromMenuAndLeavesDetail()
        {
            Login();
            Assert.Contains("앱을 종료하시겠습니까?", Do("back"));
            // Answering no keeps the app on home.
            Assert.Contains("== 자산관리시스템 ==", Do("no"));

            Do("menu 장애조치관리");
            // Back from a menu page goes home, not out of the app.
            Assert.Contains("== 자산관리시스템 ==", Do("back"));
            Assert.Contains("앱을 종료하시겠습니까?", Do("back"));
            Do("no");

            Assert.Contains("== 장애조치 상세 ==", Do("menu 장애조치관리", "tap arrow01.png 1"));
            // Back from a detail returns to its list.
            Assert.Contains("== 장애조치 관리 ==", Do("back"));
        }
    }
}
