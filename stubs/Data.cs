// Stand-in for the Aunp client SDK's Aunp.Data: only the members that AunpEx calls.
namespace Aunp.Data
{
    public class BaseItem
    {
        private int type;
        private int id;
        private long count;
        private int attr;

        public BaseItem(int type, int id)
        {
            this.type = type;
            this.id = id;
        }

        public BaseItem(BaseItem item)
        {
            type = item.type;
            id = item.id;
            count = item.count;
            attr = item.attr;
        }

        public int getType() { return type; }
        public int getId() { return id; }
        public long getCount() { return count; }
        public void setCount(long count) { this.count = count; }
        public void setAttr(int attr) { this.attr = attr; }
    }

    /// <summary>
    /// One entry of an "itemsdata" reply: the item's count after the operation.
    /// </summary>
    public class ItemResult
    {
        private int id;
        private long count;

        internal ItemResult(int id, long count)
        {
            this.id = id;
            this.count = count;
        }

        public int getId() { return id; }
        public long getCount() { return count; }
    }

    /// <summary>
    /// One entry of an "itemsinfo" reply.
    /// </summary>
    public class ItemInfo : ItemResult
    {
        private int attr;
        private string regtime;

        internal ItemInfo(int id, long count, int attr, string regtime) : base(id, count)
        {
            this.attr = attr;
            this.regtime = regtime;
        }

        public int getAttr() { return attr; }
        public string getRegtime() { return regtime; }
    }

    public class UserFriend
    {
        private string loginid;
        private string authseq;

        internal UserFriend(string loginid, string authseq)
        {
            this.loginid = loginid;
            this.authseq = authseq;
        }

        public string getLoginid() { return loginid; }
        public string getAuthseq() { return authseq; }
    }

    public class UserInfo : UserFriend
    {
        private string nickname;
        private string imgurl;

        internal UserInfo(string loginid, string authseq, string nickname, string imgurl)
            : base(loginid, authseq)
        {
            this.nickname = nickname;
            this.imgurl = imgurl;
        }

        public string getNickname() { return nickname; }
        public string getImgurl() { return imgurl; }
    }
}
