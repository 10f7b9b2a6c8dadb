namespace Messaging.Response
{
    /// <summary>
    /// Coarse status of a reply; OK has the value of ResponseCode.OK, so a ResponseCode cast to
    /// this type compares by number.
    /// </summary>
    public enum StatusResponse
    {
        OK = 200,
        Error = 500
    }
}
