namespace Messaging.Event.EventArgs
{
    /// <summary>
    /// Event data naming what the message concerns.
    /// </summary>
    public class MessageEventArgs : System.EventArgs
    {
        public string Name { get; private set; }

        public MessageEventArgs(string pName)
        {
            Name = pName;
        }
    }
}
