/*
 * Holds one user's login ID, auth sequence, nickname and image URL as plain settable properties
 * with no checks; UserFriendManager keys friends by LoginID and reads AuthSeq.
 */
namespace AunpEx.User
{
    public class BaseUser
    {

        private string mLoginID;
        private string mAuthSeq;
        private string mNickName;
        private string mImgUrl;

        public string LoginID
        {
            get { return mLoginID; }
            set { mLoginID = value; }
        }

        public string AuthSeq
        {
            get { return mAuthSeq; }
            set { mAuthSeq = value; }
        }

        public string NickName
        {
            get { return mNickName; }
            set { mNickName = value; }
        }

        public string ImgUrl
        {
            get { return mImgUrl; }
            set { mImgUrl = value; }
        }

        public BaseUser()
        { }
    }
}
