// Stand-in for the game server, in process and in memory. It is not part of the Aunp client SDK:
// the host registers users on it and starts AunpManager with it, and it answers each request from
// the state that it keeps.
using System;
using System.Collections.Generic;
using System.Globalization;
using Aunp.Base;
using Aunp.Data;
using Aunp.Packet;
using Aunp.Utils;

namespace Aunp.Server
{
    public class GameServer
    {
        public const int ERROR_UNKNOWN_USER = 1;

        private class User
        {
            public string loginId, authSeq, nickname, imgUrl;
            public HashSet<string> friends = new HashSet<string>();
            public Dictionary<int, Item> items = new Dictionary<int, Item>();
        }

        private class Item
        {
            public long count;
            public int attr;
            public string regtime;
        }

        /// <summary>
        /// Keyed by authId.
        /// </summary>
        private Dictionary<string, User> users = new Dictionary<string, User>();

        /// <summary>
        /// Registers a user and returns the authSeq that it gets.
        /// </summary>
        public string addUser(string authId, string loginId, string nickname, string imgUrl)
        {
            User user = new User { loginId = loginId, nickname = nickname, imgUrl = imgUrl };
            user.authSeq = Util.parseString(users.Count + 1);
            users[authId] = user;
            return user.authSeq;
        }

        private User findLogin(string loginId)
        {
            foreach (User user in users.Values)
            {
                if (user.loginId == loginId)
                {
                    return user;
                }
            }
            return null;
        }

        internal void answer(BasePacket packet)
        {
            User user;
            if (packet.authId == null || !users.TryGetValue(packet.authId, out user))
            {
                packet.error = ERROR_UNKNOWN_USER;
                return;
            }
            string now = DateTime.Now.ToString(TimeUtils.SERVER_TIME_FORMAT, CultureInfo.InvariantCulture);

            switch (packet)
            {
                case UserInfoPacket info:
                    if (info.my)
                    {
                        info.results.Add(new UserInfo(user.loginId, user.authSeq, user.nickname, user.imgUrl));
                    }
                    break;
                case UserFriendsInfoPacket friendsInfo:
                    foreach (string loginId in user.friends)
                    {
                        User friend = findLogin(loginId);
                        friendsInfo.results.Add(new UserFriend(loginId, friend == null ? "" : friend.authSeq));
                    }
                    break;
                case UserFriendsDataPacket friendsData:
                    foreach (string loginId in friendsData.loginIds)
                    {
                        if (friendsData.category == 0)
                        {
                            user.friends.Add(loginId);
                        }
                        else
                        {
                            user.friends.Remove(loginId);
                        }
                    }
                    break;
                case ItemsInfoPacket itemsInfo:
                    foreach (int id in itemsInfo.ids)
                    {
                        Item item;
                        if (user.items.TryGetValue(id, out item))
                        {
                            itemsInfo.results.Add(new ItemInfo(id, item.count, item.attr, item.regtime));
                        }
                    }
                    itemsInfo.time = now;
                    break;
                case ItemsDataPacket itemsData:
                    foreach (var entry in itemsData.items)
                    {
                        Item item;
                        if (!user.items.TryGetValue(entry.id, out item))
                        {
                            item = user.items[entry.id] = new Item();
                        }
                        // oper 0 sets the count, 1 adds to it and 2 subtracts from it.
                        item.count = entry.oper == 0 ? entry.count
                            : entry.oper == 1 ? item.count + entry.count : item.count - entry.count;
                        item.attr = entry.attr;
                        item.regtime = now;
                        itemsData.results.Add(new ItemResult(entry.id, item.count));
                    }
                    break;
            }
        }
    }
}
