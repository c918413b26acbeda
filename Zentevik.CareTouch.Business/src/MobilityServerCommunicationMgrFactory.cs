/*
 * Chooses a mobility server manager by host name: "mcgdemo" gives the demo manager, which keeps
 * only the username and password, while any other host gets a live manager built from every
 * argument.
 */
using Zentevik.Platform;

namespace Zentevik.CareTouch.Business
{
    public class MobilityServerCommunicationMgrFactory
    {
        public virtual MobilityServerCommunicationMgr Create(string hostname, int port, string username, string password, bool attemptSslConnection)
        {
            if (StringHelper.IsEqual(hostname, "mcgdemo"))
            {
                return new MobilityServerDemoCommunicationMgr(username, password);
            }
            return new MobilityServerLiveCommunicationMgr(hostname, port, username, password, attemptSslConnection);
        }
    }
}
