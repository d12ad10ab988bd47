namespace VirtualRouterClient
{
    /// <summary>
    /// State shared by the window and the file transfer threads.
    /// </summary>
    public static class Global
    {
        // The senders whose files are being received; the RX icon is lit while it is above 0.
        public static int iReceiveCount;
    }
}
