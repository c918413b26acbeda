/*
 * Builds the communication manager for a host. The host name "demo", compared through
 * StringHelper.IsEqual, yields a demo manager; any other host gets the live manager, built with
 * the shared parser and the provider's server settings.
 */
using Zentevik.Platform;
using CareEvent.EventCommunication.Client;

namespace Zentevik.CareTouch.Business
{
    public class CareTouchCommunicationMgrFactory
    {
        public virtual ICommunicationMgr Create(string hostname, int port, bool attemptSslConnection)
        {
            if (StringHelper.IsEqual(hostname, "demo"))
            {
                return new CareTouchDemoCommunicationMgr(hostname, port);
            }
            return new global::CareEvent.EventCommunication.Client.CareTouchCommunicationMgr(hostname, port, attemptSslConnection, Singleton.Parser, CareTouchProvider.Instance.GetServerSettings());
        }
    }
}
