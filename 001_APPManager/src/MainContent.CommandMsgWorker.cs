using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using I4Framework;

namespace APPManager
{
    public partial class MainContent : UserControl
    {
        /// <summary>
        /// Drains CommandMsgQueue (filled by memberAPI_OnCommandMsg) on its own thread and hands
        /// each message, in order, to MainContent on the UI thread. Resume wakes it for new messages.
        /// </summary>
        private class CommandMsgWorker
        {
            private readonly AutoResetEvent wake = new AutoResetEvent(false);
            private Thread thread;

            public void Start()
            {
                thread = new Thread(Run) { IsBackground = true, Name = "CommandMsgWorker" };
                thread.Start();
            }

            public void Resume() => wake.Set();

            private void Run()
            {
                while (!IsShutingDown)
                {
                    while (CommandMsgQueue.TryDequeue(out MemberAPICommandMsgStruct msg))
                    {
                        try
                        {
                            Application.Current?.Dispatcher.Invoke(new Action(() => self?.OnCommandMsg(msg.MsgType, msg.MsgCode, msg.MsgString)));
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(ex, (object)"CommandMsgWorker");
                        }
                    }
                    wake.WaitOne();
                }
            }
        }

        /// <summary>
        /// Drains TopicQueue (filled by memberAPI_OnSetTopic) on its own thread; the member topics
        /// are logged as they arrive, and none of them has a handler of MainContent's.
        /// </summary>
        private class TopicWorker
        {
            private readonly AutoResetEvent wake = new AutoResetEvent(false);

            public void Start() => new Thread(Run) { IsBackground = true, Name = "TopicWorker" }.Start();

            public void Resume() => wake.Set();

            private void Run()
            {
                while (!IsShutingDown)
                {
                    while (TopicQueue.TryDequeue(out MemberAPIOnSetTopicStruct topic))
                    {
                        Func.SystemLogger(Define.LogStatus.DEBUG, "TopicWorker", "[TopicWorker] " + topic.strTopic + " " + topic.lParam + " " + topic.strParam);
                    }
                    wake.WaitOne();
                }
            }
        }

        /// <summary>
        /// One member message: the login, logout, password and exit cases (HandleCommandMsg), then
        /// what follows a login (the login window gives way to the main window), a logout (the
        /// pages and windows reset) and a refused login: a blacklisted
        /// member (-268) is warned and the system closed (always with EnableBlackListProcess "2");
        /// other refusals show the login error and let the user log in again.
        /// </summary>
        private void OnCommandMsg(int MsgType, int MsgCode, string MsgString)
        {
            HandleCommandMsg(MsgType, MsgCode, MsgString);
            if (MsgType == Define.COMMAND_MSGTYPE_LOGIN && MsgCode == Define.COMMAND_MSGCODE_LOGIN_SUCCESS && login_id != "")
            {
                ShowMainWindow(showManager);
            }
            else if (MsgType == Define.COMMAND_MSGTYPE_LOGOUT)
            {
                ResetAfterLogout(MsgCode);
            }
            else if (MsgType == Define.COMMAND_MSGTYPE_LOGIN && MsgCode == -268)
            {
                ShowBlackListWarning(Func.GetAppGlobalPermanentData("EnableBlackListProcess", "1"), MsgString);
            }
            else if (MsgType == Define.COMMAND_MSGTYPE_LOGIN && MsgCode < 0)
            {
                Common.loginData.ErrMsg = MsgString;
                ShowLoginErrorDialog(MsgCode, MsgString);
                EnableLoginMenuItem();
            }
        }
    }
}
