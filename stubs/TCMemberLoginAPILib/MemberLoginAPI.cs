// Stand-in for the member sign-in client MemberLoginAPI (TCMemberLoginAPILib). The sign-in
// service can't be had: this plain stand-in connects to the local core (TCoreSim), shares its
// topics and signs a member in with any member ID and password (Disconnect signs the member
// out); a signed-in member adds the trade accounts the core's book holds. It grants nothing:
// every entitlement it is asked about is absent and every permission has expired.
using System;
using System.Threading;
using TCoreSim;

namespace TCMemberLoginAPILib
{
    public delegate void _IMemberLoginAPIEvents_OnMemberStatusEventHandler(string MemberID, int Status);
    public delegate void _IMemberLoginAPIEvents_OnCommandMsgEventHandler(int MsgType, int MsgCode, string MsgString);
    public delegate void _IMemberLoginAPIEvents_OnSetTopicEventHandler(string strTopic, int lParam, string strParam, ref object pvParam);

    public class MemberLoginAPI
    {
        public event _IMemberLoginAPIEvents_OnMemberStatusEventHandler OnMemberStatus;
        public event _IMemberLoginAPIEvents_OnCommandMsgEventHandler OnCommandMsg;
        /// <summary>Topics the sign-in service pushes to the client; the stand-in pushes none.</summary>
        public event _IMemberLoginAPIEvents_OnSetTopicEventHandler OnSetTopic;

        /// <summary>The member signed in through this client; null when no one is.</summary>
        private string member;

        /// <summary>Connects to the core at the Host of TCoreSim.ini; -1 unless that is this machine.</summary>
        public int Connect(string host, string systemName) => TradeCore.HostIsLocal() ? 1 : -1;

        /// <summary>
        /// Ends the connection and with it the member's sign-in: a signed-in member gets the logout
        /// command message (type 2, code 0, the member ID) before the call returns.
        /// </summary>
        public void Disconnect()
        {
            if (member != null) OnCommandMsg?.Invoke(2, 0, member);
            member = null;
        }

        /// <summary>The core runs in this process: there is no core process to quit.</summary>
        public void CoreQuit() { }

        public int TopicPublish(string topic, int lParam, string strParam, ref object pvParam) => Topics.Publish(topic, lParam, strParam, ref pvParam);

        /// <summary>The same publish where the caller passes no answer slot (COM callers omit it).</summary>
        public int TopicPublish(string topic, int lParam, string strParam = "", object pvParam = null) => Topics.Publish(topic, lParam, strParam, ref pvParam);

        /// <summary>
        /// Member sign-in of the ID and password given (there is no member list to check them
        /// against): after the call returns the member gets the login command message (type 1,
        /// code 0, the member ID) and the signed-in status (1). An empty ID or password is refused
        /// (login, code -1) and -1 returned.
        /// </summary>
        public int Login(string memberID, string password, int loginType, bool forceLogin, bool onlyDataCore)
        {
            if (string.IsNullOrEmpty(memberID) || string.IsNullOrEmpty(password))
            {
                Replies.Send(SynchronizationContext.Current, () => OnCommandMsg?.Invoke(1, -1, "The member ID and password are required."));
                return -1;
            }
            member = memberID;
            Replies.Send(SynchronizationContext.Current, () =>
            {
                OnCommandMsg?.Invoke(1, 0, memberID);
                OnMemberStatus?.Invoke(memberID, 1);
            });
            return 0;
        }

        /// <summary>Takes a general service value the client sets; nothing reads it back.</summary>
        public int SetGeneralService(string name, string value) => 1;

        /// <summary>Entitlement queries (2, 3 and the rest) find nothing: result stays as given, "" for a read.</summary>
        public void DoSomething(int action, int param1, string param2, ref object result)
        {
            if (action == 3) result = "";
        }

        /// <summary>Every permission expired yesterday.</summary>
        public string GetPermissionExpire(int permissionId) => DateTime.Today.AddDays(-1).ToString("yyyy/MM/dd");

        /// <summary>Sends one password character to the service as two hex digits.</summary>
        public string IceEncode(sbyte value) => ((byte)value).ToString("X2");

        /// <summary>
        /// The signed-in member adds a trade account of the core's book (TCoreSim.ini's Account
        /// lines, which the core logs in); without a member, or for an account the book lacks, it
        /// is refused (-1).
        /// </summary>
        public int AddTradeAccount(string brokerID, string account, string password, int type = 0) =>
            member != null && TradeCore.FindAccount(brokerID + "-" + account) != null ? 1 : -1;
    }
}
