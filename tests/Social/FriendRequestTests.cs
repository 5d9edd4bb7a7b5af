/*
 * Plays friend requests between players who take turns on one client, each with their own device
 * id. The constructor resets the engine, gives each test its own save folder, and points
 * FriendCodeSystem's static callbacks at this instance's lists. Play logs a device in, makes that
 * player the current one and fetches their requests, so each call switches whose view the
 * following calls see. The tests send requests by code, accept or withdraw them, and compare the
 * collected successes and errors with the expected sequence.
 */
using System.Collections.Generic;
using System.IO;
using Evrivik.RCTM.Social;
using Evrivik.RCTM.Social.FriendCode;
using PlayFab;
using PlayFab.ClientModels;
using UnityStandIn;
using Xunit;

namespace Game.Tests.Social
{
    // Friend codes: a player reads out their code (the back end's player id in groups of four); another
    // player types it to send a friend request, which the first one sees and accepts.
    public class FriendRequestTests
    {
        /// <summary>
        /// xUnit makes one instance per test, so these lists only hold the events of the running
        /// test.
        /// </summary>
        readonly List<FriendCodeEvents> successes = new List<FriendCodeEvents>();
        readonly List<FriendCodeErrors> errors = new List<FriendCodeErrors>();

        public FriendRequestTests()
        {
            EngineLoop.Reset();
            EngineLoop.PersistentDataPath = Directory.CreateTempSubdirectory("friends-").FullName;
            // The callbacks are static, so each constructor replaces the previous test's handlers.
            FriendCodeSystem.OnSuccessCallback = (e, id) => successes.Add(e);
            FriendCodeSystem.OnFailCallback = e => errors.Add(e);
        }

        // A player starts the game on their device: logs in, then fetches their friend requests.
        string Play(string device)
        {
            string id = null;
            // The id is filled by the callback during the two frames below.
            PlayFabClientAPI.LoginWithCustomID(new LoginWithCustomIDRequest { CustomId = device, CreateAccount = true }, r => id = r.PlayFabId, e => { });
            EngineLoop.RunFrames(2);
            // Later FriendCodeSystem calls act for the player whose id is set here.
            SocialPlatformsManager.Instance.PlayerBasicInfo.PlayfabId = id;
            FriendCodeSystem.GetLatestFriendRequests();
            EngineLoop.RunFrames(2);
            return id;
        }

        void SendRequestTo(string typedCode)
        {
            // GetCleanPlayfabID turns the typed code back into a player id. One test here also
            // passes a plain id to it.
            FriendCodeSystem.ExecuteAddFriendRequestCloudScript(PlayfabIDTools.GetCleanPlayfabID(typedCode));
            EngineLoop.RunFrames(2);
        }

        [Fact]
        public void RequestSentByFriendCodeIsSeenAndAccepted()
        {
            string alice = Play("alice-phone");
            string aliceCode = PlayfabIDTools.PlayfabIDWithDashes(alice);
            string bob = Play("bob-phone");

            // Bob played last, so Bob is the current player and the request goes from Bob to
            // Alice.
            SendRequestTo(aliceCode);
            Assert.Equal(new[] { FriendCodeEvents.AddFriendRequestSuccess }, successes);

            // Alice plays again, which fetches the request Bob sent her.
            Play("alice-phone");
            FriendRequestInfoItem request = Assert.Single(FriendCodeSystem.ReceivedRequests.Requests);
            Assert.Equal(bob, request.friendId);
            FriendCodeSystem.AcceptFriendRequest(request.friendId);
            EngineLoop.RunFrames(2);
            Assert.Contains(FriendCodeEvents.AcceptFriendRequestSuccess, successes);

            // Back as Bob, Alice is his only friend and his sent request is gone.
            Play("bob-phone");
            Assert.Equal(new[] { alice }, FriendCodeSystem.FriendCodeFriends);
            Assert.Empty(FriendCodeSystem.SentRequests.Requests);
            Assert.Empty(errors);
        }

        [Fact]
        public void UnknownCodeIsInvalid()
        {
            Play("alice-phone");
            SendRequestTo("0000-0000-0000-0000");
            // The expected list holds exactly one error, InvalidPlayfabId.
            Assert.Equal(new[] { FriendCodeErrors.InvalidPlayfabId }, errors);
        }

        [Fact]
        public void OwnCodeIsRefused()
        {
            string alice = Play("alice-phone");
            SendRequestTo(PlayfabIDTools.PlayfabIDWithDashes(alice));
            // Sending to one's own code gives RequestAlreadyExists.
            Assert.Equal(new[] { FriendCodeErrors.RequestAlreadyExists }, errors);
        }

        [Fact]
        public void RequestsBetweenTheSamePlayersAreRefused()
        {
            string alice = Play("alice-phone");
            string bob = Play("bob-phone");
            SendRequestTo(alice);
            // Bob's second request to Alice gives the first RequestAlreadyExists.
            SendRequestTo(alice);

            Play("alice-phone");
            // Alice's request to Bob, while his request to her is pending, gives the second
            // RequestAlreadyExists. Once she accepts, a new request gives AlreadyFriends.
            SendRequestTo(bob);
            FriendCodeSystem.AcceptFriendRequest(bob);
            EngineLoop.RunFrames(2);
            Play("alice-phone");
            SendRequestTo(bob);

            Assert.Equal(new[] { FriendCodeErrors.RequestAlreadyExists, FriendCodeErrors.RequestAlreadyExists, FriendCodeErrors.AlreadyFriends }, errors);
        }

        [Fact]
        public void WithdrawnRequestCanNoLongerBeAccepted()
        {
            string alice = Play("alice-phone");
            string bob = Play("bob-phone");
            SendRequestTo(alice);
            // Bob withdraws his request before Alice fetches it.
            FriendCodeSystem.DeleteFriendRequest(alice);
            EngineLoop.RunFrames(2);

            Play("alice-phone");
            Assert.Empty(FriendCodeSystem.ReceivedRequests.Requests);
            // Accepting the withdrawn request gives RequestNoLongerExists.
            FriendCodeSystem.AcceptFriendRequest(bob);
            EngineLoop.RunFrames(2);

            Assert.Equal(new[] { FriendCodeErrors.RequestNoLongerExists }, errors);
        }
    }
}
