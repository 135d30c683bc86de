using System.IO;
using MMORPG.Network;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static MMORPG.Tests.Play;

namespace MMORPG.Tests
{
    [Collection("game")]
    public class LoginTests
    {
        [Fact]
        public void LoginScreen_ShowsItsFields_AndTypeAndToggleChangeThem()
        {
            Player.Start("Login");
            var screen = Do("wait 0.1", "show");
            Assert.Contains("UsernameField", screen);
            Assert.Contains("PasswordField", screen);
            // The default server before anything is typed.
            Assert.Contains("ServerField color=#00000080 input=\"127.0.0.1:9000\"", screen);
            Assert.Contains("LoginButton color=#337340E6 button", screen);
            Assert.Contains("Label \"Entrar\"", screen);
            Assert.Contains("StatusText", screen);
            Assert.Contains("RememberToggle toggle=off", screen);

            Do("type UsernameField bia", "type PasswordField segredo", "toggle RememberToggle");
            screen = Do("show LoginPanel");
            Assert.Contains("input=\"bia\"", screen);
            // One asterisk per character: "segredo" has 7.
            Assert.Contains("input=\"*******\"", screen);
            Assert.Contains("toggle=on", screen);
        }

        [Theory]
        [InlineData("10.0.0.5", "10.0.0.5", 9000, false, "")]
        [InlineData("ws://example.org/game", "example.org", 80, false, "/game")]
        [InlineData("wss://example.org", "example.org", 443, true, "")]
        [InlineData("wss://example.org:8443/ws", "example.org", 8443, true, "/ws")]
        public void ServerField_TakesHostPortSchemeAndPath_AndShowsItBackTheSame(string typed, string host, int port, bool tls, string path)
        {
            Player.Start("Login");
            Do("wait 0.05", $"type ServerField {typed}", "type UsernameField x"); // leaving the field applies it
            var net = NetClient.Instance;
            Assert.Equal((host, port, tls, path), (net.Host, net.Port, net.UseTls, net.Path));

            // Reloading the scene rebuilds the field from the saved server.
            SceneManager.LoadScene("Login"); // back on the screen the field shows the server; leaving it applies that again
            Do("wait 0.1", "click ServerField", "click UsernameField");
            Assert.Equal((host, port, tls, path), (net.Host, net.Port, net.UseTls, net.Path));
        }

        [Fact]
        public void LogIn_EntersTheGame_AndTheToggleKeepsOrClearsTheCredentials()
        {
            // With the toggle on, the username is written to the prefs file.
            LogInThroughScreen("lia", "pw", remember: true);
            Until(() => Player.Find("HUD") != null, "the Game scene");
            Assert.Contains("\"lia\"", File.ReadAllText(System.Environment.GetEnvironmentVariable("PLAYERPREFS_FILE")));

            Player.Start("Login");
            var screen = Do("wait 0.05", "show LoginPanel");
            Assert.Contains("UsernameField color=#00000080 input=\"lia\"", screen);
            Assert.Contains("PasswordField color=#00000080 input=\"\"", screen); // the password is not kept
            Assert.DoesNotContain("login.password", File.ReadAllText(System.Environment.GetEnvironmentVariable("PLAYERPREFS_FILE")));
            Assert.Contains("RememberToggle toggle=on", screen);

            // Turns remembering off before this login, which must remove the saved username from
            // memory and from the file.
            Do("toggle RememberToggle", "type PasswordField pw", $"type ServerField 127.0.0.1:{ServerFixture.Port}", "click LoginButton");
            Until(() => Player.Find("HUD") != null, "the Game scene");
            Assert.False(PlayerPrefs.HasKey("login.username"));
            Assert.DoesNotContain("\"lia\"", File.ReadAllText(System.Environment.GetEnvironmentVariable("PLAYERPREFS_FILE")));
        }

        [Fact]
        public void LogIn_Refused_ShowsTheErrorAndFreesTheButton()
        {
            // Logs rui in once with "certa", so the wrong password below is refused as a wrong
            // password.
            Bot.LogIn("rui", "certa").Dispose();
            foreach (var (password, port, error) in new[]
            {
                ("", ServerFixture.Port, "Erro: Usuário e senha obrigatórios"),
                ("errada", ServerFixture.Port, "Erro: Senha incorreta"),
                ("certa", ServerFixture.FreePort(), "Erro: "),   // nobody listening there
            })
            {
                LogInThroughScreen("rui", password, port: port);
                // A connection error's text varies, so only the prefix is checked for that case.
                Until(() => Text("StatusText").StartsWith("Erro: "), "the error");
                Assert.StartsWith(error, Text("StatusText"));
                // After a refusal the button must accept another try.
                Assert.True(Player.Find("LoginButton").GetComponent<Button>().interactable);
            }
        }

        static void LogInThroughScreen(string name, string password, bool remember = false, int port = 0)
        {
            Player.Start("Login");
            Do("wait 0.05", $"type ServerField 127.0.0.1:{(port == 0 ? ServerFixture.Port : port)}", $"type UsernameField {name}", $"type PasswordField {password}");
            // Toggling flips the state, and the saved state may already be on from an earlier
            // test, so it is flipped only when off.
            if (remember && Player.Find("RememberToggle").GetComponent<Toggle>().isOn == false) Do("toggle RememberToggle");
            Do("click LoginButton");
        }
    }
}
