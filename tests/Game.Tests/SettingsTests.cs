// G8, settings: SettingsDialog (opened as MetaUI's settings button opens it) shows each setting's state; the music and
// SFX buttons toggle the player data and the audio stand-in's category volume, and are saved; the notifications button
// cancels the notifications; Support opens SupportEmailDialog; change name opens PlayerNameDialog, which saves a name
// and refuses an empty one.
using System;
using System.IO;
using Quavinix;
using TMPro;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Tests in one xunit collection never run in parallel, so this class and the other "engine"
    /// tests take turns with the static engine and dialog state.
    /// </summary>
    [Collection("engine")]
    public class SettingsTests : IDisposable
    {
        /// <summary>
        /// xunit builds a new instance for each test, so every test boots its own game and Dispose
        /// quits it.
        /// </summary>
        readonly BootedGame _game = new BootedGame();

        public SettingsTests()
        {
            // the meta zone's dialogs (PlayerNameDialog), as DecoratorMetaPlayer registers them on entering the zone
            UIDialogManager.LoadBundlePreLoad(GlobalGameDataManager.MetaGlobalData.DialogModels);
            UIDialogManager.ShowDialog("SettingsDialog");
            _game.Frames(2);
        }

        public void Dispose() { _game.Dispose(); }

        [Fact]
        public void MusicAndSfxToggleThePlayerDataAndTheAudioVolumeAndAreSaved()
        {
            Assert.True(TestHost.Showing("SettingsDialog"));
            Assert.True(BootedGame.Player.MusicEnabled);

            _game.Click("SettingsMusicButton");
            Assert.False(BootedGame.Player.MusicEnabled);
            Assert.Equal(0f, AudioController.GetCategoryVolume("Music"));
            _game.Click("SettingsSFXButton");
            Assert.False(BootedGame.Player.SFXEnabled);
            Assert.Equal(0f, AudioController.GetCategoryVolume("SFX"));

            _game.Click("SettingsCloseButton");
            Assert.False(TestHost.Showing("SettingsDialog"));
            // Saved reads the file on the device, so the data must be written first.
            BaseManager<PlayerDataManager>.Instance.SaveData(false);   // as the player's quit saves
            // A JSON boolean read as a string comes back as "False", not "false".
            Assert.Equal("False", _game.Saved("MusicEnabled"));
            Assert.Equal("False", _game.Saved("SFXEnabled"));

            // Reopening and pressing music once more proves the button flips the setting rather
            // than only turning it off: volume goes back to 1.
            UIDialogManager.ShowDialog("SettingsDialog");
            _game.Click("SettingsMusicButton");
            Assert.True(BootedGame.Player.MusicEnabled);
            Assert.Equal(1f, AudioController.GetCategoryVolume("Music"));
        }

        [Fact]
        public void NotificationsButtonCancelsThemAndShowsOff()
        {
            // NotificationManager's cancel is seen only through what it prints. Console.Out is
            // restored in finally so a failing click leaves later tests printing to the real
            // console.
            TextWriter console = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            try { _game.Click("SettingsNotifButton"); }
            finally { Console.SetOut(console); }

            Assert.False(BootedGame.Player.NotifsEnabled);
            Assert.Contains("[NotificationManager] CancelAll", output.ToString());
            Assert.Contains("Text: NOTIFICATIONS OFF", _game.Screen());
        }

        [Fact]
        public void SupportOpensTheSupportEmailDialog()
        {
            _game.Click("SettingsSupportButton");
            Assert.True(TestHost.Showing("SupportEmailDialog"));
            _game.Click("SupportOkButton");
            Assert.False(TestHost.Showing("SupportEmailDialog"));
        }

        [Fact]
        public void ChangeNameSavesANameAndRefusesAnEmptyOne()
        {
            _game.Click("SettingsChangeNameButton");
            Assert.True(TestHost.Showing("PlayerNameDialog"));
            TMP_InputField input = UIDialogManager.GetLoadedDialog<PlayerNameDialog>().InputBox;

            input.text = "";                          // as the player empties the box
            _game.Click("PlayerNameOkayButton");
            Assert.True(TestHost.Showing("PlayerNameDialog"));
            // This relies on the fresh player's name being the empty string.
            Assert.Equal(string.Empty, BootedGame.Player.PlayerName);

            input.text = "Hugo the Builder of the Island Town";    // longer than the 25 letters a name may have
            _game.Click("PlayerNameOkayButton");
            Assert.False(TestHost.Showing("PlayerNameDialog"));
            // The first 25 characters, cut mid-word: a long name is shortened, not refused.
            Assert.Equal("Hugo the Builder of the I", BootedGame.Player.PlayerName);
            Assert.Equal("Hugo the Builder of the I", _game.Saved("PlayerName"));
        }
    }
}
