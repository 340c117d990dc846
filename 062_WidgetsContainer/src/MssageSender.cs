using I4Framework;
using System.Diagnostics;
using System.IO;
using static I4Framework.Define;

namespace WidgetsContainer
{
    /// <summary>
    /// Starts what the container's menus ask for: another window of this program, an installed
    /// app (the host's I4_ExecApp message) or a MultiCharts program.
    /// </summary>
    internal static class MssageSender
    {
        /// <summary>
        /// "appid?WINTYPE=CHILD,StartArg=...,..." starts this program again with the part after '?'
        /// as its argument, plus this process's id, so the child closes with its parent; "appid,"
        /// goes ahead of it, so the child's start takes that app id as from the app manager's start.
        /// </summary>
        public static void StartChildWindow(string param)
        {
            int mark = param.IndexOf('?');
            string argument = (mark >= 0 ? param.Substring(mark + 1) : param) + ",PID=" + Process.GetCurrentProcess().Id;
            Process.Start(new ProcessStartInfo(Process.GetCurrentProcess().MainModule.FileName, (mark >= 0 ? param.Substring(0, mark) + ", " : "") + "\"" + argument + "\"") { UseShellExecute = false });
        }

        public static void ExecI4App(string appid)
        {
            Func.SendMessage(null, MessageType.App, appid, "I4_ExecApp");
        }

        /// <summary>"program,id": starts the program when it is there.</summary>
        public static void ExecMCApp(string param)
        {
            string program = param.Split(',')[0];
            if (File.Exists(program))
            {
                Process.Start(new ProcessStartInfo(program) { UseShellExecute = true, WorkingDirectory = Path.GetDirectoryName(program) });
            }
        }
    }
}
