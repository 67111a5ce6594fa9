using System;

namespace RemoteAssistance
{
    /// <summary>
    /// Body of ra/postRAUser: the status of this user and its client id on the notification server.
    /// </summary>
    [Serializable]
    public class UserStatusPost
    {
        public string productID;
        public string user;
        public string company;
        public string role;
        public string status;
        public string clientID;
    }

    /// <summary>
    /// A user of ra/getAvailableRAUsers, with the status it posted.
    /// </summary>
    [Serializable]
    public class RemoteUser
    {
        public UserStatusPost value;
    }

    [Serializable]
    public class UsersList
    {
        public RemoteUser[] Users;
    }
}
