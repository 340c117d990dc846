using System;

namespace Puzzle.Interfaces.Infrastructure
{
    /// <summary>
    /// Log of a module. The sender, where given, names the class that writes the line.
    /// </summary>
    public interface ICommonLogs
    {
        void Debug(string message);
        void Debug(object sender, string message);

        void Info(string message);

        void Warn(string message);

        void Error(string message);
        void Error(object sender, string message);
        void Error(object sender, Exception exception);

        void Fatal(string message);

        /// <summary>Marks where the log is written from (a module name or place).</summary>
        void RunAt(string place);
    }

    public enum CommonLogsTypeEnum
    {
        FILE = 0,
    }

    /// <summary>Hands out the program's logs; GetInstance() is the default (file) log.</summary>
    public interface ICommonLogsFactory
    {
        ICommonLogs GetInstance();

        ICommonLogs GetInstance(CommonLogsTypeEnum type);
    }
}
