/*
 * Holds the CareTouch interface version constants, factories that build an event receiver or
 * sender over a given communicator and parser, and the event argument types that carry message
 * data and connection status changes. Both factories expose virtual Create methods, so a derived
 * factory can return different instances.
 */
using CareEvent.EventCommunication.Model;
using Zentevik.iX.Security;
using System;
using System.Net.Sockets;

namespace CareEvent.EventCommunication.Client
{
    public sealed class CareTouchInterfaceInfo
    {
        public const double PIC_4_2 = 7.2;
        public const double PIC_4_1 = 7.1;
        public const double PlessieInterfaceVersion = 7;

        public const double C0301InterfaceVersion = 6.1;
        public const double C03InterfaceVersion = 6;
        public const double C02InterfaceVersion = 5;
        public const double B02InterfaceVersion = 4;
        public const double B01InterfaceVersion = 3;
        public const string VendorName = "Zentevik.CareTouch";
        /// <summary>
        /// ClientVersion aliases PIC_4_2, so it evaluates to 7.2; pointing it at another constant
        /// changes the client version everywhere it is read.
        /// </summary>
        public const double ClientVersion = PIC_4_2;
    }

    public class CareTouchEventReceiverFactory
    {
        public virtual ICareTouchEventReceiver Create(IMobileTcpCommunicator communicator, EventInfoParser dataFormatter)
        {
            return new CareTouchEventReceiver(communicator, dataFormatter);
        }
    }

    public class CareTouchEventSenderFactory
    {
        public virtual CareTouchEventSender Create(IMobileTcpCommunicator communicator, EventInfoParser dataFormatter)
        {
            // Every sender built here gets false as its third constructor argument; a caller
            // needing another value must override Create.
            return new CareTouchEventSender(communicator, dataFormatter, false);
        }
    }

    public class MessageTypeAndDataArgs : EventArgs
    {
        public MessageTypeAndDataArgs(EventMessages messageType, byte[] messageData)
        {
            this.MessageType = messageType;
            this.MessageData = messageData;
        }

        public EventMessages MessageType { get; set; }

        public byte[] MessageData { get; set; }
    }

    public class ConnectionUpdateArgs : EventArgs
    {
        /// <summary>
        /// Only status is required; when the others are omitted the args carry
        /// ConnectionClosedByRemote and SocketError.SocketError, even for statuses that are not
        /// closures.
        /// </summary>
        public ConnectionUpdateArgs(ConnectionStatuses status, ConnectionCloseReasons reason = ConnectionCloseReasons.ConnectionClosedByRemote, SocketError socketError = SocketError.SocketError, string message = "")
        {
            this.Status = status;
            this.Reason = reason;
            this.SocketError = socketError;
            this.Message = message;
        }

        public ConnectionStatuses Status { get; set; }

        public ConnectionCloseReasons Reason { get; set; }

        public SocketError SocketError { get; set; }

        public string Message { get; set; }
    }
}
