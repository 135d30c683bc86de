/*
 * Network bots invite the local player through chat, and these tests check the invite panel, the
 * party list and the messages the bots get back. The window tests drag panels by their frame or
 * background, then check where the panel lands, that it is clamped inside the canvas, and that the
 * position comes back after PlayerPrefs is read again from its file.
 */
using System;
using UnityEngine;
using Xunit;
using static MMORPG.Tests.Play;

namespace MMORPG.Tests
{
    [Collection("game")]
    public class PartyWindowTests
    {
        static RectTransform Rt(string path) => (RectTransform)Player.Find(path).transform;
        /// <summary>
        /// Passes the rect's local centre through TransformPoint to get a world-space centre, so
        /// elements with different anchors can be compared.
        /// </summary>
        static Vector2 Centre(string path) { var rt = Rt(path); return rt.TransformPoint(rt.rect.center); }
        static bool Shown(string path) => Player.Find(path) != null;
        /// <summary>
        /// Matches a JSON message whose field, as text, contains part; it is used with Bot.Expect.
        /// </summary>
        static Func<System.Text.Json.JsonElement, bool> Has(string field, string part) => m => m.GetProperty(field).ToString().Contains(part);
        /// <summary>
        /// The invite is sent as a chat command, the same way a player would type it.
        /// </summary>
        static void Invite(Bot from, string to) => from.Send(new { type = "Chat", text = "/invite " + to });

        [Fact]
        public void Party_InviteAcceptJoin_ListsUpdateOnLeave_AndHideWhenEmpty()
        {
            LogIn("pt_ana");
            using var bob = Bot.LogIn("pt_bob");
            using var cai = Bot.LogIn("pt_cai");

            Invite(bob, "pt_ana");
            Until(() => Shown("PartyInvitePanel"), "the invite panel");
            Assert.Equal("<b>pt_bob</b> te convidou para uma party.", Text("PartyInvitePanel/Msg"));
            Assert.Contains("Convite de party de pt_bob", Text("LogText"));

            // Accepting forms a party of two, with each member listed as a Member_ object named
            // after them.
            Do("click AcceptBtn");
            Until(() => Text("PartyListPanel/Header") == "Party (2)", "the party list");
            Assert.False(Shown("PartyInvitePanel"));
            Assert.NotNull(Player.Find("Member_pt_ana"));
            Assert.NotNull(Player.Find("Member_pt_bob"));
            // The bot receives a party update with the same two members.
            bob.Expect("PartyUpdate", m => m.GetProperty("members").GetArrayLength() == 2);

            // The client's own chat command invites the third one into the party.
            Do("press enter", "submit ChatUI/Input /invite pt_cai");
            // The invited bot sees pt_ana as the sender and accepts by sending the protocol
            // message directly.
            cai.Expect("PartyInviteReceived", Has("from", "pt_ana"));
            cai.Send(new { type = "PartyAccept" });
            Until(() => Text("PartyListPanel/Header") == "Party (3)", "three in the list");

            // When a member leaves, the header count drops back to 2 and that member's row is
            // removed.
            bob.Send(new { type = "PartyLeave" });
            Until(() => Text("PartyListPanel/Header") == "Party (2)", "the list after bob left");
            Until(() => Player.Find("Member_pt_bob") == null, "bob off the list");

            // Leaving with the button hides the list; cai, now alone, gets an update with no
            // members.
            Do("click LeaveBtn");
            Until(() => !Shown("PartyListPanel"), "the list hidden");
            cai.Expect("PartyUpdate", m => m.GetProperty("members").GetArrayLength() == 0);
        }

        [Fact]
        public void PartyInvite_DeclinedByButtonOrEsc_TellsTheInviter_ButEscWhileTypingOnlyLeavesTheChat()
        {
            LogIn("pd_ana");
            using var bob = Bot.LogIn("pd_bob");

            Invite(bob, "pd_ana");
            Until(() => Shown("PartyInvitePanel"), "the invite panel");
            // Enter focuses the chat, so the first escape only leaves the chat and the invite
            // stays; the second escape declines it.
            Do("press enter", "wait 0.1", "press escape", "wait 0.1");
            Assert.True(Shown("PartyInvitePanel"));
            Do("press escape", "wait 0.1");
            Assert.False(Shown("PartyInvitePanel"));
            // Both ways of declining send the inviter a chat line naming who refused.
            bob.Expect("Chat", Has("text", "pd_ana recusou o convite."));

            Invite(bob, "pd_ana");
            Until(() => Shown("PartyInvitePanel"), "the invite panel again");
            Do("click DeclineBtn");
            Assert.False(Shown("PartyInvitePanel"));
            bob.Expect("Chat", Has("text", "pd_ana recusou o convite."));
        }

        [Fact]
        public void Window_FollowsADragOfFrameOrBg_ClampedInsideTheCanvas_AndComesBackNextRun()
        {
            LogIn("wn_ana");
            Do("press c", "wait 0.1");
            // Dropping a window onto another element moves the window's centre onto that element's
            // centre.
            Do("drag StatsPanel HPText");
            Assert.True((Centre("StatsPanel") - Centre("HPText")).magnitude < 0.01f);
            // Kept as the x the window must still have after the clamped drag.
            var x = Rt("StatsPanel").anchoredPosition.x;

            // Up by the title's offset (256) would put its bottom 14 px past the 60 px margin: held there.
            Do("drag StatsPanel/Bg StatsPanel/Title");
            // The expected y is 360 − 60 + 560 / 2 = 580, the height the clamp holds the panel at.
            var held = new Vector2(x, 360 - 60 + 560 / 2);
            Assert.Equal(held, Rt("StatsPanel").anchoredPosition);

            // Next run: PlayerPrefs read again from the file, log in, open the window.
            var file = Environment.GetEnvironmentVariable("PLAYERPREFS_FILE");
            Environment.SetEnvironmentVariable("PLAYERPREFS_FILE", file + ".other");
            // HasKey is called while the variable names another file, and then the variable is
            // restored, so the position asserted below has to be the one read back from the
            // original file.
            PlayerPrefs.HasKey("x");
            Environment.SetEnvironmentVariable("PLAYERPREFS_FILE", file);
            LogIn("wn_ana");
            Do("press c", "wait 0.1");
            Assert.Equal(held, Rt("StatsPanel").anchoredPosition);
        }

        [Fact]
        public void Window_AnchoredTopLeft_FollowsTheDragToTheRightOfTheScreen()
        {
            LogIn("wl_ana");
            using var bob = Bot.LogIn("wl_bob");
            Invite(bob, "wl_ana");
            Until(() => Shown("AcceptBtn"), "the invite panel");
            Do("click AcceptBtn");
            Until(() => Shown("PartyListPanel"), "the party list");

            // Dragging by the background of a window anchored at the top left still puts its
            // centre on the target's centre.
            Do("drag PartyListPanel/Bg PingIndicator");
            Assert.True((Centre("PartyListPanel/Bg") - Centre("PingIndicator")).magnitude < 0.01f);
        }
    }
}
