/*
 * Builds the login scene from inactive roots: a camera, an EventSystem, a NetClient and a canvas
 * holding the login panel. The panel's input fields, toggle, button and status label are passed to
 * LoginUI by field name. Everything is then switched on with one Activate call.
 */
using MMORPG.Network;
using MMORPG.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static MMORPG.Scenes.SceneParts;

namespace MMORPG.Scenes
{
    /// <summary>
    /// Cena "Login" (o que Login.unity guarda): câmera, EventSystem, o NetClient
    /// e o canvas com a LoginUI. O campo do servidor fica sem preencher: a LoginUI
    /// cria o dela a partir do campo de usuário.
    /// </summary>
    public static class LoginScene
    {
        public static void Build()
        {
            var cam = MainCamera();
            var events = EventSystemRoot();
            var net = Root("NetClient", typeof(NetClient));

            var canvas = Canvas("Canvas");
            var center = new Vector2(0.5f, 0.5f);
            var panel = Ui(canvas.transform, "LoginPanel", center, Vector2.zero, new Vector2(420, 400), typeof(Image));
            panel.GetComponent<Image>().color = PixelUI.BgNeutral;
            var p = panel.transform;

            Label(p, "Title", "MMORPG", new Vector2(0.5f, 1f), new Vector2(0, -16), new Vector2(380, 36), 24f);
            var user = InputField(p, "UsernameField", "Usuário", center, new Vector2(0, 40), new Vector2(320, 44));
            var pass = InputField(p, "PasswordField", "Senha", center, new Vector2(0, -20), new Vector2(320, 44));
            // Masks the typed characters on screen, while the field's text still holds the plain
            // value.
            pass.contentType = TMP_InputField.ContentType.Password;

            var toggleGo = Ui(p, "RememberToggle", center, new Vector2(0, -74), new Vector2(320, 28), typeof(Toggle));
            PixelUI.Text(toggleGo.transform, "Label", "Lembrar", 15, TextAlignmentOptions.MidlineLeft);
            var button = Button(p, "LoginButton", "Entrar", center, new Vector2(0, -122), new Vector2(200, 44));
            var status = Label(p, "StatusText", "", center, new Vector2(0, -172), new Vector2(380, 28));

            var login = canvas.AddComponent<LoginUI>();
            SceneData.Set(login, "usernameField", user);
            SceneData.Set(login, "passwordField", pass);
            SceneData.Set(login, "loginButton", button);
            SceneData.Set(login, "statusText", status);
            SceneData.Set(login, "rememberToggle", toggleGo.GetComponent<Toggle>());

            // Activate turns roots on in argument order, so NetClient's Awake assigns
            // NetClient.Instance before LoginUI on the canvas first runs.
            Activate(cam, events, net, canvas);
        }
    }
}
