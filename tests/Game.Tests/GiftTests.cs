// G13, gifts and friends, against one server stand-in: a player in the meta zone opens the inbox from MetaUI's inbox
// button, as the host's clicks do; the other player is either a second game started in turn on its own folder, or a
// second user made through the same routes (users, session, gifts, requests). The jobs: send lives to a friend,
// accept a gift and answer a request from the inbox; the rules: how many hearts may be accepted, an empty inbox.
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Text.Json.Nodes;
using Quavinix;
using Quavinix.DecoratorMetaGame;
using Quavinix.MatchThreeGame;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    [Collection("engine")]
    public class GiftTests : IDisposable
    {
        /// <summary>
        /// Two persistent folders, so two games keep separate saves and are separate users to the
        /// server.
        /// </summary>
        readonly string _a = Path.Combine(Path.GetTempPath(), "gift-tests-a-" + Guid.NewGuid().ToString("N"));
        readonly string _b = Path.Combine(Path.GetTempPath(), "gift-tests-b-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            TestHost.Quit();
            Match3Player.DestroyPlayer();
            // Each folder is deleted on its own, so one that was never made does not stop the
            // other.
            foreach (string dir in new[] { _a, _b })
                try { Directory.Delete(dir, true); } catch (Exception) { }
        }

        // ---- the host's commands ----
        static MethodInfo HostMethod(string name)
        {
            // Clicks and screen text go through the built host's own commands, as the host drives
            // the game.
            return Assembly.LoadFrom(TestHost.Built("host", "Host")).GetType("Host").GetMethod(name);
        }
        /// <summary>
        /// One frame after each click so its handlers run before the next check.
        /// </summary>
        static void Click(string name) { HostMethod("Click").Invoke(null, new object[] { name }); EngineHost.RunFrame(); }
        static string Screen() { return (string)HostMethod("Screen").Invoke(null, null); }

        /// <summary>
        /// In the meta: its player is up, no match-3 board is open and MetaUI shows.
        /// </summary>
        static bool InMeta() { return DecoratorMetaPlayer.Instance != null && Match3Player.Instance == null && TestHost.Showing("MetaUI"); }
        static GiftingManager Gifting { get { return BaseManager<GiftingManager>.Instance; } }
        static ulong Lives { get { return TestHost.Player.TotalAmount(InventoryDataModel.InventoryItemType.Lives); } }

        /// A player started on its folder and taken into the meta zone as a player gets there: a new one through the
        /// first run (its conversation tapped through, the welcome card confirmed, the first board won, Next); then
        /// the meta's refresh of gifts, requests and friends has been answered.
        static void ToMeta(string persistent, GameServer server)
        {
            TestHost.StartGame(persistent, server.Url);
            Assert.True(TestHost.RunUntil(TestHost.AtIntro), string.Join("\n", EngineHost.ErrorLog));
            TestHost.FindObject<IntroSceneHandler>().PlayButton.onClick.Invoke();
            // quiet counts rounds in a row spent in the meta; three rounds of 20 frames keep a
            // passing glimpse from ending the loop, and 100 rounds cap the wait at 2000 frames.
            int quiet = 0;
            for (int round = 0; round < 100 && quiet < 3; round++)
            {
                EngineHost.RunFrames(20);
                quiet = InMeta() ? quiet + 1 : 0;
                // A board waiting for a move is the first run's board: it is won at once and Next
                // leaves it.
                if (Match3Player.Instance != null && Match3Player.Instance.State != null
                    && Match3Player.Instance.State.Phase.Value == Match3State.PlayPhase.WaitingForStaticMove)
                {
                    Match3Player.Instance.State.DevOnlyForceWin();
                    Assert.True(TestHost.RunUntil(() => TestHost.Showing("M3WinDialog")));
                    Click("NextButton");
                }
                else if (TestHost.Showing("FTUEDialog")) { Click("FTUEDialogConfirmButton"); quiet = 0; }
                else if (TestHost.Showing("ConversationDialog")) { Click("FullScreenButton"); quiet = 0; }
            }
            Assert.True(InMeta(), Screen() + "\n" + string.Join("\n", EngineHost.ErrorLog));
            // Only log lines after the latest session POST count, so the friends request found
            // belongs to this session.
            Assert.True(TestHost.WaitFor(() => server.Log.Reverse().TakeWhile(l => !l.Contains("POST /v1/session")).Any(l => l.Contains("GET /v1/friends"))));
            // Two frames for the answers to reach the UI.
            EngineHost.RunFrames(2);
        }

        /// MetaUI's inbox button (the host: click MetaInboxButton(Clone)).
        static void OpenInbox() { Click("MetaInboxButton(Clone)"); EngineHost.RunFrames(2); }

        /// The count MetaUI's inbox button shows.
        static string InboxCount() { return TestHost.FindObject<InboxButton>().InboxFull.activeSelf ? TestHost.FindObject<InboxButton>().GiftCountText.text : "0"; }

        /// Another player made through the server's routes: a user, a session, then gifts or requests to a player.
        sealed class RoutePlayer : IDisposable
        {
            readonly HttpClient _http = new HttpClient();
            readonly string _url;
            public readonly int Id;

            public RoutePlayer(GameServer server)
            {
                _url = server.Url;
                // The API key is sent on every route.
                _http.DefaultRequestHeaders.Add("X-API-KEY", "quavinix-standin-api-key");
                JsonNode user = Send("/v1/users", "{\"name\": \"Route Friend\", \"devices\": [{\"id\": \"route-device\"}]}");
                Id = int.Parse((string)user["id"]);
                // The user's token opens the session; the session's token then replaces it.
                _http.DefaultRequestHeaders.Add("Authorization", "Bearer " + (string)user["token"]);
                JsonNode session = Send("/v1/session", "{\"id\": \"route-device\"}");
                // Removed first: Add would put a second Authorization value beside the old one.
                _http.DefaultRequestHeaders.Remove("Authorization");
                _http.DefaultRequestHeaders.Add("Authorization", "Bearer " + (string)session["token"]);
            }

            public JsonNode Send(string route, string body)
            {
                HttpResponseMessage answer = _http.PostAsync(_url + route, new StringContent(body, Encoding.UTF8, "application/json")).Result;
                JsonNode envelope = JsonNode.Parse(answer.Content.ReadAsStringAsync().Result);
                // An answer without success fails the test and shows the whole envelope.
                Assert.True((bool)envelope["success"], envelope.ToJsonString());
                return envelope["data"];
            }

            /// <summary>
            /// Unlike Send, this does not check success.
            /// </summary>
            public JsonNode Get(string route) { return JsonNode.Parse(_http.GetStringAsync(_url + route).Result)["data"]; }

            /// <summary>
            /// The item goes into the JSON as is, so it must need no escaping.
            /// </summary>
            public void Gift(int recipient, string item) { Send("/v1/gifts", "{\"recipient\": " + recipient + ", \"item\": \"" + item + "\", \"quantity\": 1}"); }
            public void Request(int recipient, string item) { Send("/v1/requests", "{\"recipient\": " + recipient + ", \"item\": \"" + item + "\", \"quantity\": 1}"); }

            public void Dispose() { _http.Dispose(); }
        }

        [Fact]
        public void PlayerSendsLivesToAFriendWhoseNextSessionBringsThem()
        {
            using (var server = new GameServer())
            {
                ToMeta(_a, server);                       // user 1
                TestHost.Quit();
                ToMeta(_b, server);                       // user 2: user 1 is a friend
                // User 2 finds user 1 as a friend named Player 1.
                Assert.Equal("Player 1", Gifting.FindFriendModel(1).Name);

                OpenInbox();                              // nothing in it and no Facebook: the connect dialog
                Assert.True(TestHost.Showing("ConnectToFacebookDialog"));
                Click("ConnectToFacebookButton");         // the Facebook stand-in answers not logged in: the inbox opens
                Assert.True(TestHost.Showing("InboxDialog"));
                Click("InboxSendButton");
                Assert.True(TestHost.Showing("FriendsDialog"));
                Assert.Contains("TitleText: SEND LIVES!", Screen());
                Assert.Contains("FriendName: Player 1", Screen());

                Click("FriendsSendButton");
                Assert.True(TestHost.WaitFor(() => !TestHost.Showing("FriendsDialog")));
                Assert.Contains(server.Log, l => l.Contains("POST /v1/gifts user=2 gift 1: 1 x Hearts to user 1"));
                // A friend sent lives today can't be sent more.
                Assert.False(Gifting.FindFriendModel(1).CanSendGift);
                Click("InboxSendButton");                 // sent today: nobody left to send to
                Assert.Contains("You already sent lives to all your friends today", Screen());
                Click("FriendsOKButton");
                Click("InboxRequestButton");              // and ask them for lives
                Assert.Contains("TitleText: REQUEST LIVES!", Screen());
                Click("FriendsRequestButton");
                Assert.True(TestHost.WaitFor(() => !TestHost.Showing("FriendsDialog")));
                Assert.Contains(server.Log, l => l.Contains("POST /v1/requests user=2 request 2: 1 x Hearts to user 1"));
                TestHost.Quit();

                ToMeta(_a, server);                       // user 1's next session brings the gift
                Assert.Contains(server.Log, l => l.Contains("POST /v1/session user=1") && l.Contains("gifts=1, requests=1"));
                Assert.Equal(1, Gifting.GiftCount.Value);
                Assert.Equal(1, Gifting.RequestCount.Value);
                // The inbox count is gifts plus requests: 1 + 1 = 2.
                Assert.Equal("2", InboxCount());
            }
        }

        [Fact]
        public void GiftIsAcceptedFromTheInboxAndRequestIsAnswered()
        {
            using (var server = new GameServer())
            {
                ToMeta(_a, server);                       // user 1
                using (var friend = new RoutePlayer(server))
                {
                    friend.Gift(1, "Hearts");
                    friend.Request(1, "Hearts");
                    // Gifts sent through the routes reach the game only when it refreshes.
                    Gifting.Refresh();
                    Assert.True(TestHost.WaitFor(() => Gifting.GiftCount.Value == 1 && Gifting.RequestCount.Value == 1));
                    Assert.Equal("2", InboxCount());
                    (BaseManager<PlayerDataManager>.Instance as HugoPlayerDataManager).SubtractLives(1);   // a level started
                    // Full lives are 5, so one used leaves 4.
                    Assert.Equal(4UL, Lives);

                    OpenInbox();                          // a gift is waiting: the inbox opens at once
                    Assert.True(TestHost.Showing("InboxDialog"));
                    InboxChunk[] chunks = UnityEngine.Object.FindObjectsOfType<InboxChunk>();
                    Assert.Equal(2, chunks.Length);
                    string screen = Screen();
                    Assert.Contains("Route Friend</color> sent you a life!", screen);
                    Assert.Contains("Route Friend</color> requested a life from you!", screen);

                    InboxChunk gift = chunks.Single(c => c.GiftType == GiftModel.GiftType.Gift);
                    Assert.Contains("InboxActionButton: ACCEPT", screen);
                    Click("InboxActionButton");           // ACCEPT, the first row's
                    Assert.Equal(5UL, Lives);
                    // The accepted gift is deleted on the server by its id.
                    Assert.True(TestHost.WaitFor(() => server.Log.Any(l => l.Contains("DELETE /v1/gifts/1 user=1 accepted gift 1"))));
                    Assert.True(TestHost.RunUntil(() => gift == null));   // its outro played, the row is gone
                    Assert.Equal("1", InboxCount());

                    Click("InboxActionButton");           // SEND, the request's row: a life back to the friend
                    Assert.True(TestHost.WaitFor(() => server.Log.Any(l => l.Contains("DELETE /v1/requests/2 user=1 accepted request 2"))));
                    // Answering the request sends a new gift; gifts and requests share ids, so it
                    // is 3 after gift 1 and request 2.
                    Assert.Contains(server.Log, l => l.Contains("POST /v1/gifts user=1 gift 3: 1 x Hearts to user " + friend.Id));
                    Assert.True(TestHost.RunUntil(() => UnityEngine.Object.FindObjectsOfType<InboxChunk>().Length == 0));
                    Assert.Equal("0", InboxCount());
                    // The friend gets exactly one gift back.
                    Assert.Single(friend.Get("/v1/gifts")["items"].AsArray());
                    Click("InboxCloseButton");
                    Assert.False(TestHost.Showing("InboxDialog"));
                }
            }
        }

        [Fact]
        public void HeartsAreAcceptedOnlyUpToFullLivesAndOtherGiftsAlways()
        {
            using (var server = new GameServer())
            {
                ToMeta(_a, server);
                using (var friend = new RoutePlayer(server))
                {
                    // Four hearts and one coins gift: five gifts.
                    for (int i = 0; i < 4; i++) friend.Gift(1, "Hearts");
                    friend.Gift(1, "Coins");
                    Gifting.Refresh();
                    Assert.True(TestHost.WaitFor(() => Gifting.GiftCount.Value == 5));
                    (BaseManager<PlayerDataManager>.Instance as HugoPlayerDataManager).SubtractLives(2);
                    ulong coins = TestHost.Player.TotalAmount(InventoryDataModel.InventoryItemType.Coins);

                    OpenInbox();
                    // The hearts are grouped into one row.
                    InboxChunk hearts = UnityEngine.Object.FindObjectsOfType<InboxChunk>().Single(c => c.ItemName == "Hearts");
                    Assert.Contains("and other friends sent you lives!", hearts.BodyText.text);
                    hearts.ActionButton.onClick.Invoke();
                    Assert.Equal(5UL, Lives);             // 3 lives: two of the four hearts
                    Assert.Equal(2, Gifting.Gifts["Hearts"].Count);
                    // Only the two accepted hearts are deleted on the server.
                    Assert.True(TestHost.WaitFor(() => server.Count("DELETE /v1/gifts/") == 2));
                    EngineHost.RunFrames(3);
                    Assert.True(hearts != null);          // the row stays with the two left, its banner up
                    Assert.False(hearts.ActionButton.enabled);

                    InboxChunk crm = UnityEngine.Object.FindObjectsOfType<InboxChunk>().Single(c => c.ItemName == "Coins");
                    // A coins gift is a CRM_Gift.
                    Assert.Equal(GiftModel.GiftType.CRM_Gift, crm.GiftType);
                    crm.ActionButton.onClick.Invoke();    // full lives do not matter for coins
                    Assert.Equal(coins + 1, TestHost.Player.TotalAmount(InventoryDataModel.InventoryItemType.Coins));
                    Assert.True(TestHost.WaitFor(() => server.Count("DELETE /v1/gifts/") == 3));
                    // Two hearts are left.
                    Assert.True(TestHost.WaitFor(() => Gifting.GiftCount.Value == 2));
                }
            }
        }

        [Fact]
        public void EmptyInboxSaysSoAndFriendlessPlayerHasNobodyToSendTo()
        {
            using (var server = new GameServer())
            {
                ToMeta(_a, server);                       // the only player: no friends, no gifts
                Assert.Equal("0", InboxCount());
                OpenInbox();
                // An empty inbox without a Facebook login opens the connect dialog first.
                Assert.True(TestHost.Showing("ConnectToFacebookDialog"));
                Click("ConnectToFacebookButton");
                Assert.True(TestHost.Showing("InboxDialog"));
                Assert.Contains("InboxEmpty: Your inbox is empty.", Screen());
                Assert.Empty(UnityEngine.Object.FindObjectsOfType<InboxChunk>());

                Click("InboxRequestButton");
                Assert.Contains("TitleText: REQUEST LIVES!", Screen());
                Assert.Contains("FriendsNone: No friends yet.", Screen());
                Click("FriendsOKButton");
                Assert.False(TestHost.Showing("FriendsDialog"));
                Click("InboxCloseButton");
                Assert.False(TestHost.Showing("InboxDialog"));
                // With no friends nothing is sent, neither gift nor request.
                Assert.DoesNotContain(server.Log, l => l.Contains("POST /v1/gifts") || l.Contains("POST /v1/requests"));
            }
        }
    }
}
