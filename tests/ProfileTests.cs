// Jobs of the player profile and name: paid name change through the profile panel's name
// button (twice in a row), the free tutorial name typed at the tutorial's name step, the bad-word filter on both
// ways, the refusal when the player can't pay, copying the player id and the profile save.
using UnityEngine;
using Xunit;

namespace Tests
{
    public class ProfileTests : GameTest
    {
        PlayerProfilePanel OpenProfile()
        {
            GUIManager.instance.ChangeTo(GUIManager.Panel.PlayerProfilePanel);
            Frames(2);
            return GUIManager.instance.PlayerProfilePanel.GetComponent<PlayerProfilePanel>();
        }

        /// <summary>What the player does with the name button: press it, type, leave the field.</summary>
        static void Rename(string name)
        {
            var button = Object.FindObjectOfType<ChangeNameButton>();
            button.EditName();
            button.Input.text = name;
            button.FinishEditingName();
        }

        [Fact]
        public void PaidNameChangeStoresTheNameAndTakesTheKeys()
        {
            Boot(change: p => p["silver_keys"] = 80);
            Assert.True(OpenProfile().PlayerChangeNameButton.activeSelf);
            Rename("Sergeant Rock");
            Served("POST /player/buy/name_change/");
            Assert.Equal("Sergeant Rock", (string)ServerPlayer["name"]);
            Assert.Equal(30, (int)ServerPlayer["silver_keys"]);
            Assert.Equal(30, ProfileManager.m_PlayerSilverKeys);
        }

        [Fact]
        public void NameTheFilterRejectsIsMaskedBeforeItIsSent()
        {
            Boot(change: p => p["silver_keys"] = 80);
            OpenProfile();
            Rename("  Big shit ");
            Served("POST /player/buy/name_change/");
            Assert.Equal("Big ****", (string)ServerPlayer["name"]);
            Assert.Equal("Big ****", ProfileManager.m_PlayerName);
        }

        [Fact]
        public void PaidNameChangeIsRefusedWhenThePlayerCannotPay()
        {
            Boot(change: p => { p["silver_keys"] = 10; p["name"] = "Old Name"; });
            var panel = OpenProfile();
            Assert.False(panel.PlayerChangeNameButton.activeSelf);
            Assert.True(panel.PlayerChangeNameNotAvailable.activeSelf);
            // sent anyway (the field stays editable), the server refuses it and keeps the keys
            Rename("New Name");
            Served("POST /player/buy/name_change/");
            Assert.Equal("Old Name", (string)ServerPlayer["name"]);
            Assert.Equal(10, (int)ServerPlayer["silver_keys"]);
        }

        [Fact]
        public void TwoRenamesInARowShowTheNewNameInTheProfile()
        {
            Boot(change: p => p["silver_keys"] = 200);
            var panel = OpenProfile();
            Rename("First Name");
            Served("POST /player/buy/name_change/");
            Rename("Second Name");
            Served("POST /player/buy/name_change/");
            Assert.Equal("Second Name", (string)ServerPlayer["name"]);
            Assert.Equal("Second Name", panel.playerInfoScript.InputField.text);
            AssertNoException();
        }

        [Fact]
        public void TutorialNameTypedIntoItsFieldIsFreeAndFiltered()
        {
            // a player of the first act, after its first battle (campaign 1010), who has no name yet: the name step
            Boot(tutorialDone: false, change: p =>
            {
                foreach (var k in new[] { "first_battle", "main_menu", "unit_upgraded", "campaign_menu" }) p["tutorial_" + k + "_completed"] = true;
                p["campaign_progress"] = 1010;
            });
            Until(() => TutorialManager.Instance.IsWaitingForPlayerName, what: "the name step");
            Assert.True(LobbyMainMenu.instance.TutorialInputField.isFocused);
            LobbyMainMenu.instance.TutorialInputField.text = " Private shit ";
            GUIManager.instance.campaignMenuPanel.GetComponent<CampaignMenu>().OnNameChange();
            Served("POST /player/update/name/");
            Assert.Equal("Private ****", (string)ServerPlayer["name"]);
            Assert.Equal(500, (int)ServerPlayer["gold"]);
            Assert.False(TutorialManager.Instance.IsWaitingForPlayerName);
            AssertNoException();
        }

        [Fact]
        public void SettingsCopyThePlayerId()
        {
            Boot();
            GUIManager.instance.mainMenuPanel.GetComponentInChildren<SettingsPanel>(true).CopyToClipBoard();
            Assert.Equal((string)ServerPlayer["playerId"], UniClipboard.GetText());
        }

        [Fact]
        public void MutingMusicSavesTheProfile()
        {
            Boot();
            ServerPlayer["favorite_card"] = "CARD_SNIPER";   // changed since the profile load
            AudioManager.instance.StopMusic();
            Served("POST /player/update/");
            Assert.False((bool)ServerPlayer["music"]);
            Served("GET /player/favoriteCard/");   // the save's follow-up
            Assert.Equal("CARD_SNIPER", ProfileManager.FavoriteCard);
        }
    }
}
