/*
 * Base for an analytics plugin device that reports its maker, name, version and whether it offers
 * object tracking or plate reading, and creates and holds its channels.
 */
using System;
using System.Collections.Generic;

namespace Lanratra.Analytics.Contract.Interfaces
{
    public abstract class Device
    {
        /// <summary>
        /// GetChannels returns this list itself, not a copy, so callers see channels added later.
        /// </summary>
        protected List<Channel> Channels { get; set; } = new List<Channel>();
        public string PluginManufacturer { get; protected set; }
        public string PluginName { get; protected set; }

        public string PluginVersion { get; protected set; }

        public bool IsObjectTrackingAvailable { get; protected set; }

        public bool IsLprAvailable { get; protected set; }

        /// <summary>
        /// This event is fired if a value of the device was changed at runtime.
        /// </summary>
        public EventHandler DeviceChanged;
        /// <summary>
        /// DeviceChanged and ErrorOccurred are public delegate fields, not events, so callers can
        /// also replace or invoke them.
        /// </summary>
        public EventHandler<int> ErrorOccurred;

        /// <summary>
        /// Returns all active channels.
        /// </summary>
        public virtual IEnumerable<Channel> GetChannels() => Channels;

        public abstract int Init();

        public abstract Channel CreateNewChannel(string name, long id, string hostOrIp, int port);

        public abstract string GetErrorDescription(int errorNumber);

        public abstract void SetCredentials(string username, string password);

        public abstract void SetExternalServiceParameters(string hostOrIp, int port);
    }
}
