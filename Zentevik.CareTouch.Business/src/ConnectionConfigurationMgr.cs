using System;
using System.Reactive.Disposables;
using CareEvent.EventCommunication.Model;
using Zentevik.CareEvent.DeviceCommunication;
using Zentevik.CareTouch.InfoObjects;
using Zentevik.iX.DependencyInjection;
using Zentevik.Platform;
using ReactiveUI.Fody.Helpers;
using DevCommunication = Zentevik.CareEvent.DeviceCommunication;

namespace Zentevik.CareTouch.Business
{
    /// <inheritdoc />
    /// <summary>
    /// Configuration manager responsible for maintaining connection details for the app.
    /// </summary>
    /// <seealso cref="T:ReactiveUI.ReactiveObject" />
    /// <seealso cref="T:Zentevik.iX.DependencyInjection.IComponentResolvable" />
    public class ConnectionConfigurationMgr : ReactiveUI.ReactiveObject, IComponentResolvable, IDisposable
    {
        private readonly CareTouchProvider _provider;

        /// <summary>
        /// Gets or sets the primary connection information.
        /// </summary>
        /// <value>
        /// The primary connection information.
        /// </value>
        [Reactive]
        public virtual ConnectionInfo PrimaryConnectionInfo { get; private set; }

        /// <summary>
        /// Gets or sets the secondary connection information.
        /// </summary>
        /// <value>
        /// The secondary connection information.
        /// </value>
        [Reactive]
        public virtual ConnectionInfo SecondaryConnectionInfo { get; private set; }

        private readonly CompositeDisposable _disposables = new CompositeDisposable();
        /// <summary>
        /// Resolution is deferred until Instance is first read, and then happens once.
        /// </summary>
        private static readonly Lazy<ConnectionConfigurationMgr> _lazy = new Lazy<ConnectionConfigurationMgr>(() => ComponentResolver.Resolve<ConnectionConfigurationMgr>());

        /// <summary>
        /// Gets the instance of the singleton.
        /// </summary>
        /// <value>
        /// The instance.
        /// </value>
        public static ConnectionConfigurationMgr Instance => _lazy.Value;

        public ConnectionConfigurationMgr() : this(CareTouchProvider.Instance) { }

      /// <summary>
        /// Initializes a new instance of the <see cref="ConnectionConfigurationMgr"/> class.
        /// </summary>
        /// <param name="provider">The provider.</param>
        public ConnectionConfigurationMgr(CareTouchProvider provider)
        {
            _provider = provider;

            // PrimaryConnectionInfo must be set first, because ProcessSecondaryConnection reads
            // its ConnectionType.
            PrimaryConnectionInfo = _provider.GetConnectionInfo();
            ProcessSecondaryConnection(_provider.GetServerSettings());
        }

        #region Dispose

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool isCalledByUser)
		{
			if (isCalledByUser)
			{
				// Managed resources are released only on an explicit Dispose call.
				_disposables.Dispose();
			}
		}
        #endregion

        /// <summary>
        /// Sets the universal connection information.
        /// </summary>
        /// <param name="connectionInfo">The connection information.</param>
        public void SetPrimaryConnectionDetails(ConnectionInfo connectionInfo)
        {
            // The value is stored before it is published, so a failing store leaves the property
            // unchanged.
            _provider.StoreConnectionInfo(connectionInfo);
            PrimaryConnectionInfo = connectionInfo;
            ProcessSecondaryConnection(_provider.GetServerSettings());
        }

        /// <summary>
        /// Updates the patient monitoring host.
        /// </summary>
        /// <param name="hostname">The hostname.</param>
        public void UpdatePatientMonitoringHost(string hostname)
        {
            // The stored value alone does not reach subscribers. The secondary connection is
            // worked out again, so the change is published.
            _provider.StorePatientMonitoringHost(hostname);
            ProcessSecondaryConnection(_provider.GetServerSettings());
        }

        /// <summary>
        /// Updates the patient monitoring port.
        /// </summary>
        /// <param name="port">The port.</param>
        public void UpdatePatientMonitoringPort(int port)
        {
            _provider.StorePatientMonitoringPort(port);
            ProcessSecondaryConnection(_provider.GetServerSettings());
        }

        /// <summary>
        /// Updates the patient monitoring connection.
        /// </summary>
        /// <param name="hostname">The hostname.</param>
        /// <param name="port">The port.</param>
        public void UpdatePatientMonitoringConnection(string hostname, int port)
        {
            _provider.StorePatientMonitoringConnection(hostname, port);
            ProcessSecondaryConnection(_provider.GetServerSettings());
        }

        /// <summary>
        /// Loads the secondary connection(s).
        /// </summary>
        /// <param name="settings">The settings.</param>
        public void ProcessSecondaryConnection(EventSettingsResponse settings)
        {
            // If primary connection is user-defined, there is no need to load any patient monitoring settings.
            if (PrimaryConnectionInfo.ConnectionType == ConnectionInfoType.UserDefinedPhilCloud)
            {
                // An empty ConnectionInfo rather than null, so subscribers always get an object.
                SecondaryConnectionInfo = new ConnectionInfo();
                return;
            }

            // A stored patient monitoring connection wins over server settings only when its type
            // is UserDefinedPhilCloud.
            var pmConnection = _provider.GetPatientMonitoringConnectionInfo();

            // There was a stored PM connection that was user-defined, so use that.
            if (pmConnection.ConnectionType == ConnectionInfoType.UserDefinedPhilCloud)
            {
                SecondaryConnectionInfo = pmConnection;
                return;
            }

            // There was no stored PM connection, so load the settings
            if (GetPatientMonitoringSettings(settings, out var pmHostname, out var pmPort))
            {
                // A connection built from server settings gets the same UserDefinedPhilCloud type
                // as a stored one.
                var ci = new ConnectionInfo
                {
                    ConnectionType = ConnectionInfoType.UserDefinedPhilCloud,
                    Hostname = pmHostname,
                    Port = pmPort
                };
                SecondaryConnectionInfo = ci;
                return;
            }

            // No configuration available, so store an empty configuration.
            SecondaryConnectionInfo = new ConnectionInfo();
        }

        private bool GetPatientMonitoringSettings(EventSettingsResponse settings, out string hostname, out int port)
        {
            // int.MinValue marks "no usable port". It stays if the port key is missing.
            port = int.MinValue;

            settings.Settings.TryGetValue(EventManagementSettings.PatientMonitoringIP, out hostname);

            if (settings.Settings.TryGetValue(EventManagementSettings.PatientMonitoringPort, out var portStr))
            {
                // NumberStyles.None accepts digits only, so "8080" parses but "+8080", " 8080" or
                // an overflowing value fails. A failed TryParse writes 0 to port, so the sentinel
                // is set again; without that, 0 would pass the check below.
                if (!int.TryParse(portStr, System.Globalization.NumberStyles.None, System.Globalization.CultureInfo.InvariantCulture, out port))
                {
                    port = int.MinValue;
                }
            }

            // True only when both a non-empty hostname and a parsed port exist; a hostname without
            // a port yields no connection.
            return !string.IsNullOrEmpty(hostname) && port != int.MinValue;
        }
    }
}
