// Stands in for the VCA plugin API (SeeTec.VcaApi): the device base class a plugin derives from,
// with the members the Lanratra analytics adapter calls.
using System;
using System.Collections.Generic;

namespace SeeTec.VcaApi
{
    /// <summary>
    /// A loaded analytics plugin. It makes the channels and tells of changes and errors of the whole plugin.
    /// </summary>
    public abstract class ApiDevice
    {
        protected ApiDevice(string name, string manufacturer, string version, DeviceType type)
        {
            PluginName = name;
            PluginManufacture = manufacturer;
            PluginVersion = version;
            PluginType = type;
        }

        /// <summary>
        /// Raised when a channel is made or disposed.
        /// </summary>
        public event EventHandler DeviceChanged;

        /// <summary>
        /// Raised when one of the plugin's channels reports an error.
        /// </summary>
        public event EventHandler ErrorOccurred;

        public string PluginName { get; }

        public string PluginManufacture { get; }

        public string PluginVersion { get; }

        public DeviceType PluginType { get; }

        public List<ApiChannel> Channels { get; } = new List<ApiChannel>();

        public virtual int Init() => 0;

        public ApiChannel CreateNewChannel(string name, long id, string hostOrIp, int port)
        {
            ApiChannel channel = CreateChannel(name, id, hostOrIp, port);
            Channels.Add(channel);
            DeviceChanged?.Invoke(this, EventArgs.Empty);
            return channel;
        }

        // A plugin that talks to an outside service overrides these; a local plugin has none.
        public virtual void SetCredentials(string username, string password)
        {
        }

        public virtual void SetExternalServiceParameters(string hostOrIp, int port)
        {
        }

        protected abstract ApiChannel CreateChannel(string name, long id, string hostOrIp, int port);

        internal void RemoveChannel(ApiChannel channel)
        {
            if (Channels.Remove(channel))
            {
                DeviceChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        internal void RaiseError() => ErrorOccurred?.Invoke(this, EventArgs.Empty);
    }
}
