/*
 * Keeps a local friend list keyed by login ID and brings the server's list in line with it. Sync
 * stores the auth ID and callback, then asks for the user's own info. That reply fills mMyInfo and
 * asks for the server friend list. The friend-list reply is compared with the local list: local
 * friends missing on the server go out in one add request, and server friends missing locally go
 * out in one remove request. Every reply returns through onCallbackResult, which reports a failure
 * or the final success through the callback with a STEP value.
 */
using System;
using System.Collections;
using Aunp;
using Aunp.Base;
using Aunp.Data;
using Aunp.Packet;
using Aunp.Utils;

namespace AunpEx.User
{
    public class UserFriendManager
    {

        /// <summary>
        /// Stage passed to the callback: either the stage that failed, or FRIEND_SUCCESS once every
        /// update request has been answered.
        /// </summary>
        public enum STEP
        {
            FRIEND_USER,
            FRIEND_INFO,
            FRIEND_ADD,
            FRIEND_REMOVE,
            FRIEND_SUCCESS
        }
        public delegate void onUserFriendManageResult(int error, STEP step);
        /// <summary>
        /// Number of add or remove requests still waiting for a reply; FRIEND_SUCCESS fires when it
        /// reaches 0. The first error reported sets it to 0, so later replies of that sync stay
        /// silent.
        /// </summary>
        private int mPacketCount;
        /// <summary>
        /// The signed-in user's own record. It is counted and listed with friends but is never
        /// stored in mFriend.
        /// </summary>
        private BaseUser mMyInfo;

        /// <summary>
        /// Local friends keyed by LoginID.
        /// </summary>
        private Hashtable mFriend;
        /// <summary>
        /// Server friends keyed by login ID, rebuilt from each friend-list reply. netUpdate removes
        /// the matched entries, so afterwards it holds only the entries to remove.
        /// </summary>
        private Hashtable mServerFriend;
        private string mAuthID;

        /// <summary>
        /// Set by Sync, which replaces any earlier callback.
        /// </summary>
        private event onUserFriendManageResult mCallbackResult;

        public UserFriendManager()
        {
            mFriend = new Hashtable();
        }

        public void ClearFriend()
        {
            mFriend.Clear();
        }

        public int FriendCount()
        {
            int friendCount = mFriend.Count;
            if (mMyInfo != null)
            {
                friendCount++;
            }
            return friendCount;
        }

        public bool AddFriend(string loginid, string nickname, string imgurl)
        {
            BaseUser user = new BaseUser();
            user.LoginID = loginid;
            user.NickName = nickname;
            user.ImgUrl = imgurl;
            return AddFriend(user);
        }



        /// <summary>
        /// Returns false for null, an empty LoginID or an ID already present; otherwise stores the
        /// given object itself.
        /// </summary>
        public bool AddFriend(BaseUser friend)
        {
            if (friend == null)
            {
                return false;
            }

            if (string.IsNullOrEmpty(friend.LoginID))
            {
                return false;
            }

            if (mFriend.ContainsKey(friend.LoginID))
            {
                return false;
            }

            mFriend.Add(friend.LoginID, friend);

            return true;
        }

        public BaseUser getMyInfo()
        {
            return mMyInfo;
        }

        public void setMyInfo(BaseUser user)
        {
            this.mMyInfo = user;
        }


        public BaseUser getFriend(string loginid)
        {
            if (!mFriend.ContainsKey(loginid))
            {
                return null;
            }

            return (BaseUser)mFriend[loginid];
        }


        /// <summary>
        /// netUpdate sets AuthSeq only on friends matched on the server, so the others keep
        /// whatever was set before, possibly null. The user's own entry comes last.
        /// </summary>
        public ArrayList getFriendToAuthSeqList()
        {
            ArrayList list = new ArrayList();
            IDictionaryEnumerator enu = mFriend.GetEnumerator();
            while (enu.MoveNext())
            {
                BaseUser it = (BaseUser)enu.Value;
                list.Add(it.AuthSeq);
            }

            if (mMyInfo != null)
            {
                list.Add(mMyInfo.AuthSeq);
            }
            return list;
        }

        public ArrayList getFriends()
        {
            ArrayList list = new ArrayList();
            IDictionaryEnumerator enu = mFriend.GetEnumerator();
            while (enu.MoveNext())
            {
                list.Add(enu.Value);
            }

            if (mMyInfo != null)
            {
                list.Add(mMyInfo);
            }
            return list;
        }

        public void onCallbackResult(BasePacket packet)
        {
            // Errors are logged for every reply type, then handled per type below.
            if (packet.getError() != 0)
            {
                Log.d("UserFriendManager CALLBACK ERROR", Util.parseString(packet.getError()));
            }
            if (packet.getElementName().Equals("userfriendsinfo"))
            {
                if (packet.getError() != 0)
                {
                    if (mCallbackResult != null)
                    {
                        mCallbackResult(packet.getError(), STEP.FRIEND_INFO);
                    }

                    return;
                }
                UserFriendsInfoPacket infoPacket = (UserFriendsInfoPacket)packet;
                mServerFriend = new Hashtable();
                for (int i = 0; i < infoPacket.getItemCount(); i++)
                {
                    UserFriend friend = infoPacket.getResult(i);
                    mServerFriend.Add(friend.getLoginid(), friend);
                }

                // mPacketCount becomes the number of update requests sent, from 0 to 2. When none
                // are needed, success is reported at once.
                mPacketCount = netUpdate();

                if (mPacketCount == 0)
                {
                    if (mCallbackResult != null)
                    {
                        mCallbackResult(0, STEP.FRIEND_SUCCESS);
                    }
                }

            }
            else if (packet.getElementName().Equals("userinfo"))
            {
                if (packet.getError() != 0)
                {
                    if (mCallbackResult != null)
                    {
                        mCallbackResult(packet.getError(), STEP.FRIEND_USER);
                    }

                    return;
                }

                UserInfoPacket userPacket = packet as UserInfoPacket;

                // An existing record is updated in place, so references handed out earlier see the
                // new values.
                if (mMyInfo == null)
                {
                    mMyInfo = new BaseUser();
                }
                // Only the first result is read, matching the single addMy entry in the request.
                UserInfo info = userPacket.getResult(0);

                mMyInfo.AuthSeq = info.getAuthseq();
                mMyInfo.LoginID = info.getLoginid();
                mMyInfo.ImgUrl = info.getImgurl();
                mMyInfo.NickName = info.getNickname();

                // The friend-list request is sent only after the own info has arrived, because
                // netUpdate needs mMyInfo.LoginID.
                getUserFriendsInfo();
            }
            else
            {
                // All other replies are update results. Their tag, set by AddFriendUpdate or
                // RemoveFriendUpdate, is 0 for add and 1 for remove.
                int state = Util.parseInt(packet.getTag());
                if (state == 0)
                {
                    if (packet.getError() != 0)
                    {
                        if (mCallbackResult != null && mPacketCount > 0)
                        {
                            mCallbackResult(packet.getError(), STEP.FRIEND_ADD);
                        }
                        mPacketCount = 0;
                        return;
                    }

                }
                else
                {
                    if (packet.getError() != 0)
                    {
                        if (mCallbackResult != null && mPacketCount > 0)
                        {
                            mCallbackResult(packet.getError(), STEP.FRIEND_REMOVE);
                        }
                        mPacketCount = 0;
                        return;
                    }

                }

                // Each successful reply counts down, so when the add and the remove both succeed
                // the count reaches 0 and success fires once. A success arriving after an error
                // moves the count to -1, so no success fires.
                mPacketCount--;
                if (mPacketCount == 0)
                {
                    if (mCallbackResult != null)
                    {
                        mCallbackResult(0, STEP.FRIEND_SUCCESS);
                    }
                }
            }
        }

        /// <summary>
        /// Fill the local list with AddFriend before calling, since netUpdate compares it with the
        /// server once the friend list arrives.
        /// </summary>
        public void Sync(string authid, onUserFriendManageResult result)
        {
            this.mAuthID = authid;

            this.mCallbackResult = result;

            getUserInfo();
        }

        private void getUserFriendsInfo()
        {
            UserFriendsInfoPacket packet = new UserFriendsInfoPacket();
            packet.setmCallbackResult(this.onCallbackResult);
            packet.setAuthId(mAuthID);
            packet.setCategory(0);
            AunpManager.Instance().addRequest(packet);
        }

        private void getUserInfo()
        {
            UserInfoPacket packet = new UserInfoPacket();
            packet.setAuthId(mAuthID);
            packet.setmCallbackResult(this.onCallbackResult);
            packet.addMy();
            AunpManager.Instance().addRequest(packet);
        }

        /// <summary>
        /// Sends all given login IDs in one request with category 0 and tag 0, so the reply is read
        /// as an add result.
        /// </summary>
        private void AddFriendUpdate(ArrayList list)
        {
            UserFriendsDataPacket packet = new UserFriendsDataPacket();
            packet.setmCallbackResult(this.onCallbackResult);
            packet.setAuthId(mAuthID);
            for (int i = 0; i < list.Count; i++)
            {
                BaseUser user = (BaseUser)list[i];
                packet.addFriend(user.LoginID);
                Log.d("AddFriendUpdate", user.LoginID);
            }
            packet.setCategory(0);
            packet.setTag(Util.parseString(0));
            AunpManager.Instance().addRequest(packet);
        }

        /// <summary>
        /// Sends every remaining server login ID in one request with category 1 and tag 1, so the
        /// reply is read as a remove result.
        /// </summary>
        private void RemoveFriendUpdate(Hashtable list)
        {
            UserFriendsDataPacket packet = new UserFriendsDataPacket();
            packet.setmCallbackResult(this.onCallbackResult);
            packet.setAuthId(mAuthID);
            IDictionaryEnumerator enu = list.GetEnumerator();
            while (enu.MoveNext())
            {
                Log.d("RemoveFriendUpdate", enu.Key.ToString());
                packet.addFriend(Util.parseString(enu.Key));
            }
            packet.setCategory(1);
            packet.setTag(Util.parseString(1));
            AunpManager.Instance().addRequest(packet);
        }

        /// <summary>
        /// A match copies the server AuthSeq onto the local record and drops the entry from
        /// mServerFriend, while a local-only friend goes to the add list. The own login ID is also
        /// dropped, so it is never sent for removal. For example, local {a,b} against server
        /// {b,c,own} sends add {a} and remove {c} and returns 2.
        /// </summary>
        private int netUpdate()
        {
            int callCount = 0;
            ArrayList addList = new ArrayList();
            IDictionaryEnumerator enu = mFriend.GetEnumerator();
            while (enu.MoveNext())
            {
                if (mServerFriend.ContainsKey(enu.Key))
                {
                    UserFriend friend = (UserFriend)mServerFriend[enu.Key];
                    ((BaseUser)enu.Value).AuthSeq = friend.getAuthseq();
                    mServerFriend.Remove(enu.Key);
                }
                else
                {
                    addList.Add(enu.Value);
                }
            }
            mServerFriend.Remove(mMyInfo.LoginID);


            if (addList.Count > 0)
            {
                callCount++;
                AddFriendUpdate(addList);

            }

            if (mServerFriend.Count > 0)
            {
                callCount++;
                RemoveFriendUpdate(mServerFriend);
            }
            return callCount;
        }

    }
}
