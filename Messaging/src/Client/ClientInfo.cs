namespace Messaging.Client
{
    /// <summary>
    /// Who is at the other end of a connection. A client sends its own as the first frame after
    /// connecting; the server side keeps it on that connection.
    /// </summary>
    public class ClientInfo
    {
        public string LocationID { get; set; }

        public string ClientVersion { get; set; }

        public string LocationType { get; set; }

        public string ComputerDescription { get; set; }

        public string MessageFormat { get; set; }

        public ClientInfo(string pLocationID, string pClientVersion, string pLocationType, string pComputerDescription, string pMessageFormat)
        {
            LocationID = pLocationID;
            ClientVersion = pClientVersion;
            LocationType = pLocationType;
            ComputerDescription = pComputerDescription;
            MessageFormat = pMessageFormat;
        }

        public override string ToString()
        {
            return "LocationID: [" + LocationID + "] - ClientVersion: [" + ClientVersion + "] - LocationType: [" + LocationType + "] - Computer: [" + ComputerDescription + "]";
        }
    }
}
