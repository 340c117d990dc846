// Stand-in for the member sign-in client MemberLoginAPI (TCMemberLoginAPILib). The sign-in
// service can't be had: this plain stand-in connects to the local core (TCoreSim), shares its
// topics, but signs no one in (so adds no trade account) and grants nothing: every
// entitlement it is asked about is absent and every permission has expired.
using System;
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

        /// <summary>Connects to the core at the Host of TCoreSim.ini; -1 unless that is this machine.</summary>
        public int Connect(string host, string systemName) => TradeCore.HostIsLocal() ? 1 : -1;

        public void Disconnect() { }

        /// <summary>The core runs in this process: there is no core process to quit.</summary>
        public void CoreQuit() { }

        public int TopicPublish(string topic, int lParam, string strParam, ref object pvParam) => Topics.Publish(topic, lParam, strParam, ref pvParam);

        /// <summary>The same publish where the caller passes no answer slot (COM callers omit it).</summary>
        public int TopicPublish(string topic, int lParam, string strParam = "", object pvParam = null) => Topics.Publish(topic, lParam, strParam, ref pvParam);

        /// <summary>
        /// Member sign-in: the service isn't here, so every login is refused (command message
        /// login, code -1) after the call returns, and -1 is returned.
        /// </summary>
        public int Login(string memberID, string password, int loginType, bool forceLogin, bool onlyDataCore)
        {
            System.Threading.Tasks.Task.Run(() => OnCommandMsg?.Invoke(1, -1, "The sign-in service is not available."));
            return -1;
        }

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

        /// <summary>Adding a trade account goes through the signed-in member: no one is signed in, so it is refused.</summary>
        public int AddTradeAccount(string brokerID, string account, string password, int type = 0) => -1;
    }
}
