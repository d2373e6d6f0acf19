// Stand-in for the Aunp client SDK's packets (Aunp.Base, Aunp.Packet): only the members that
// AunpEx calls. The request fields and the reply fields are filled in by the game server stand-in.
using System.Collections.Generic;
using Aunp.Data;

namespace Aunp.Base
{
    public delegate void CallbackResult(BasePacket packet);

    public abstract class BasePacket
    {
        private string elementName;
        private string tag;
        private CallbackResult callbackResult;
        internal string authId;
        internal int category;
        internal int error;

        protected BasePacket(string elementName)
        {
            this.elementName = elementName;
        }

        public int getError() { return error; }
        public string getElementName() { return elementName; }
        public string getTag() { return tag; }
        public void setTag(string tag) { this.tag = tag; }
        public void setAuthId(string authId) { this.authId = authId; }
        public void setCategory(int category) { this.category = category; }
        public void setmCallbackResult(CallbackResult callback) { callbackResult = callback; }

        internal void onResult()
        {
            if (callbackResult != null)
            {
                callbackResult(this);
            }
        }
    }
}

namespace Aunp.Packet
{
    using Aunp.Base;

    /// <summary>
    /// A packet whose reply is a list of entries.
    /// </summary>
    public abstract class ResultPacket<T> : BasePacket
    {
        internal List<T> results = new List<T>();

        protected ResultPacket(string elementName) : base(elementName) { }

        public int getItemCount() { return results.Count; }
        public T getResult(int index) { return results[index]; }
    }

    public class ItemsInfoPacket : ResultPacket<ItemInfo>
    {
        internal List<int> ids = new List<int>();
        internal string time;

        public ItemsInfoPacket() : base("itemsinfo") { }

        public void addValue(int id) { ids.Add(id); }
        public string getTime() { return time; }
    }

    public class ItemsDataPacket : ResultPacket<ItemResult>
    {
        internal List<(int oper, int type, int id, int attr, long count)> items =
            new List<(int oper, int type, int id, int attr, long count)>();

        public ItemsDataPacket() : base("itemsdata") { }

        /// <summary>
        /// oper: 0 sets the count, 1 adds to it, 2 subtracts from it.
        /// </summary>
        public void addItem(int oper, int type, int id, int attr, long count)
        {
            items.Add((oper, type, id, attr, count));
        }
    }

    public class UserInfoPacket : ResultPacket<UserInfo>
    {
        internal bool my;

        public UserInfoPacket() : base("userinfo") { }

        public void addMy() { my = true; }
    }

    public class UserFriendsInfoPacket : ResultPacket<UserFriend>
    {
        public UserFriendsInfoPacket() : base("userfriendsinfo") { }
    }

    /// <summary>
    /// Category 0 adds the friends, 1 removes them.
    /// </summary>
    public class UserFriendsDataPacket : BasePacket
    {
        internal List<string> loginIds = new List<string>();

        public UserFriendsDataPacket() : base("userfriendsdata") { }

        public void addFriend(string loginid) { loginIds.Add(loginid); }
    }
}
