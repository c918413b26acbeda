/*
 * Holds app-wide state through one lazily resolved shared instance: two Guid identifiers guarded
 * by a single lock, plus launch-related settings. The setters and getters of the identifiers take
 * the same lock, and each getter hands back a new Guid rebuilt from the stored bytes.
 */
using System;
using Zentevik.iX.DependencyInjection;

namespace Zentevik.CareTouch.Business
{
    public class ApplicationState : IComponentResolvable
    {
        public static ApplicationState Instance => _lazy.Value;

        #region Private Fields

        /// <summary>
        /// Starts as Guid.Empty and stays so until a caller sets a conversation id.
        /// </summary>
        private Guid _currentlyDisplayedConversationId = Guid.Empty;

        private Guid _disconnectEventId = Guid.Empty;

        /// <summary>
        /// One lock object serves both identifier properties, so a read of one waits while the
        /// other is being written.
        /// </summary>
        private readonly Object _lock = new Object();

        /// <summary>
        /// Flag to indicate if the app can be closed when a user presses the hardware back button.
        /// This needs to be true when an app is launched per ADR 0196
        /// </summary>
        public bool ExitActivityOnBackButton { get; set; }

        public string ExternalLaunchString { get; set; } = string.Empty;

        /// <summary>
        /// Instance comes from ComponentResolver on first access rather than from this constructor,
        /// so the resolver's registration decides which object is shared; Lazy runs the factory
        /// only once.
        /// </summary>
        private static readonly Lazy<ApplicationState> _lazy = new Lazy<ApplicationState>(() => ComponentResolver.Resolve<ApplicationState>());

        #endregion

        #region Public Properties

        public Guid CurrentlyDisplayedConversationId
        {
            get
            {
                lock (_lock)
                {
                    return new Guid(_currentlyDisplayedConversationId.ToByteArray());
                }
            }
            set
            {
                lock (_lock)
                {
                    _currentlyDisplayedConversationId = value;
                }
            }
        }
        public Guid DisconnectEventId
        {
            get
            {
                lock (_lock)
                {
                    return new Guid(_disconnectEventId.ToByteArray());
                }
            }
            set
            {
                lock (_lock)
                {
                    _disconnectEventId = value;
                }
            }
        }

        #endregion Public Properties.

        #region Constructor.

        public ApplicationState()
        {
            // Do nothing.
        }

        #endregion Constructor.
    }
}
