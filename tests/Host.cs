/*
 * Starts a fresh server with one user under ME, hands it to the shared AunpManager and drives that
 * manager on demand. Send stamps a packet with ME and pumps at once, so its reply is ready when
 * Send returns; ServerCount and ServerFriends use it to read the server's item and friend state.
 */
using System.Collections.Generic;
using Aunp;
using Aunp.Base;
using Aunp.Packet;
using Aunp.Server;

// The tests share the AunpManager singleton.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace AunpEx.Tests
{
    /// <summary>
    /// Does the host's part: starts the stand-ins and pumps the manager. The server's state is read
    /// back through the SDK's own packets.
    /// </summary>
    static class Host
    {
        public const string ME = "auth-me";

        /// <summary>
        /// The earlier server and its state are dropped, and requests left in the queue are
        /// discarded.
        /// </summary>
        public static GameServer Start()
        {
            GameServer server = new GameServer();
            server.addUser(ME, "me", "Me", "me.png");
            AunpManager.Instance().start(server);
            return server;
        }

        public static void Pump()
        {
            AunpManager.Instance().update();
        }

        public static void Send(BasePacket packet)
        {
            packet.setAuthId(ME);
            AunpManager.Instance().addRequest(packet);
            Pump();
        }

        public static long ServerCount(int id)
        {
            ItemsInfoPacket packet = new ItemsInfoPacket();
            packet.addValue(id);
            Send(packet);
            // -1 means no record: the server lists only items it holds.
            return packet.getItemCount() == 0 ? -1 : packet.getResult(0).getCount();
        }

        public static List<string> ServerFriends()
        {
            UserFriendsInfoPacket packet = new UserFriendsInfoPacket();
            Send(packet);
            List<string> friends = new List<string>();
            for (int i = 0; i < packet.getItemCount(); i++)
            {
                friends.Add(packet.getResult(i).getLoginid());
            }
            // The server keeps friends in a set with no fixed order, so the list is sorted for
            // comparison.
            friends.Sort();
            return friends;
        }
    }
}
