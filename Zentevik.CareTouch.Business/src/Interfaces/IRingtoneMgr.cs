using System;
using CareEvent.EventCommunication.Model;

namespace Zentevik.CareTouch.Business
{
    /// <summary>
    /// Plays the ringtones of events and the connection sounds on the platform.
    /// </summary>
    public interface IRingtoneMgr
    {
        void EnqueueRingtone(EventInfo eventInfo);

        void StopRingtone(Guid eventId);

        void PlayDisconnectSound();

        void PlaySyncedDataSound();

        void DeleteAllCustomRingtones();
    }
}
