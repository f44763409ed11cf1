namespace xde.client
{
    /// <summary>
    /// Return codes of the server operations (an int): 0 on success, -1 when the operation
    /// failed.
    /// </summary>
    public enum XC_RetType
    {
        XC_SUCCESS = 0,
        XC_CLIENT_ERROR = -1
    }
}
