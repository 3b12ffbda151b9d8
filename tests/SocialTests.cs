// Jobs of the social accounts: a web account registered through the settings' login panel is linked
// to the player and, logged in on another device, restarts that device into the same player; a wrong password is
// refused and says so. The Google Play Games button's sign-in, with no account, fails and turns automatic sign-in off.
using System.Collections.Generic;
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

        static SelleTroHelper LoginPanel() => GameObject.Find("_SettingsWindow").GetComponent<SelleTroHelper>();   // found by name, as SocialManager finds it

        [Fact]
        public void WebAccountIsRegisteredLinkedAndLogsInAnotherDeviceAfterItsRestart()
        {
            string name = "sergeant-" + Device, playerId;
            Boot();
            playerId = ProfileManager.m_PlayerId;
            var before = ProfileManager.Instance;
            var panel = LoginPanel();
            panel.Register();   // shows the email field
            panel.inputUsername.text = name;
            panel.inputEmail.text = name + "@example.com";
            panel.inputPassword.text = "secret";
            panel.Register();
            Until(() => before == null && Loaded, 3000, "the profile load after the restart");
            Served("GET /player/wb_login/");
            Assert.True(SocialManager.Instance.IsSelleTroAuthenticated);
            Assert.Equal(SocialManager.GetMd5SumForSelleTroUserId(SocialManager.Instance.SelleTroUserProfile.Id), (string)ServerPlayer["_social"]["x-wb"]);
            AssertNoException();

            using var other = new SocialTests();   // another device logs in with the account
            other.Boot();
            Assert.NotEqual(playerId, ProfileManager.m_PlayerId);
            before = ProfileManager.Instance;
            panel = LoginPanel();
            panel.inputUsername.text = name;
            panel.inputPassword.text = "secret";
            panel.Login();
            Until(() => before == null && Loaded, 3000, "the profile load after the restart");
            Assert.Equal(playerId, ProfileManager.m_PlayerId);
            Assert.Equal(name, PlayerPrefs.GetString("wb_username"));
            AssertNoException();
        }

        [Fact]
        public void WebAccountLoginWithAWrongPasswordShowsTheFailure()
        {
            string name = "sergeant-" + Device;
            using (var http = new System.Net.Http.HttpClient())   // the account, registered with the sign-in service
                http.PostAsync(Harness.Url + "/Authentication/Authenticate", new System.Net.Http.FormUrlEncodedContent(new Dictionary<string, string>
                    { ["UserName"] = name, ["Email"] = name + "@example.com", ["Password"] = "secret" })).Result.EnsureSuccessStatusCode();
            Boot();
            var panel = LoginPanel();
            panel.inputUsername.text = name;
            panel.inputPassword.text = "guess";
            panel.Login();
            Until(() => panel.loginFailedLabel.gameObject.activeSelf, what: "the failure label");
            Assert.False(SocialManager.Instance.IsSelleTroAuthenticated);
            Assert.False(PlayerPrefs.HasKey("wb_username"));
            AssertNothingLinked();
            AssertNoException();
        }

        [Fact]
        public void LoginPanelWithAFieldLeftEmptySendsNothingAndShowsNoLoading()
        {
            Boot();
            var panel = LoginPanel();
            panel.inputUsername.text = "sergeant-" + Device;
            panel.Login();   // no password
            Assert.False(panel.loading.activeSelf);
            panel.Register();   // shows the email field
            panel.inputPassword.text = "secret";
            panel.Register();   // no email
            Assert.False(panel.loading.activeSelf);
            Frames(10);
            lock (Harness.Served) Assert.DoesNotContain(Harness.Served, s => s.Request.StartsWith("POST /Authentication/"));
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
