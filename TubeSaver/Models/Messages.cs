namespace TubeSaver.Models
{
    /// <summary>
    /// Sent by the new-task dialog with the task to add; null when the dialog closed.
    /// </summary>
    public class RetrievedVideoInfoMessage
    {
        public RetrievedVideoInfoMessage(DownloadRecord record, AuthenticationData authenticationData)
        {
            Record = record;
            AuthenticationData = authenticationData;
        }

        public DownloadRecord Record { get; private set; }

        public AuthenticationData AuthenticationData { get; private set; }
    }

    public class DownloadTaskCompletedMessage
    {
        public DownloadTaskCompletedMessage(DownloadRecord record)
        {
            Record = record;
        }

        public DownloadRecord Record { get; private set; }
    }

    /// <summary>
    /// A tip the main window shows to the user.
    /// </summary>
    public class PopupTipMessage
    {
        public PopupTipMessage(string tip)
        {
            Tip = tip;
        }

        public string Tip { get; private set; }
    }
}
