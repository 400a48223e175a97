/*
 * Sends lines through the one shared Chat instance and checks the buffer's last line and the
 * floating world text. /me and /do become magenta role-play lines, /b and /ooc grey lines in chat
 * only, /dsc a description that stays in the world, and any other line is shown as the game shows
 * it. Tests share the chat's state, so each reads only what its own line added.
 */
using UnityEngine;
using Xunit;

namespace DortaTor.Tests
{
    public class RolePlayChatTests : IClassFixture<GameFixture>
    {
        private static Chat Chat => Chat.instance;

        /// <summary>
        /// Counts the world texts before sending and, after a frame, returns the last one only if
        /// the count grew, so a line that makes no world text gives null.
        /// </summary>
        private static Chat.WorldTextInstance Say(string line)
        {
            int worldTexts = Chat.m_worldTexts.Count;
            Chat.SendText(Talker.Type.Normal, line);
            Frames.Run();
            return Chat.m_worldTexts.Count > worldTexts ? Chat.m_worldTexts[^1] : null;
        }

        private static string LastChatLine => Chat.m_chatBuffer[^1];

        [Fact]
        public void ChatShowsTheHelpLinesWhenItWakes()
        {
            // The help has to sit at the very start of the buffer, followed by an empty line.
            Assert.Equal(new[] { "Prinorio's Role Play Chat Commands:", "RP: /me /do", "OOC: /b /ooc", "" }, Chat.m_chatBuffer.GetRange(0, 4));
        }

        [Theory]
        [InlineData("/me Waves")]
        [InlineData("/ME Waves")]
        public void MeIsTheUsersActionInMagenta(string line)
        {
            // The command matches in any case; the text is put after the user's name with its
            // first letter lowered, so "Waves" shows as "Player waves".
            Chat.WorldTextInstance wt = Say(line);

            Assert.Equal("<color=#FF00FFFF>Player waves</color>", LastChatLine);
            Assert.Equal("Player waves", wt.m_textField.text);
            Assert.Equal(Color.magenta, wt.m_textField.color);
        }

        [Theory]
        [InlineData("/do opens the door", "**Opens the door (Player)**")]
        [InlineData("/DO ", "** (Player)**")]
        public void DoDescribesTheSceneInMagenta(string line, string shown)
        {
            // /do raises the first letter and wraps the text in ** with the name in brackets; an
            // empty text still gets that frame.
            Chat.WorldTextInstance wt = Say(line);

            Assert.Equal("<color=#FF00FFFF>" + shown + "</color>", LastChatLine);
            Assert.Equal(shown, wt.m_textField.text);
            Assert.Equal(Color.magenta, wt.m_textField.color);
        }

        [Theory]
        [InlineData("/b brb")]
        [InlineData("/ooc brb")]
        [InlineData("/OOC brb")]
        public void OutOfCharacterIsGreyInChatOnly(string line)
        {
            Assert.Null(Say(line));
            Assert.Equal("<color=#7F7F7FFF>[OOC] Player: brb</color>", LastChatLine);
        }

        [Fact]
        public void DescriptionIsANormalLineThatStaysInTheWorld()
        {
            Chat.WorldTextInstance wt = Say("/dsc A tall stone stands here");
            // The same wait removes an ordinary line's world text in the last test, so still
            // finding it here shows the description lasts.
            Frames.Run(60f);

            Assert.Equal("Player: A tall stone stands here", LastChatLine);
            Assert.Equal("Description", wt.m_name);
            Assert.Equal("A tall stone stands here", wt.m_textField.text);
            Assert.Contains(wt, Chat.m_worldTexts);
        }

        /// <summary>
        /// "/mean" shows the command must be the whole first word, and a bare "/me" with no text is
        /// not taken as a command.
        /// </summary>
        [Theory]
        [InlineData("hello")]
        [InlineData("/mean thing")]
        [InlineData("/me")]
        public void AnyOtherLineIsShownAsTheGameShowsIt(string line)
        {
            Chat.WorldTextInstance wt = Say(line);
            Frames.Run(60f);

            Assert.Equal("Player: " + line, LastChatLine);
            Assert.Equal("Player: " + line, wt.m_textField.text);
            Assert.DoesNotContain(wt, Chat.m_worldTexts);
        }
    }
}
