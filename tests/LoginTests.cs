using System.IO;
using MMORPG.Network;
using UnityEngine;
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
            Assert.Contains("ServerField color=#00000080 input=\"127.0.0.1:9000\"", screen);
            Assert.Contains("LoginButton color=#337340E6 button", screen);
            Assert.Contains("Label \"Entrar\"", screen);
            Assert.Contains("StatusText", screen);
            Assert.Contains("RememberToggle toggle=off", screen);

            Do("type UsernameField bia", "type PasswordField segredo", "toggle RememberToggle");
            screen = Do("show LoginPanel");
            Assert.Contains("input=\"bia\"", screen);
            Assert.Contains("input=\"*******\"", screen);
            Assert.Contains("toggle=on", screen);
        }
    }
}
