using System;

namespace SymeNix.SyncManager.MSMCommon.Utility
{
    /// <summary>
    /// Raised by DABase when opening the connection or running a command fails; Text keeps the
    /// connection string or the command text that failed.
    /// </summary>
    public class ThrownException : Exception
    {
        public String Text { get; private set; }

        public ThrownException(String Message, Exception InnerException) : base(Message, InnerException) { }

        public ThrownException(String Message, Exception InnerException, String Text) : base(Message, InnerException)
        {
            this.Text = Text;
        }
    }
}
