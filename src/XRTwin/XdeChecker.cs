/*
 * Wraps the physics server's client-connected flag. IsXdeProcessReady only reports the flag.
 * ValidateXDEProcess also shows a warning dialog carrying the caller's message when no client is
 * connected, and then returns false.
 */
using Interact.Server;

namespace XRTwin
{
public class XdeChecker
{
    private readonly XRApplication m_application;
    private readonly XdeServer m_xdeServer;
    
    public XdeChecker(XRApplication p_application, XdeServer p_xdeServer) 
    {
        m_application = p_application;
        m_xdeServer = p_xdeServer;
    }
    public bool ValidateXDEProcess(string p_message) 
    {
        if (!m_xdeServer.IsClientConnected) 
        {
            XRTwin.Data.WarningManager.CreateWarningDialog(m_application,
                m_application.IconLibrary.FetchDialog("warning").icon,
                "Failed !",
                p_message,
                "The physics server is not responding. \n Please restart XRTwin or contact support@vendor.example.");
            return false;
        }
        return true;
    }

    public bool IsXdeProcessReady()
    {
        return m_xdeServer.IsClientConnected;
    }
}
}
