/*
 * Wraps a mobile device response so it can be raised as event data; it is set once, in the
 * constructor.
 */
using System;
using Zentevik.CareEvent.DeviceCommunication;

namespace Zentevik.CareTouch.Business
{
   public class DeviceResponseEventArgs : EventArgs
   {
      private readonly IMobileDeviceResponse _response;

      public DeviceResponseEventArgs(IMobileDeviceResponse response)
      {
         _response = response;
      }

      public IMobileDeviceResponse DeviceResponse => _response;
    }
}
