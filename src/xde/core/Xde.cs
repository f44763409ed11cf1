namespace xde.core
{
    /// <summary>
    /// Send flags of the frames of a ZMQ message: SNDMORE when more frames of the message follow,
    /// NOMOREDATA on the last one.
    /// </summary>
    public static class Xde
    {
        public const int SNDMORE = ZMQ.Socket.SNDMORE;
        public const int NOMOREDATA = 0;
    }
}
