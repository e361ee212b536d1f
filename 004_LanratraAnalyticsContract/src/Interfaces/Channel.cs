using System;
using System.Collections.Generic;
using System.Linq;
using Lanratra.Analytics.Contract.DataClasses;
using Lanratra.Analytics.Contract.Enums;

namespace Lanratra.Analytics.Contract.Interfaces
{
    /// <summary>
    /// Base for every plugin channel. Rules and LprLanes start empty, but GenericParameters stays
    /// null until SetGenericParameters is called.
    /// </summary>
    public abstract class Channel : IDisposable
    {
        /// <summary>
        /// Device id.
        /// </summary>
        public long Id { get; set; }

        /// <summary>
        /// Display name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Enables analytics parsing for audit
        /// </summary>
        public virtual bool Enabled { get; set;}

        /// <summary>
        /// Third Party Id.
        /// </summary>
        public string ThirdPartyId { get; set; }

        /// <summary>
        /// Current Channel state
        /// </summary>
        public ChannelState ChannelState { get; protected set; }

        protected List<Rule> Rules { get; set; } = new List<Rule>();

        protected List<Tuple<string, string>> GenericParameters { get; set; }

        protected List<LprLane> LprLanes { get; set; } = new List<LprLane>();

        public Tuple<int, int> MinMaxFrameWidth { get; protected set; }
        public Tuple<int, int> MinMaxFrameHeight { get; protected set; }
        public Tuple<uint, uint> MinMaxMilliFramesPerSecond { get; protected set; }

        public abstract string GetErrorDescription(int errorNumber);

        public abstract void SetCredentials(string username, string password);

        public abstract void SetExternalServiceParameters(string hostOrIp, int port);

        public abstract LprLane CreateLprLane(string id, string name, System.Windows.Rect area, bool enabled);

        public abstract void Dispose();

        /// <summary>
        /// Returns the live list, not a copy, so callers see later changes made by the channel.
        /// </summary>
        public virtual IEnumerable<Rule> GetRules() => Rules;

        public virtual IEnumerable<LprLane> GetLprLanes() => LprLanes;

        /// <summary>
        /// Matches by ThirdPartyId with ordinal equality and updates only the first match; an
        /// unknown id is ignored silently.
        /// </summary>
        public virtual void SetLanratraRuleId(string ruleThirdPartyId, long lanratraId)
        {
            var rule = GetRules().FirstOrDefault(r => r.ThirdPartyId == ruleThirdPartyId);
            if (rule != null) rule.Id = lanratraId;
        }

        public virtual void SetGenericParameters(IEnumerable<Tuple<string, string>> parameters)
        {
            // Copies into a new list so later changes to the caller's sequence do not reach the
            // channel; a null argument throws.
            GenericParameters = parameters.ToList();
        }

        #region Events

        /// <summary>
        /// Event
        /// </summary>
        public EventHandler<Alert> AlertOccurred { get; set; }

        /// <summary>
        /// Informs about status change of the Channel.
        /// </summary>
        public EventHandler<ChannelState> ChannelStateChanged { get; set; }

        /// <summary>
        /// Event
        /// </summary>
        public EventHandler<int> ErrorOccured { get; set; }

        /// <summary>
        /// Event
        /// </summary>
        public EventHandler<MetaData<ObjectTrackingData>> MetaDataAvailable { get; set; }

        public EventHandler<MetaData<LprData>> LprMetaDataAvailable { get; set; }

        /// <summary>
        /// This event is fired if the settings of the channel were changed at runtime.
        /// </summary>
        public EventHandler ChannelChanged { get; set; }

        #endregion

    }

}
