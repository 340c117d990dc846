using System;

namespace I4Framework
{
    /// <summary>A framework event: its status (the host's start steps, a failure) and its data.</summary>
    public class I4EventArgs : EventArgs
    {
        public Define.Status Status { get; }
        public object Data { get; }

        public I4EventArgs(Define.Status status, object data = null)
        {
            Status = status;
            Data = data;
        }
    }
}
