/*
 * Tests UserFriendManager's local list without a server, then Sync against the in-memory server.
 * OnResult records each (error, step) the callback receives, so comparing results checks both how
 * many callbacks came and their order; xUnit builds a new instance for each test, so the list
 * starts empty.
 */
using System.Collections;
using System.Collections.Generic;
using Aunp.Packet;
using Aunp.Server;
using AunpEx.User;
using Xunit;
using STEP = AunpEx.User.UserFriendManager.STEP;

namespace AunpEx.Tests
{
    public class UserFriendManagerTests
    {
        private readonly List<(int, STEP)> results = new List<(int, STEP)>();

        private void OnResult(int error, STEP step)
        {
            results.Add((error, step));
        }

        [Fact]
        public void LocalListKeepsTheFirstEntryOfALoginIdAndCountsTheOwnEntry()
        {
            UserFriendManager manager = new UserFriendManager();
            Assert.True(manager.AddFriend("f1", "One", "1.png"));
            Assert.True(manager.AddFriend(new BaseUser { LoginID = "f2", AuthSeq = "7" }));
            // A second entry for f1 is refused and the first, with nickname One, stays; null and
            // an empty LoginID are refused too.
            Assert.False(manager.AddFriend("f1", "Other", ""));
            Assert.False(manager.AddFriend(null));
            Assert.False(manager.AddFriend("", "None", ""));
            Assert.Equal("One", manager.getFriend("f1").NickName);
            Assert.Null(manager.getFriend("f3"));
            Assert.Equal(2, manager.FriendCount());

            manager.setMyInfo(new BaseUser { LoginID = "me", AuthSeq = "1" });
            // The own entry counts with the friends: two friends plus me give 3, and ClearFriend
            // later leaves only it.
            Assert.Equal(3, manager.FriendCount());
            Assert.Equal(3, manager.getFriends().Count);
            ArrayList authSeqs = manager.getFriendToAuthSeqList();
            Assert.Equal(3, authSeqs.Count);
            Assert.Contains("7", authSeqs.ToArray());
            Assert.Contains("1", authSeqs.ToArray());
            manager.ClearFriend();
            Assert.Equal(1, manager.FriendCount());
        }

        [Fact]
        public void SyncAddsAndRemovesOnTheServerButNeverTheOwnEntry()
        {
            GameServer server = Host.Start();
            server.addUser("auth-f1", "f1", "One", "");
            string f2AuthSeq = server.addUser("auth-f2", "f2", "Two", "");
            server.addUser("auth-f3", "f3", "Three", "");
            UserFriendsDataPacket packet = new UserFriendsDataPacket();
            packet.addFriend("f2");
            packet.addFriend("f3");
            // Before the sync the server lists f2, f3 and me itself, while the local list holds f1
            // and f2.
            packet.addFriend("me");
            Host.Send(packet);

            UserFriendManager manager = new UserFriendManager();
            manager.AddFriend("f1", "One", "");
            manager.AddFriend("f2", "Two", "");
            manager.Sync(Host.ME, OnResult);
            Host.Pump();
            // A whole sync reports a single success callback.
            Assert.Equal(new[] { (0, STEP.FRIEND_SUCCESS) }, results);
            Assert.Equal("me", manager.getMyInfo().LoginID);
            // f2 gets AuthSeq 3, since me and f1 were registered before it.
            Assert.Equal(f2AuthSeq, manager.getFriend("f2").AuthSeq);
            // Sync added f1 and removed f3 on the server but kept me, which is not in the local
            // list.
            Assert.Equal(new[] { "f1", "f2", "me" }, Host.ServerFriends());

            // Nothing left to change.
            manager.Sync(Host.ME, OnResult);
            Host.Pump();
            Assert.Equal(new[] { (0, STEP.FRIEND_SUCCESS), (0, STEP.FRIEND_SUCCESS) }, results);
        }

        [Fact]
        public void SyncOfAnUnknownUserFailsAtTheUserStep()
        {
            Host.Start();
            new UserFriendManager().Sync("nobody", OnResult);
            Host.Pump();
            // The server's unknown-user error comes back with the user step, as the only callback.
            Assert.Equal(new[] { (GameServer.ERROR_UNKNOWN_USER, STEP.FRIEND_USER) }, results);
        }
    }
}
