// Jobs of the social accounts (gaps/jobs.md §9), against sign-in services that have no account: the web account
// login through the settings' login panel fails and says so, the Google Play Games button's sign-in fails and turns
// automatic sign-in off; neither links anything on the game server nor loads friends.
using System.Linq;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class SocialTests : GameTest
    {
        static void AssertNothingLinked()
        {
            lock (Harness.Served)
                Assert.DoesNotContain(Harness.Served, s => s.Request.Contains("_login/") || s.Request.StartsWith("POST /friends/add/"));
            Assert.Equal(0, SocialManager.Instance.FriendCount);
        }

        [Fact]
        public void WebAccountLoginWithNoSuchAccountShowsTheFailure()
        {
            Boot();
            // the settings window's login panel, found by name as SocialManager finds it
            var helper = GameObject.Find("_SettingsWindow").GetComponent<SelleTroHelper>();
            helper.inputUsername.text = "sergeant";
            helper.inputPassword.text = "secret";
            helper.Login();
            Until(() => helper.loginFailedLabel.gameObject.activeSelf, what: "the failure label");
            Assert.False(SocialManager.Instance.IsSelleTroAuthenticated);
            Assert.False(PlayerPrefs.HasKey("wb_username"));
            AssertNothingLinked();
        }

        [Fact]
        public void GooglePlayGamesButtonSignInWithoutAnAccountTurnsAutomaticSignInOff()
        {
            Boot();
            ProfileManager.SetAutomaticSignin(true);
            LobbyMainMenu.instance.GetComponentInChildren<GooglePlayGamesButton>(true).Clicked();   // the settings' button
            Until(() => SocialManager.Instance.AuthenticationFailed, what: "the failed sign-in");
            Assert.False(SocialManager.Instance.IsSocialAuthenticated);
            Assert.False(ProfileManager.m_PlayerAutomaticSignin);
            Assert.Equal(0, PlayerPrefs.GetInt("autosignin"));
            AssertNothingLinked();
        }
    }
}
