/*
 * Logs the client into the shared server and checks what it shows: each kind of entity with its
 * sprites, the camera, movement and animation, the HUD, chat, ping, minimap markers, and the
 * return to the Login screen after a kick or a lost connection. Bots play the other players, and
 * disposing one drops its connection, which the client must reflect.
 */
using System.Linq;
using System.Text.RegularExpressions;
using MMORPG.Game;
using MMORPG.Game.Animation;
using MMORPG.GameServer;
using MMORPG.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static MMORPG.Tests.Play;
using Player = UnityEngine.Player;

namespace MMORPG.Tests
{
    [Collection("game")]
    public class WorldTests
    {
        static string Log => Text("LogText");

        [Fact]
        public void Snapshots_ShowEveryKindOfEntity_AndTheCameraFollowsTheLocalPlayer()
        {
            LogIn("wanda");
            // The world counts as ready once at least one enemy, exactly three NPCs and a portal
            // are shown.
            Until(() => Entities.Any(e => e.Kind == "Enemy") && Entities.Count(e => e.Kind == "Npc") == 3 && Entities.Any(e => e.Kind == "Portal"), "the world");
            Assert.NotNull(Self.GetComponent<ColliderDebugViz>());
            // The local player's name label is tinted (0.5, 1, 1); another player's label is
            // white, as checked below.
            Assert.Equal(new Color(0.5f, 1f, 1f), Self.GetComponentInChildren<TextMeshPro>().color);

            // Entity objects are named by kind and id, and the same ids (1, 2, 4, 5) name the
            // minimap markers in a later test.
            var shown = Do("wait 0.9", "show Npc_1", "show Npc_2", "show Npc_3", "show Portal_4", "show Enemy_5");
            Assert.Contains("char_a_p1_1out_pfpn_v03", shown);           // vendor, skin preset 1
            Assert.Contains("Name \"Mercador\"", shown);
            Assert.Contains("Npc_2 @(-3.00,3.00) sprite=(generated 16x16)", shown); // the vault is a square
            Assert.Contains("char_a_p1_4har_dap1_v02", shown);           // wanderer, skin preset 0
            Assert.Contains("Portal_4 @(0.00,6.50) sprite=(generated 16x16)", shown);
            Assert.Contains("char_a_p1_0bas_gbln_v01", shown);           // goblin paper doll
            Assert.Contains("HpFill", shown);

            // The bot leaves when it is disposed at the end of the block; its entity must then
            // disappear, including from the full "show" listing.
            using (Bot.LogIn("wbot"))
            {
                Until(() => Entities.Any(e => e.Kind == "Player" && !e.IsSelf), "the other player");
                Assert.Equal(Color.white, Entities.First(e => e.Kind == "Player" && !e.IsSelf).GetComponentInChildren<TextMeshPro>().color);
            }
            Until(() => !Entities.Any(e => e.Kind == "Player" && !e.IsSelf), "the other player to leave");
            Assert.DoesNotContain("Name \"wbot\"", Do("show"));

            // Moving up carries the player past y = 1, and the camera's x and y stay equal to the
            // player's.
            Do("hold w", "wait 0.4", "release w", "wait 0.3");
            Assert.True(Self.transform.position.y > 1f);
            Assert.Equal((Vector2)Self.transform.position, (Vector2)Camera.main.transform.position);
        }

        [Fact]
        public void Wasd_MovesThePlayer_WhoseDollRunsFacingTheWay_ButNotWhileTypingInTheChat()
        {
            LogIn("mara");
            var anim = Self.GetComponent<CharacterAnimator>();
            Do("hold d", "wait 0.5");
            Assert.Same(PageCellMap.CasualRun, anim.Current);
            Assert.Equal(Dir.E, anim.CurrentDir);
            // The regex leaves the frame's first coordinate free, so any frame of the run clip
            // matches.
            Assert.Matches(@"Body .* sprite=Character/ManaBase/char_a_p1_0bas_humn_v01\[\d+,64,64,64\]", Do("show " + Self.name + "/Body"));
            Do("release d");
            Until(() => anim.Current == PageCellMap.CasualIdle, "the doll to stand");
            // Half a second of running east takes the player past x = 1.5.
            Assert.True(Self.transform.position.x > 1.5f);

            // While the chat holds focus, held keys do not move the player: x must stay within
            // 0.05.
            Do("press enter");
            Until(() => ChatUI.IsTyping, "the chat to take the keys");
            Do("wait 0.2");
            float x = Self.transform.position.x;
            Do("hold a", "wait 0.4", "release a", "wait 0.2");
            Assert.Equal(x, Self.transform.position.x, 0.05f);

            // Escape leaves the chat, after which the arrow key moves the player as well.
            Do("press escape", "hold upArrow");
            Until(() => Self.transform.position.y > 1f, "the arrow key to move it");
            Do("release upArrow");
        }

        [Fact]
        public void Hud_ShowsHpFromTheOwnSnapshot_AndMpStXpFromTheirMessages()
        {
            LogIn("hugo");
            Until(() => Text("XPText") != "", "the progress");
            // A fresh character has full HP, MP and stamina and is at level 1 with 0 of 300 XP.
            Assert.Equal(("HP 100/100", "MP 50/50", "ST 100/100", "Lv 1  0/300 XP"), (Text("HPText"), Text("MPText"), Text("STText"), Text("XPText")));

            ServerFixture.Edit("hugo", a => a.Char.Hp = 40);
            Until(() => Text("HPText") == "HP 40/100", "the HP drop");
            // 40 of 100 gives 0.4 for both the HUD slider and the x scale of the bar over the
            // player's head.
            Assert.Equal(0.4f, Player.Find("HPBar").GetComponent<Slider>().value, 3);
            Assert.Equal(0.4f, Self.GetComponentsInChildren<SpriteRenderer>().First(r => r.name == "HpFill").transform.localScale.x, 3);
        }

        [Fact]
        public void Chat_GoesToEveryone_EscapesTags_ShowsSystemLinesInYellow_AndKeepsMaxLines()
        {
            LogIn("caio");
            using var bot = Bot.LogIn("cbot");
            var input = Player.Find("ChatUI/Input").GetComponent<TMP_InputField>();
            Do("press enter", "wait 0.05");
            Assert.True(input.isFocused);
            Do("submit ChatUI/Input oi <i>todos");
            // The bot receives the text exactly as it was typed, tag included.
            Assert.Equal("oi <i>todos", bot.Expect("Chat", m => m.GetProperty("from").GetString() == "caio").GetProperty("text").GetString());
            // In the local log a zero-width space (U+200B) follows the '<', so TextMeshPro shows
            // <i> as text instead of starting italics.
            Until(() => Log.Contains("<b>caio</b>: oi <\u200Bi>todos"), "the own line");
            bot.Send(new { type = "Chat", text = "olá" });
            Until(() => Log.Contains("<b>cbot</b>: olá"), "the bot's line");

            Do("press enter", "submit ChatUI/Input /invite ninguem");
            // An unknown invite target produces a system line, drawn in #ffd84d with a [SYS]
            // prefix.
            Until(() => Log.Contains("<color=#ffd84d><b>[SYS]</b> Jogador ninguem não encontrado.</color>"), "the system line");

            // Escape while typing discards the draft and drops focus.
            Do("press enter", "type ChatUI/Input rascunho", "press escape", "wait 0.05");
            Assert.Equal("", input.text);
            Assert.False(input.isFocused);

            // With maxLines at 2, appending three lines leaves only the last two, ending with the
            // third.
            SceneData.Set(ChatUI.Instance, "maxLines", 2);
            foreach (var line in new[] { "um", "dois", "tres" }) ChatUI.AppendSystem(line);
            Assert.Equal(2, Log.Trim().Split('\n').Length);
            Assert.EndsWith("tres</color>", Log.Trim());
        }

        [Fact]
        public void PingIndicator_ShowsTheRoundTripInColour()
        {
            LogIn("pia");
            // The ?? "" keeps IsMatch from receiving null before the indicator has text.
            Until(() => Regex.IsMatch(Text("PingIndicator") ?? "", @"^\d+ ms$"), "the ping");
            Assert.Equal(new Color(0.4f, 1f, 0.4f), Player.Find("PingIndicator").GetComponent<TMP_Text>().color);
        }

        [Fact]
        public void Minimap_DotsEveryEntityButThePlayerAndPortals_RelativeToThePlayer()
        {
            LogIn("mimi");
            // Markers are named mk_ plus the entity id, so waiting for mk_5 waits for that enemy's
            // marker.
            Until(() => Player.Find("Markers/mk_5") != null, "the markers");
            Assert.NotNull(Player.Find("Markers/mk_1"));
            Assert.Null(Player.Find("Markers/mk_4"));                    // the portal
            Assert.Null(Player.Find($"Markers/mk_{Self.EntityId}"));
            var vault = Player.Find("Markers/mk_2").GetComponent<RectTransform>().anchoredPosition;
            // 180 × 0.5 / 24 = 3.75, so the vault at (-3, 3) is drawn at (-11.25, 11.25).
            Assert.Equal(new Vector2(-3f, 3f) * (180f * 0.5f / 24f), vault); // self stands on the spawn

            // The id is read inside the using block, while the bot is still present, and checked
            // again after it leaves.
            ulong id;
            using (Bot.LogIn("mbot"))
            {
                Until(() => Entities.Any(e => e.Kind == "Player" && !e.IsSelf), "the other player");
                id = Entities.First(e => e.Kind == "Player" && !e.IsSelf).EntityId;
                Until(() => Player.Find($"Markers/mk_{id}") != null, "its marker");
            }
            Until(() => Player.Find($"Markers/mk_{id}") == null, "its marker to go");
        }

        [Fact]
        public void LoggingInElsewhere_KicksBackToLogin_WhereLoggingInWorks()
        {
            LogIn("kim");
            // The log component is captured while in the game, and its text still holds the kick
            // lines after the switch to Login.
            var log = Player.Find("LogText").GetComponent<TMP_Text>();
            // A bot logging in as kim kicks the client back to Login; once the lines are checked,
            // the client logs in again normally.
            using (Bot.LogIn("kim"))
                Until(() => Player.Find("LoginPanel") != null, "the Login screen");
            Assert.Contains("<b>[KICK]</b> Conectado em outro lugar", log.text);
            Assert.Contains("Expulso: Conectado em outro lugar", log.text);
            LogIn("kim");
        }

        [Fact]
        public void AConnectionThatCloses_ActsAsAKickWithoutReason()
        {
            // A separate server on its own port, so stopping it leaves the shared fixture running.
            int port = ServerFixture.FreePort();
            var app = GameServerApp.Build(new[] { "--urls", $"http://127.0.0.1:{port}" });
            app.StartAsync().GetAwaiter().GetResult();
            LogIn("lost", port: port);
            var log = Player.Find("LogText").GetComponent<TMP_Text>();
            // Stopping this server closes the connection, and the client treats that as a kick,
            // logging "desconectado" with "?" as the reason.
            app.StopAsync().GetAwaiter().GetResult();
            Until(() => Player.Find("LoginPanel") != null, "the Login screen");
            Assert.Contains("<b>[KICK]</b> desconectado", log.text);
            Assert.Contains("Expulso: ?", log.text);
        }
    }
}
