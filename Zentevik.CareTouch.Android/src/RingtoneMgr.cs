/*
 * Plays alert ringtones for queued care events one at a time on Android, with vibration, and
 * manages the custom ringtone files stored on the device. Events are queued by id, and a single
 * worker chain (ProcessRingtones) takes them off the front in insertion order. When the sound is
 * audible, the media player plays the tone and its Completion or Error callback schedules the next
 * run. When the stream is muted, the worker vibrates, sleeps and calls itself again instead.
 * Stopping an event, pressing volume down and disposal all act under one lock on the queue, the
 * current event id and the muted-wait flag. The static members keep files in the app's Ringtones
 * folder in step with the database and the server's list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Media;
using Android.OS;

using Java.IO;

using Plugin.CurrentActivity;

using Zentevik.CareTouch.Business;
using Zentevik.CareTouch.InfoObjects;
using Zentevik.iX.DependencyInjection;
using Zentevik.Platform;
using Zentevik.Platform.Android;

using CareEvent.EventCommunication.Model;
using IXLogLevel = CareEvent.EventCommunication.Model.EventLogSeverities;
using AudioStream = Android.Media.Stream;

namespace Zentevik.CareTouch.Android
{
    /// <summary>
    /// Ringtone manager on the Android platform.
    /// </summary>
    public class RingtoneMgr : IRingtoneMgr, IComponentResolvable, IDisposable
    {
        #region Constants

        /// <summary>
        /// Name.
        /// </summary>
        private const string m_Name = "RingtoneMgr";

        /// <summary>
        /// Minimum delay between vibrations.
        /// </summary>
        private const int m_MinDelayBetweenVibrations = 500;

        /// <summary>
        /// Ringtone folder.
        /// </summary>
        private const string m_RingtoneFolder = "Ringtones";

        /// <summary>
        /// Default ringtone asset.
        /// </summary>
        private const string m_DefaultRingtoneAsset = m_RingtoneFolder + "/" + "Radar (Short).mp3";

        /// <summary>
        /// On call ringtone asset.
        /// </summary>
        private const string m_OnCallRingtoneAsset = m_RingtoneFolder + "/" + "Pulse.mp3";

        /// <summary>
        /// Ringtone file extension.
        /// </summary>
        private const string m_RingtoneFileExtension = ".mp3";

        #endregion

        #region Fields

        /// <summary>
        /// Event info queue.
        /// </summary>
        private readonly OrderedDictionary<Guid, EventInfo> m_EventInfoQueue = new OrderedDictionary<Guid, EventInfo>();

        /// <summary>
        /// Context.
        /// </summary>
        private Context m_Context;

        /// <summary>
        /// Media player.
        /// </summary>
        private readonly MediaPlayer m_MediaPlayer;

        /// <summary>
        /// Volume key observer.
        /// </summary>
        private readonly SettingsContentObserver m_VolumeKeyObserver;

        /// <summary>
        /// Audio manager.
        /// </summary>
        private readonly AudioManager m_AudioMgr;

        /// <summary>
        /// Vibrator.
        /// </summary>
        private readonly Vibrator m_Vibrator;

        /// <summary>
        /// Custom ringtone directory.
        /// </summary>
        private readonly Java.IO.File m_CustomRingtoneDirectory;

        /// <summary>
        /// Current event id.
        /// </summary>
        private Guid m_CurrentEventId = Guid.Empty;

        /// <summary>
        /// Log manager.
        /// </summary>
        private readonly LogMgr m_LogMgr = LogMgr.Instance;

        /// <summary>
        /// Whether it is processing ringtones.
        /// </summary>
        private bool m_IsProcessing;

        /// <summary>
        /// Application state.
        /// </summary>
        private readonly ApplicationState m_AppState = ApplicationState.Instance;

#pragma warning disable FAIL005 // Fix the field naming to be consistent
        /// <summary>
        /// Audio stream.
        /// </summary>
        private readonly AudioStream m_AudioStream = AudioStream.Ring;
#pragma warning restore FAIL005 // Fix the field naming to be consistent

        /// <summary>
        /// Whether the worker is sleeping in muted mode and will advance the queue itself.
        /// </summary>
        private bool m_IsWaitingMuted;

        /// <summary>
        /// Whether the instance is disposed.
        /// </summary>
        private bool m_IsDisposed;

        /// <summary>
        /// Locked object.
        /// </summary>
        private readonly object m_Lock = new object();
        #endregion

        #region Constructor

        /// <summary>
        /// Constructor.
        /// </summary>
        public RingtoneMgr()
        {
            // The application context is used rather than an activity, so the manager does not
            // depend on any one screen being alive.
            m_Context = Application.Context;

            // Devices without telephony play alerts on the notification stream; the chosen stream
            // then drives the audio attributes, the volume checks and the volume observer below.
            if (!m_Context.PackageManager.HasSystemFeature("android.hardware.telephony")) // Configure "ringtone" for non-telephone devices
            {
                m_AudioStream = AudioStream.Notification;
            }

            // Custom ringtones are stored under the app's private files directory as
            // Ringtones/<ringtone id>, with no extension; SaveRingtone and DeleteRingtone use the
            // same layout.
            m_CustomRingtoneDirectory = new Java.IO.File(m_Context.FilesDir, m_RingtoneFolder);

            // The Prepared, Completion and Error handlers attached here drive the playback chain:
            // prepare, start, then advance the queue when playback ends or fails.
            m_MediaPlayer = new MediaPlayer();
            m_MediaPlayer.Prepared += OnMediaPrepared;
            m_MediaPlayer.Completion += OnPlaybackCompleted;
            m_MediaPlayer.Error += OnError;
            // A partial wake lock keeps the CPU running during playback, so an alert can finish
            // and advance the queue while the screen is off.
            m_MediaPlayer.SetWakeMode(m_Context, WakeLockFlags.Partial);

            // The legacy stream type ties playback to the chosen stream, so that stream's volume,
            // including the zero checks used for muted mode, controls what is heard.
            var attrBuilder = new AudioAttributes.Builder();
            attrBuilder.SetLegacyStreamType(m_AudioStream);
            m_MediaPlayer.SetAudioAttributes(attrBuilder.Build());

            m_AudioMgr = (AudioManager)m_Context.GetSystemService(Context.AudioService);
            m_Vibrator = DeviceHelper.GetVibrator();

            // The observer's callbacks run on the main looper, so OnVolumeDownKeyPressed runs on
            // the UI thread and takes the lock like the worker does.
            m_VolumeKeyObserver = new SettingsContentObserver(m_Context, m_AudioStream, new Handler(Looper.MainLooper));
            m_VolumeKeyObserver.VolumeDownKeyPressed += OnVolumeDownKeyPressed;
            m_VolumeKeyObserver.RegisterObserver();
        }
        #endregion

        #region IRingtoneMgr overriding

        /// <summary>
        /// Gets ringtone resources from an event information object.
        /// </summary>
        /// <param name="eventInfo">Event info object.</param>
        /// <param name="offset">File offset.</param>
        /// <param name="length">File length.</param>
        /// <returns>File descriptor.</returns>
        public FileDescriptor FindRingtoneResources(EventInfo eventInfo,
                                                    out long offset,
                                                    out long length)
        {
            AssetFileDescriptor fd = null;
            // The ringtone is looked up before the branches, but it is only used when neither the
            // in-call case nor the disconnect case applies.
            EventRingtone ringtone = CareTouchProvider.Instance.GetRingtone(eventInfo.EventRingtoneId);
            // During a phone or VoIP call the fixed on-call tone replaces any event-specific
            // ringtone.
            if (m_AudioMgr.Mode == Mode.InCall || m_AudioMgr.Mode == Mode.InCommunication)
            {
                fd = m_Context.Assets.OpenFd(m_OnCallRingtoneAsset);
            }
            else if (eventInfo.EventId == m_AppState.DisconnectEventId)
            {
                // The disconnect event always plays the built-in disconnected sound from the raw
                // resources, whatever ringtone id it carries.
                fd = m_Context.Resources.OpenRawResourceFd(Resource.Raw.SystemDisconnected);
            }
            else if (ringtone != null)
            {
                try
                {
                    // Factory ringtones ship as app assets and are found by name; custom ones are
                    // found by id in the private ringtone directory.
                    if (ringtone.IsFactory)
                    {
                        // For a ringtone named "Chime" the path becomes "Ringtones/Chime" and then
                        // "Ringtones/Chime.mp3"; a name such as "Chime.wav" already has an
                        // extension and is kept unchanged.
                        string fileName = Path.Combine(m_RingtoneFolder, ringtone.Name);
                        if (string.IsNullOrEmpty(Path.GetExtension(fileName)))
                        {
                            fileName = Path.ChangeExtension(fileName, m_RingtoneFileExtension);
                        }
                        fd = m_Context.Assets.OpenFd(fileName);
                    }
                    else
                    {
                        // Custom files are read directly, so the whole file is the sound: the
                        // offset is 0 and the length is the file size. This branch returns early
                        // and skips the asset handling below.
                        var file = new Java.IO.File(m_CustomRingtoneDirectory, ringtone.Id.ToString());
                        FileDescriptor fd1 = new FileInputStream(file).FD;
                        // A missing or unreadable file throws before offset and length are set, so
                        // the catch block logs the error and falls through to the default asset.
                        offset = 0;
                        length = file.Length();
                        return fd1;
                    }
                }
                catch (Exception ex)
                {
                    var message = string.Format("{0} - Cannot open ringtone file {1} ({2}) : {3}",
                                                m_Name,
                                                ringtone.Name,
                                                eventInfo.EventRingtoneId,
                                                ex.Message);
                    m_LogMgr.LogToServer(message, IXLogLevel.Major, EventLogTypes.Misc);
                }
            }
            // The default asset covers three cases: an unknown ringtone id, a failed open, or a
            // ringtone that was not found.
            if (fd == null)
            {
                fd = m_Context.Assets.OpenFd(m_DefaultRingtoneAsset);
            }
            // Assets and raw resources can sit inside a larger packed file, so callers must use
            // the returned offset and length together with the descriptor.
            var fd2 = fd.FileDescriptor;
            offset = fd.StartOffset;
            length = fd.Length;
            return fd2;
        }

        /// <summary>
        /// Enqueues an event ringtone.
        /// </summary>
        /// <param name="eventInfo">Event info object.</param>
        public void EnqueueRingtone(EventInfo eventInfo)
        {
            lock (m_Lock)
            {
                // Indexing by event id makes a repeated enqueue replace the stored info, so the
                // same event is never queued twice.
                m_EventInfoQueue[eventInfo.EventId] = eventInfo;
                // An event is recorded as included only when the stream is audible at enqueue
                // time.
                if (m_AudioMgr.GetStreamVolume(m_AudioStream) != 0)
                {
                    SettingsMgr.Instance.SetEventIdAsIncluded(eventInfo.EventId.ToString());
                }
                // Only one worker chain runs at a time; ProcessRingtones clears this flag when it
                // finds the queue empty.
                if (m_IsProcessing == false)
                {
                    m_IsProcessing = true;
                    MethodHelper.AsyncInvoke(ProcessRingtones);
                }
            }
        }

        /// <summary>
        /// Stops playing ringtone of a specified event.
        /// </summary>
        /// <param name="eventId">Event id.</param>
        public void StopRingtone(Guid eventId)
        {
            lock (m_Lock)
            {
                // Guid.Empty is the signal to drop every queued event. In that case no individual
                // ids are recorded as removed.
                if (eventId == Guid.Empty)
                {
                    m_EventInfoQueue.Clear();
                }
                else
                {
                    // Removing an id that is not queued is harmless, but the id is still recorded
                    // as removed.
                    m_EventInfoQueue.Remove(eventId);
                    SettingsMgr.Instance.SetEventIdAsRemoved(eventId.ToString());
                }
                // Reset suppresses the Completion callback, so the queue must be advanced by hand
                // here unless the muted worker will advance it; stopping an event that is only
                // queued leaves the current alert playing.
                if (m_CurrentEventId == eventId || (eventId == Guid.Empty && !m_IsDisposed))
                {
                    m_MediaPlayer.Reset();
                    m_CurrentEventId = Guid.Empty;
                    if (!m_IsWaitingMuted)
                    {
                        MethodHelper.AsyncInvoke(ProcessRingtones);
                    }
                }
            }
        }

        /// <summary>
        /// Plays the disconnect sound.
        /// </summary>
        public void PlayDisconnectSound()
        {
            DeviceHelper.PlaySound(Resource.Raw.SystemDisconnected, m_AudioStream, true, 3000);
        }

        /// <summary>
        /// Plays the synced data sound.
        /// </summary>
        public void PlaySyncedDataSound()
        {
            DeviceHelper.PlaySound(Resource.Raw.synced_data, m_AudioStream, true, 3000);
        }
        #endregion

        #region Private methods

        /// <summary>
        /// Processes queued events.
        /// </summary>
        private void ProcessRingtones()
        {
            bool isMutedMode;
            int vibrate;
            lock (m_Lock)
            {
                // Any call into the worker ends a previous muted wait, and the flag is set again
                // below if this round is also muted.
                m_IsWaitingMuted = false;
                // Once the instance is disposed the chain stops here and leaves m_IsProcessing
                // true, so later enqueues do not start a new worker.
                if (m_IsDisposed)
                {
                    return;
                }
                // An empty queue ends the chain; the next EnqueueRingtone starts a new one.
                if (m_EventInfoQueue.Count == 0)
                {
                    SettingsMgr.Instance.IsAppRestartedForPendingEvents = false;
                    m_IsProcessing = false;
                    return;
                }

                // Entry 0 is the oldest event that is still queued, because the dictionary keeps
                // insertion order.
                KeyValuePair<Guid, EventInfo> pair = m_EventInfoQueue[0];
                m_CurrentEventId = pair.Key;
                // When the continuous disconnect tone setting is on, the disconnect event stays at
                // the front of the queue and plays again each round until StopRingtone removes it.
                if (m_AppState.DisconnectEventId != m_CurrentEventId ||
                    !EventMessageHelper.IsContinuousDisconnectTone(CareTouchProvider.Instance.GetServerSettings()))
                {
                    m_EventInfoQueue.Remove(m_CurrentEventId);
                }
                // Muted mode means the stream volume is exactly zero at the moment this event is
                // taken.
                isMutedMode = (m_AudioMgr.GetStreamVolume(m_AudioStream) == 0);
                m_IsWaitingMuted = isMutedMode;
                vibrate = pair.Value.VibrateDuration;
                using (FileDescriptor fd = FindRingtoneResources(pair.Value, out var offset, out var length))
                {
                    // During a call the event's own vibration length is replaced by the on-call
                    // default.
                    if (m_AudioMgr.Mode == Mode.InCall || m_AudioMgr.Mode == Mode.InCommunication)
                    {
                        vibrate = EventDefinitions.DefaultVibrateDurationOnCall;
                    }
                    // A muted stream must still give the user some alert, so an event with no
                    // vibration falls back to the default length.
                    if (isMutedMode && vibrate == 0)
                    {
                        vibrate = EventDefinitions.DefaultVibrateDuration;
                    }
                    DeviceHelper.VibrateEx(m_Vibrator, vibrate);

                    // In muted mode nothing is played, so no Completion callback will come and the
                    // worker has to advance the queue itself below.
                    if (!isMutedMode)
                    {
                        m_MediaPlayer.Reset();
                        m_MediaPlayer.SetDataSource(fd, offset, length);
                        m_MediaPlayer.PrepareAsync();
                    }
                }
            }
            // The sleep happens outside the lock, so StopRingtone, volume down and enqueue are not
            // blocked while the device vibrates.
            if (isMutedMode)
            {
                // For example, a 1000 ms vibration leads to a 1500 ms wait before the next event,
                // so separate buzzes stay distinguishable.
                Thread.Sleep(vibrate + m_MinDelayBetweenVibrations);
                ProcessRingtones();
            }
        }

        /// <summary>
        /// Disposes the instance.
        /// </summary>
        /// <param name="isCalledByUser">True if called by users; false, otherwise.</param>
        protected virtual void Dispose(bool isCalledByUser)
        {
            // Only the explicit Dispose path releases resources; a finalizer call does nothing
            // here.
            if (isCalledByUser)
            {
                lock (m_Lock)
                {
                    if (!m_IsDisposed)
                    {
                        // The flag is set first, so a worker that wakes later returns at its
                        // disposed check instead of using the released player.
                        m_IsDisposed = true;
                        m_Context = null;
                        m_CustomRingtoneDirectory.Dispose();
                        m_MediaPlayer.Prepared -= OnMediaPrepared;
                        m_MediaPlayer.Completion -= OnPlaybackCompleted;
                        m_MediaPlayer.Error -= OnError;
                        m_MediaPlayer.Release();
                        m_MediaPlayer.Dispose();
                        m_EventInfoQueue.Clear();
                        m_AudioMgr.Dispose();
                        m_Vibrator.Dispose();
                        m_VolumeKeyObserver.VolumeDownKeyPressed -= OnVolumeDownKeyPressed;
                        m_VolumeKeyObserver.UnregisterObserver();
                        m_VolumeKeyObserver.Dispose();
                    }
                }
            }
        }
        #endregion

        #region Static

        /// <summary>
        /// Saves a custom ringtone.
        /// </summary>
        /// <param name="context">Context object.</param>
        /// <param name="ringtone">Ringtone.</param>
        public static void SaveRingtone(Context context, EventRingtone ringtone)
        {
            // Mkdir creates only the last folder level; FilesDir itself already exists for the
            // app.
            var ringtonesFolder = new Java.IO.File(context.FilesDir, m_RingtoneFolder);
            if (!ringtonesFolder.Exists())
            {
                ringtonesFolder.Mkdir();
            }
            // Append is false, so saving a ringtone again overwrites the old file with the same id
            // instead of adding to it.
            using (var oStream = new FileOutputStream(new Java.IO.File(ringtonesFolder, ringtone.Id.ToString()), false))
            {
                // RawData holds the audio as Base64 text and is decoded to bytes before it is
                // written.
                byte[] audioBytes = Convert.FromBase64String(ringtone.RawData);
                oStream.Write(audioBytes, 0, audioBytes.Length);
                oStream.Close();
            }
            // Update database
            CareTouchProvider.Instance.StoreRingtone(ringtone);
        }

        /// <summary>
        /// Deletes a custom ringtone.
        /// </summary>
        /// <param name="context">Context object.</param>
        /// <param name="ringtone">Ringtone.</param>
        public static void DeleteRingtone(Context context, EventRingtone ringtone)
        {
            // Delete file
            var ringtonesFolder = new Java.IO.File(context.FilesDir, m_RingtoneFolder);
            new Java.IO.File(ringtonesFolder, ringtone.Id.ToString()).Delete();
            // Update database
            CareTouchProvider.Instance.DeleteRingtone(ringtone.Id);
        }

        /// <summary>
        /// Compares ringtones between responded from the server and stored in database.
        /// </summary>
        /// <param name="serverRingtones">Ringtones by audio synchronization response.</param>
        /// <param name="newRingtones">New ringtones.</param>
        /// <param name="oldRingtones">Old ringtones stored in the database.</param>
        public static void CompareRingtones(AudioSyncResponse serverRingtones,
                                            out GuidToEventRingtoneDictionary newRingtones,
                                            out GuidToEventRingtoneDictionary oldRingtones)
        {
            // Each server ringtone is checked against the database copy: a match is removed from
            // that copy, and an id the database lacks is collected as new.
            newRingtones = new GuidToEventRingtoneDictionary();
            var oldRingtones2 = CareTouchProvider.Instance.GetAllCustomRingtones();
            foreach (var serverRingtone in serverRingtones.Ringtones)
            {
                // Only ids are compared, so a ringtone whose id is already stored counts as known
                // even if its content has changed.
                if (!oldRingtones2.Remove(serverRingtone.Key))
                {
                    newRingtones.Add(serverRingtone.Key, serverRingtone.Value);
                }
            }
            // Whatever is left was in the database but not on the server. For example, server {A,
            // B} and database {B, C} give new {A} and old {C}.
            oldRingtones = oldRingtones2;
        }

        #endregion

        #region Event handlers

        /// <summary>
        /// Volume down key pressed.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="args">Event arguments.</param>
        private void OnVolumeDownKeyPressed(object sender, IntEventArgs args)
        {
            lock (m_Lock)
            {
                // Volume down only acts while an event is current; with no event current the key
                // press is ignored here.
                if (m_CurrentEventId != Guid.Empty && !m_IsDisposed)
                {
                    try
                    {
                        // The volume carried by the event args is written back with the system
                        // volume UI shown; a failure here is logged and does not stop the
                        // dismissal below.
                        m_AudioMgr.SetStreamVolume(m_AudioStream, args.Integer, VolumeNotificationFlags.ShowUi);
                    }
                    catch (Exception ex)
                    {
                        m_LogMgr.LogInternally(ex.ToString(), IXLogLevel.Crash);
                    }
                    // Volume down dismisses the current alert as if it had been stopped, and Reset
                    // means no Completion callback will advance the queue.
                    m_MediaPlayer.Reset();
                    SettingsMgr.Instance.SetEventIdAsRemoved(m_CurrentEventId.ToString());
                    m_CurrentEventId = Guid.Empty;
                    if (!m_IsWaitingMuted)
                    {
                        MethodHelper.AsyncInvoke(ProcessRingtones);
                    }
                }
            }
        }

        /// <summary>
        /// Media prepared.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="args">Event arguments.</param>
        private void OnMediaPrepared(object sender,
                                     EventArgs args)
        {
            lock (m_Lock)
            {
                // If the event was stopped between PrepareAsync and this callback, the current id
                // is empty and the prepared sound is not started.
                if (m_CurrentEventId != Guid.Empty)
                {
                    m_MediaPlayer.Start();
                }
            }
        }

        /// <summary>
        /// Playback completed.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="args">Event arguments.</param>
        private void OnPlaybackCompleted(object sender,
                                         EventArgs args)
        {
            lock (m_Lock)
            {
                // The check for an empty id ignores callbacks for playback that has already been
                // dismissed, so the queue is not advanced twice.
                if (m_CurrentEventId != Guid.Empty)
                {
                    SettingsMgr.Instance.SetEventIdAsRemoved(m_CurrentEventId.ToString());
                    m_CurrentEventId = Guid.Empty;
                    MethodHelper.AsyncInvoke(ProcessRingtones);
                }
            }
        }

        /// <summary>
        /// Error occurred.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="args">Event arguments.</param>
        private void OnError(object sender,
                             MediaPlayer.ErrorEventArgs args)
        {
            // The error is logged before taking the lock; What and Extra are the media player's
            // raw error codes.
            var message = string.Format("{0} - Media player error : {1} - {2}",
                                        m_Name,
                                        args.What,
                                        args.Extra);
            m_LogMgr.LogToServer(message, IXLogLevel.Major, EventLogTypes.Misc);
            lock (m_Lock)
            {
                // After an error the event is not recorded as removed, unlike after normal
                // completion, and the queue moves on to the next event.
                if (m_CurrentEventId != Guid.Empty)
                {
                    m_CurrentEventId = Guid.Empty;
                    MethodHelper.AsyncInvoke(ProcessRingtones);
                }
            }
        }
        #endregion

        /// <summary>
        /// Deletes all custom ringtones.
        /// </summary>
        public void DeleteAllCustomRingtones()
        {
            // GetFileStreamPath resolves the name under the app's files directory, which is the
            // same Ringtones folder used by SaveRingtone.
            Java.IO.File file = CrossCurrentActivity.Current.Activity.GetFileStreamPath(m_RingtoneFolder);
            if (file.Exists())
            {
                var files = file.ListFiles();
                // Only the files in the folder are deleted; the folder itself stays and is reused
                // by later saves.
                foreach (var fileTemp in files)
                {
                    fileTemp.Delete();
                }
            }
            CareTouchProvider.Instance.DeleteAllCustomRingtones();
        }

        /// <summary>
        /// Class disposal.
        /// </summary>
        public void Dispose()
        {
            // The finalizer is suppressed because the managed path has already released every
            // resource.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
