/*
 * Adapts SeeTec VcaApi devices and channels to the Lanratra analytics contract by wrapping each
 * SDK object and forwarding calls to it. PluginAdapter wraps an ApiDevice and keeps a list of
 * channel adapters, matched to SDK channels by third-party ID. For a DeviceLocal plugin it creates
 * an ActiveChannelAdapter, and for any other type a PassiveChannelAdapter. Each channel adapter
 * subscribes to its ApiChannel events in its constructor, copies the channel's properties, and
 * re-raises alerts, errors, state changes and metadata as contract events. The data is translated
 * by AlertConverter, MetaDataConverter, RuleConverter and TimeConversion. Disposing an adapter
 * disposes the wrapped SDK channel, and PluginAdapter disposes every adapter it drops.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LanratraAnalytics = Lanratra.Analytics.Contract.Interfaces;
using SeeTec.VcaApi;

namespace Lanratra.Analytics.Adapter
{
    #region ActiveChannelAdapter

    /// <summary>
    /// Wrapper für die Active channels im SeeTec VcaApi
    /// </summary>
    public class ActiveChannelAdapter : LanratraAnalytics.ActiveChannel
    {
        /// <summary>
        /// Wrapped SDK channel. Every override and handler reads from it or forwards to it, and
        /// Dispose disposes it.
        /// </summary>
        private readonly ApiChannel _channel;


        #region constructor

        /// <summary>
        /// The five SDK events are hooked before the first property snapshot. A later
        /// ChannelChanged runs the same snapshot again through UpdateProperties.
        /// </summary>
        public ActiveChannelAdapter(ApiChannel channel)
        {
            _channel = channel;
            _channel.AlertOccurred += OnAlertOccurred;
            _channel.ChannelStateChanged += OnChannelStateChanged;
            _channel.ErrorOccured += OnErrorOccurred;
            _channel.MetaDataAvailable += OnMetaDataAvailable;
            _channel.ChannelChanged += OnChannelChanged;
            UpdateProperties();
        }

        #endregion constructor


        #region SDK implementatio

        /// <summary>
        /// Passes the frame geometry straight to the SDK's active-channel initialisation and
        /// returns its status code unchanged.
        /// </summary>
        public override int Init(int width, int height, int numberOfColors)
        {
            return _channel.InitActiveChannel(width, height, numberOfColors);
        }

        /// <summary>
        /// The SDK channel is disposed first and the handlers removed afterwards. After this call
        /// every member still forwards to the disposed channel.
        /// </summary>
        public override void Dispose()
        {
            _channel.Dispose();
            _channel.AlertOccurred -= OnAlertOccurred;
            _channel.ChannelStateChanged -= OnChannelStateChanged;
            _channel.ErrorOccured -= OnErrorOccurred;
            _channel.MetaDataAvailable -= OnMetaDataAvailable;
            _channel.ChannelChanged -= OnChannelChanged;
        }

        #endregion SDK implementatio


        #region private methods

        /// <summary>
        /// Copies identity and state from the SDK channel into the contract base properties. Only
        /// the three min/max reads go through Execute: if one throws, that range keeps its previous
        /// value and the others are still read. An exception from the identity or state reads
        /// propagates to the constructor or to the ChannelChanged handler.
        /// </summary>
        private void UpdateProperties()
        {
            Name = _channel.Name;
            Id = _channel.ID;
            ThirdPartyId = _channel.ThirdpartyID;
            ChannelState = _channel.GetChannelState;
            Execute(UpdateMinMaxFrameHeight);
            Execute(UpdateMinMaxFrameWidth);
            Execute(UpdateMinMaxMilliFramesPerSecond);
        }

        private void UpdateMinMaxFrameHeight()
        {
            MinMaxFrameHeight = _channel.MinMaxFrameHeight;
        }

        private void UpdateMinMaxFrameWidth()
        {
            MinMaxFrameWidth = _channel.MinMaxFrameWidth;
        }

        private void UpdateMinMaxMilliFramesPerSecond()
        {
            MinMaxMilliFramesPerSecond = _channel.MinMaxMilliFramesPerSecond;
        }

        /// <summary>
        /// Runs the action and swallows any exception it throws. Here it is used only for the
        /// min/max property reads.
        /// </summary>
        private void Execute(Action action)
        {
            try
            {
                action();
            }
            catch (Exception)
            {
                return;
            }
        }

        /// <summary>
        /// Iterates a snapshot of the SDK alert list, so a change to the SDK list made during the
        /// event callbacks cannot invalidate the enumeration.
        /// </summary>
        private void OnAlertOccurred(object sender, EventArgs e)
        {
            List<Alert> alerts = CopyList(_channel.GetAlerts());
            foreach (Alert oldAlert in alerts)
            {
                // The rule ID comes from the alert's rule index (empty when the index is out of
                // range). The time is converted to a local DateTime.
                Contract.DataClasses.Alert analyticsAlert = AlertConverter.Convert(_channel, oldAlert);

                // For each alert, AlertOccurred fires before any metadata event derived from that
                // same alert.
                AlertOccurred?.Invoke(this, analyticsAlert);

                // in newer SDK versions, Alert.TObject is always 'null'
                // -> Also send MetaData based on Alert (backward compatibility)
                if (oldAlert.TObject != null)
                {
                    RaiseMetaDataAvailable(MetaDataConverter.ConvertAlert(oldAlert));
                }
            }
        }

        /// <summary>
        /// ChannelState is refreshed before the event fires, so subscribers reading the property
        /// see the new value. The sender passed on is the SDK's sender, not this adapter.
        /// </summary>
        private void OnChannelStateChanged(object sender, EventArgs e)
        {
            ChannelState = _channel.GetChannelState;
            ChannelStateChanged?.Invoke(sender, ChannelState);
        }

        /// <summary>
        /// Raises one ErrorOccured event per entry in the SDK error list, in list order, with this
        /// adapter as sender.
        /// </summary>
        private void OnErrorOccurred(object sender, EventArgs e)
        {
            _channel.GetErrorList().ForEach(error => ErrorOccured?.Invoke(this, error));
        }

        /// <summary>
        /// ExternalChannel_MetaDataAvailable ignores its argument, so null is passed. The same
        /// method also serves as the ProcessFrameAsync callback.
        /// </summary>
        private void OnMetaDataAvailable(object sender, EventArgs e) => ExternalChannel_MetaDataAvailable(null);

        /// <summary>
        /// Properties are refreshed before forwarding, so handlers of ChannelChanged already see
        /// the updated name, IDs and ranges.
        /// </summary>
        private void OnChannelChanged(object sender, EventArgs e)
        {
            UpdateProperties();
            ChannelChanged?.Invoke(this, e);
        }

        #endregion private methods

        /*
         *
         * OVERRIDES FROM SEETEC CHANNEL
         *
         */

        #region overrides from SeeTec channel

        public override bool Enabled
        {
            get => _channel.Enabled;
            set => _channel.Enabled = value;
        }

        public override string GetErrorDescription(int errorNumber) => _channel.GetErrorDescription(errorNumber);

        public override void SetCredentials(string username, string password) => _channel.SetCredentials(username, password);

        public override void SetExternalServiceParameters(string hostOrIp, int port) => _channel.SetExternalServiceParameters(hostOrIp, port);

        /// <summary>
        /// ToList evaluates the parameter sequence once and hands the SDK a concrete list.
        /// </summary>
        public override void SetGenericParameters(IEnumerable<Tuple<string, string>> parameters) => _channel.GenericParameters = parameters.ToList();

        /// <summary>
        /// Matches with string equality on ThirdPartyID and updates only the first matching rule.
        /// When no rule matches, the call does nothing.
        /// </summary>
        public override void SetLanratraRuleId(string ruleThirdPartyId, long lanratraId)
        {
            Rule rule = _channel.Rules.FirstOrDefault(r => r.ThirdPartyID == ruleThirdPartyId);
            if (rule != null)
            {
                rule.ID = lanratraId;
            }
        }

        /// <summary>
        /// Gibt alle Regeln des Kanals zurück
        /// </summary>
        public override IEnumerable<Contract.DataClasses.Rule> GetRules() => _channel.Rules.ConvertAll(RuleConverter.Convert);

        /// <summary>
        /// The lane is only created and stored in the base LprLanes collection; nothing is passed
        /// to the SDK channel.
        /// </summary>
        public override Contract.DataClasses.LprLane CreateLprLane(string id, string name, System.Windows.Rect area, bool enabled)
        {
            Contract.DataClasses.LprLane lane = new Contract.DataClasses.LprLane(id, name, area, enabled);
            LprLanes.Add(lane);
            return lane;
        }

        /// <summary>
        /// Übergibt ein Bild an den Plugin
        /// </summary>
        public override void ProcessFrame(byte[] frame, long timeStamp)
        {
            // In async mode the SDK later calls back ExternalChannel_MetaDataAvailable, which
            // drains the SDK's metadata list. Otherwise the synchronous result is raised directly,
            // and a null result raises no event.
            if (_channel.SendingMetaData == MetaDataMode.MDMAsync)
            {
                _channel.ProcessFrameAsync(frame, timeStamp, ExternalChannel_MetaDataAvailable);
            }
            else
            {
                MetaData md = _channel.ProcessFrame(frame, timeStamp);
                if (md != null)
                {
                    RaiseMetaDataAvailable(md);
                }
            }
        }

        #endregion overrides from SeeTec channel

        /// <summary>
        /// The callback argument is unused. Each entry in a snapshot of the SDK metadata list is
        /// converted and raised as its own event, in list order.
        /// </summary>
        private void ExternalChannel_MetaDataAvailable(object ar)
        {
            List<MetaData> extMetaData = CopyList(_channel.GetMetaDataList());
            foreach (MetaData md in extMetaData)
            {
                RaiseMetaDataAvailable(md);
            }
        }

        /// <summary>
        /// Converts the SDK metadata to the contract type, then raises it through the overload
        /// below.
        /// </summary>
        private void RaiseMetaDataAvailable(MetaData metaData)
        {
            RaiseMetaDataAvailable(MetaDataConverter.Convert(metaData));
        }

        private void RaiseMetaDataAvailable(Contract.DataClasses.MetaData<Contract.DataClasses.ObjectTrackingData> metaData)
        {
            MetaDataAvailable?.Invoke(this, metaData);
        }

        /// <summary>
        /// Creates a new list holding the same element references, so iterating it is unaffected by
        /// later changes to the source list.
        /// </summary>
        private static List<T> CopyList<T>(List<T> sourceList) => new List<T>(sourceList);
    }

    #endregion ActiveChannelAdapter


    #region AlertConverter

    /// <summary>
    /// Static helpers that turn an SDK alert into a contract alert, using the channel's rule list
    /// to resolve the rule.
    /// </summary>
    internal static class AlertConverter
    {
        /// <summary>
        /// Combines the alerting rule's third-party ID with the event time, which is read as
        /// milliseconds since 1970 UTC and returned in local time.
        /// </summary>
        internal static Contract.DataClasses.Alert Convert(ApiChannel channel, Alert oldAlert)
        {
            return new Contract.DataClasses.Alert(GetRuleId(channel, oldAlert),
                                                  TimeConversion.LongToDateTime(oldAlert.TimeOfEvent));
        }

        /// <summary>
        /// Returns an empty string when the index lies outside the channel's rule list. For
        /// example, with three rules an index of -1 or 3 gives "", while 2 gives
        /// Rules[2].ThirdPartyID.
        /// </summary>
        private static string GetRuleId(ApiChannel channel, Alert oldAlert)
        {
            if (oldAlert.AlertingRuleIndex < 0 || oldAlert.AlertingRuleIndex >= channel.Rules.Count)
            {
                return "";
            }

            return channel.Rules[oldAlert.AlertingRuleIndex].ThirdPartyID;
        }
    }

    #endregion AlertConverter


    #region PassiveChannelAdapter

    /// <summary>
    /// Wrapper für den SeeTec Passive Channel
    /// </summary>
    public class PassiveChannelAdapter : LanratraAnalytics.PassiveChannel
    {
        /// <summary>
        /// Wrapped SDK channel, used and disposed exactly as in the active adapter.
        /// </summary>
        private readonly ApiChannel _channel;


        #region constructor

        /// <summary>
        /// Event wiring matches the active adapter. PluginAdapter creates this type for every
        /// device whose PluginType is not DeviceLocal.
        /// </summary>
        public PassiveChannelAdapter(ApiChannel channel)
        {
            _channel = channel;
            _channel.AlertOccurred += OnAlertOccurred;
            _channel.ChannelStateChanged += OnChannelStateChanged;
            _channel.ErrorOccured += OnErrorOccurred;
            _channel.MetaDataAvailable += OnMetaDataAvailable;
            _channel.ChannelChanged += OnChannelChanged;
            UpdateProperties();
        }

        #endregion constructor


        #region SDK implementation

        /// <summary>
        /// Passive initialisation takes no frame geometry. This class has no ProcessFrame override,
        /// so metadata reaches it only through SDK events.
        /// </summary>
        public override int Init()
        {
            return _channel.InitPassiveChannel();
        }

        /// <summary>
        /// Disposes the SDK channel, then detaches the same five handlers that the constructor
        /// attached.
        /// </summary>
        public override void Dispose()
        {
            _channel.Dispose();
            _channel.AlertOccurred -= OnAlertOccurred;
            _channel.ChannelStateChanged -= OnChannelStateChanged;
            _channel.ErrorOccured -= OnErrorOccurred;
            _channel.MetaDataAvailable -= OnMetaDataAvailable;
            _channel.ChannelChanged -= OnChannelChanged;
        }

        #endregion SDK implementation


        #region private methods

        /// <summary>
        /// Same snapshot as the active adapter. Only the min/max reads are shielded by Execute, and
        /// a failed read keeps the old range.
        /// </summary>
        private void UpdateProperties()
        {
            Name = _channel.Name;
            Id = _channel.ID;
            ThirdPartyId = _channel.ThirdpartyID;
            ChannelState = _channel.GetChannelState;
            Execute(UpdateMinMaxFrameHeight);
            Execute(UpdateMinMaxFrameWidth);
            Execute(UpdateMinMaxMilliFramesPerSecond);
        }

        private void UpdateMinMaxFrameHeight()
        {
            MinMaxFrameHeight = _channel.MinMaxFrameHeight;
        }

        private void UpdateMinMaxFrameWidth()
        {
            MinMaxFrameWidth = _channel.MinMaxFrameWidth;
        }

        private void UpdateMinMaxMilliFramesPerSecond()
        {
            MinMaxMilliFramesPerSecond = _channel.MinMaxMilliFramesPerSecond;
        }

        /// <summary>
        /// Swallows any exception from the action, so one failing min/max read does not stop the
        /// others.
        /// </summary>
        private void Execute(Action action)
        {
            try
            {
                action();
            }
            catch (Exception)
            {
                return;
            }
        }

        /// <summary>
        /// Iterates a copy of the alert list. For each alert, AlertOccurred fires first, then
        /// metadata built from the alert's tracking object when that object is present.
        /// </summary>
        private void OnAlertOccurred(object sender, EventArgs e)
        {
            List<Alert> alerts = CopyList(_channel.GetAlerts());
            foreach (Alert oldAlert in alerts)
            {
                Contract.DataClasses.Alert analyticsAlert = AlertConverter.Convert(_channel, oldAlert);

                AlertOccurred?.Invoke(this, analyticsAlert);

                // in newer SDK versions, Alert.TObject is always 'null'
                // -> Also send MetaData based on Alert (backward compatibility)
                if (oldAlert.TObject != null)
                {
                    RaiseMetaDataAvailable(MetaDataConverter.ConvertAlert(oldAlert));
                }
            }
        }

        /// <summary>
        /// State is refreshed before the event fires. As in the active adapter, the original SDK
        /// sender is passed on.
        /// </summary>
        private void OnChannelStateChanged(object sender, EventArgs e)
        {
            ChannelState = _channel.GetChannelState;
            ChannelStateChanged?.Invoke(sender, ChannelState);
        }

        /// <summary>
        /// One ErrorOccured event per SDK error entry, with this adapter as sender.
        /// </summary>
        private void OnErrorOccurred(object sender, EventArgs e)
        {
            _channel.GetErrorList().ForEach(error => ErrorOccured?.Invoke(this, error));
        }

        /// <summary>
        /// Parameterless drain. The SDK MetaDataAvailable event is the only path that delivers
        /// metadata for this adapter.
        /// </summary>
        private void OnMetaDataAvailable(object sender, EventArgs e) => ExternalChannel_MetaDataAvailable();

        private void OnChannelChanged(object sender, EventArgs e)
        {
            UpdateProperties();
            ChannelChanged?.Invoke(this, e);
        }

        #endregion private methods

        /*
         *
         * OVERRIDES FROM SEETEC CHANNEL
         *
         */

        #region overrides from SeeTec channel

        public override bool Enabled
        {
            get => _channel.Enabled;
            set => _channel.Enabled = value;
        }

        public override string GetErrorDescription(int errorNumber) => _channel.GetErrorDescription(errorNumber);

        public override void SetCredentials(string username, string password) => _channel.SetCredentials(username, password);

        public override void SetExternalServiceParameters(string hostOrIp, int port) => _channel.SetExternalServiceParameters(hostOrIp, port);

        public override void SetGenericParameters(IEnumerable<Tuple<string, string>> parameters) => _channel.GenericParameters = parameters.ToList();

        /// <summary>
        /// Only the first rule whose third-party ID matches gets the Lanratra ID. When nothing
        /// matches, the call has no effect.
        /// </summary>
        public override void SetLanratraRuleId(string ruleThirdPartyId, long lanratraId)
        {
            Rule rule = _channel.Rules.FirstOrDefault(r => r.ThirdPartyID == ruleThirdPartyId);
            if (rule != null)
            {
                rule.ID = lanratraId;
            }
        }

        /// <summary>
        /// Gibt alle Regeln des Kanals zurück
        /// </summary>
        public override IEnumerable<Contract.DataClasses.Rule> GetRules() => _channel.Rules.ConvertAll(RuleConverter.Convert);

        /// <summary>
        /// Stores the new lane only in the base LprLanes collection.
        /// </summary>
        public override Contract.DataClasses.LprLane CreateLprLane(string id, string name, System.Windows.Rect area, bool enabled)
        {
            Contract.DataClasses.LprLane lane = new Contract.DataClasses.LprLane(id, name, area, enabled);
            LprLanes.Add(lane);
            return lane;
        }

        /// <summary>
        /// Reads and writes go straight to the SDK channel. Among the two adapters, only the
        /// passive one exposes the camera endpoint.
        /// </summary>
        public override System.Net.IPEndPoint CameraEndpoint
        {
            get => _channel.CameraEndpoint;
            set => _channel.CameraEndpoint = value;
        }

        #endregion overrides from SeeTec channel

        /// <summary>
        /// Converts and raises each entry of a snapshot of the SDK metadata list, one event per
        /// entry.
        /// </summary>
        private void ExternalChannel_MetaDataAvailable()
        {
            List<MetaData> extMetaData = CopyList(_channel.GetMetaDataList());
            foreach (MetaData md in extMetaData)
            {
                RaiseMetaDataAvailable(md);
            }
        }

        private void RaiseMetaDataAvailable(MetaData metaData)
        {
            RaiseMetaDataAvailable(MetaDataConverter.Convert(metaData));
        }

        private void RaiseMetaDataAvailable(Contract.DataClasses.MetaData<Contract.DataClasses.ObjectTrackingData> metaData)
        {
            MetaDataAvailable?.Invoke(this, metaData);
        }

        private static List<T> CopyList<T>(List<T> sourceList) => new List<T>(sourceList);
    }

    #endregion PassiveChannelAdapter


    #region MetaDataConverter

    /// <summary>
    /// Builds contract metadata from SDK metadata or from a single alert. Every tracking object is
    /// translated field by field.
    /// </summary>
    internal static class MetaDataConverter
    {
        /// <summary>
        /// The time goes through TimeConversion, and each SDK target is converted with the private
        /// overload, keeping the list order.
        /// </summary>
        internal static Contract.DataClasses.MetaData<Contract.DataClasses.ObjectTrackingData> Convert(MetaData metaData)
        {
            return new Contract.DataClasses.MetaData<Contract.DataClasses.ObjectTrackingData>(TimeConversion.LongToDateTime(metaData.Time),
                                                                                              metaData.Targets.ConvertAll(Convert));
        }

        /// <summary>
        /// Wraps the alert's single tracking object in a one-element metadata list stamped with the
        /// alert time. The callers invoke this only when TObject is not null.
        /// </summary>
        internal static Contract.DataClasses.MetaData<Contract.DataClasses.ObjectTrackingData> ConvertAlert(Alert oldAlert)
        {
            return new Contract.DataClasses.MetaData<Contract.DataClasses.ObjectTrackingData>(TimeConversion.LongToDateTime(oldAlert.TimeOfEvent),
                                                                                              new List<Contract.DataClasses.ObjectTrackingData>() { Convert(oldAlert.TObject) });
        }

        /// <summary>
        /// Keys the contract object by the SDK object's ID and assigns each tracking property one
        /// to one.
        /// </summary>
        private static Contract.DataClasses.ObjectTrackingData Convert(TrackingObject trackingObject)
        {
            return new Contract.DataClasses.ObjectTrackingData(trackingObject.ID)
            {
                BoundingBox = trackingObject.Boundingbox,
                CenterOfHead = trackingObject.CenterOfHead,
                CenterOfMass = trackingObject.CenterOfMass,
                CenterOfFeet = trackingObject.CenterOfFeet,
                Velocity = trackingObject.Velocity,
                Age = trackingObject.Age,
                IdInLastFrame = trackingObject.IdInLastFrame,
                ParentIds = trackingObject.ParentIds,
                BreakingRule = trackingObject.BreakingRule,
                PredictInMs = trackingObject.PredictInMs,
                HistoryPath = trackingObject.HistoryPath,
                Classification = trackingObject.Classification,
                SubtypeHuman = trackingObject.SubtypeHuman,
                SubtypeVehicle = trackingObject.SubtypeVehicle
            };
        }
    }

    #endregion MetaDataConverter


    #region PluginAdapter

    /// <summary>
    /// Wrapper für den SeeTec Plugin
    /// </summary>
    public class PluginAdapter : LanratraAnalytics.Device
    {
        /// <summary>
        /// Wrapped SDK device. It supplies plugin info, channel creation and the authoritative
        /// channel list for synchronisation.
        /// </summary>
        private readonly ApiDevice _device;

        /// <summary>
        /// Channel adapters handed out by this plugin. Every addition goes through AddChannel, so
        /// the list holds at most one adapter per third-party ID.
        /// </summary>
        private readonly List<LanratraAnalytics.Channel> _channels;


        #region constructor

        /// <summary>
        /// Plugin info is copied once, and the name gets a compatibility suffix. Object tracking is
        /// always reported as available and LPR as unavailable, whatever the device.
        /// </summary>
        public PluginAdapter(ApiDevice device)
        {
            _channels = new List<LanratraAnalytics.Channel>();
            _device = device;
            _device.DeviceChanged += Plugin_DeviceChanged;
            _device.ErrorOccurred += Plugin_ErrorOccurred;
            PluginName = _device.PluginName + " (VcaApi Compatibility Mode)";
            PluginManufacturer = _device.PluginManufacture;
            PluginVersion = _device.PluginVersion;
            IsObjectTrackingAvailable = true;
            IsLprAvailable = false;
        }

        #endregion constructor


        #region private methods

        /// <summary>
        /// The SDK error arguments are discarded. Every device error is reported as code -1, which
        /// GetErrorDescription maps to "Critical error.".
        /// </summary>
        private void Plugin_ErrorOccurred(object sender, EventArgs e)
        {
            ErrorOccurred?.Invoke(this, -1);
        }

        private void Plugin_DeviceChanged(object sender, EventArgs e)
        {
            DeviceChanged?.Invoke(this, e);
        }

        /// <summary>
        /// DeviceLocal yields an active adapter. Every other plugin type yields a passive adapter.
        /// </summary>
        private LanratraAnalytics.Channel CreateChannelAdapter(ApiChannel channel)
        {
            return _device.PluginType != DeviceType.DeviceLocal ? new PassiveChannelAdapter(channel) : new ActiveChannelAdapter(channel);
        }

        #endregion private methods

        /*
         *  OVERRIDES FROM SeeTec DEVICE
         */

        #region overrides from SeeTec device

        public override int Init() => _device.Init();

        /// <summary>
        /// The SDK creates the channel and the new adapter goes through AddChannel. Any existing
        /// adapter with the same third-party ID is therefore removed and disposed in favour of the
        /// new one.
        /// </summary>
        public override LanratraAnalytics.Channel CreateNewChannel(string name, long id, string hostOrIp, int port)
        {
            ApiChannel vcaChannel = _device.CreateNewChannel(name, id, hostOrIp, port);
            LanratraAnalytics.Channel analyticsChannel = CreateChannelAdapter(vcaChannel);
            AddChannel(analyticsChannel);

            return analyticsChannel;
        }

        /// <summary>
        /// Gibt alle Kanäle diesen Plugins zurück
        /// </summary>
        public override IEnumerable<LanratraAnalytics.Channel> GetChannels()
        {
            // Resynchronises with the SDK's channel list on every call. AsReadOnly returns a
            // wrapper over the live list, so later synchronisations show through a previously
            // returned collection.
            SynchronizeChannels();

            return _channels.AsReadOnly();
        }

        /// <summary>
        /// Example: with adapters A ("cam1") and B ("cam2") held, adding C ("cam1") removes and
        /// disposes A, leaving B then C. The comparison is ordinal, so "Cam1" would not replace
        /// "cam1".
        /// </summary>
        private void AddChannel(LanratraAnalytics.Channel newChannel)
        {
            List<LanratraAnalytics.Channel> sameThirdPartyChannels = _channels.FindAll(c => HaveSameThirdPartyId(newChannel, c));
            foreach (LanratraAnalytics.Channel channel in sameThirdPartyChannels)
            {
                _channels.Remove(channel);
                channel.Dispose();
            }

            _channels.Add(newChannel);
        }

        /// <summary>
        /// Removal runs before addition, so adapters for channels that have vanished from the SDK
        /// are disposed before adapters for new SDK channels are created.
        /// </summary>
        private void SynchronizeChannels()
        {
            RemoveSuperfluousChannels();
            AddMissingChannels();
        }

        /// <summary>
        /// Starts from all held adapters and strikes out each one that some SDK channel matches by
        /// third-party ID. Example: held "a", "b", "c" with SDK channels "b", "c" leaves "a", which
        /// is removed and disposed.
        /// </summary>
        private void RemoveSuperfluousChannels()
        {
            List<LanratraAnalytics.Channel> superfluousChannels = new List<LanratraAnalytics.Channel>(_channels);
            foreach (ApiChannel externalChannel in _device.Channels)
            {
                superfluousChannels.RemoveAll(c => HaveSameThirdPartyId(externalChannel, c));
            }

            foreach (LanratraAnalytics.Channel channel in superfluousChannels)
            {
                _channels.Remove(channel);
                channel.Dispose();
            }
        }

        /// <summary>
        /// Checks SDK channels only against the adapters already held, not against each other. The
        /// new adapters are collected first and then added one by one through AddChannel.
        /// </summary>
        private void AddMissingChannels()
        {
            List<LanratraAnalytics.Channel> missingChannels = new List<LanratraAnalytics.Channel>();
            foreach (ApiChannel externalChannel in _device.Channels)
            {
                if (_channels.Any(c => HaveSameThirdPartyId(externalChannel, c)))
                    continue;

                missingChannels.Add(CreateChannelAdapter(externalChannel));
            }

            missingChannels.ForEach(AddChannel);
        }

        /// <summary>
        /// Hilfs-Methode zum Überprüfen
        /// </summary>
        private static bool HaveSameThirdPartyId(LanratraAnalytics.Channel channelA, LanratraAnalytics.Channel channelB)
        {
            // Ordinal, case-sensitive comparison. Two null IDs count as equal, while a null ID and
            // a non-null ID do not.
            return string.Equals(channelA.ThirdPartyId, channelB.ThirdPartyId, StringComparison.Ordinal);
        }

        /// <summary>
        /// Hilfs-Methode zum Überprüfen
        /// </summary>
        private static bool HaveSameThirdPartyId(ApiChannel channelA, LanratraAnalytics.Channel channelB)
        {
            // Same ordinal rule, applied between an SDK channel's ThirdpartyID and an adapter's
            // ThirdPartyId.
            return string.Equals(channelA.ThirdpartyID, channelB.ThirdPartyId, StringComparison.Ordinal);
        }

        public override string GetErrorDescription(int errorNumber)
        {
            // Only -1, the code raised by Plugin_ErrorOccurred, has a text. Any other number, such
            // as 5, gives "Unknown error 5".
            switch (errorNumber)
            {
                case -1:
                    return "Critical error.";
                default:
                    return $"Unknown error {errorNumber}";
            }
        }

        public override void SetCredentials(string username, string password)
        {
            // Forwards device-level credentials to the SDK device. Channels have their own
            // SetCredentials.
            _device.SetCredentials(username, password);
        }

        public override void SetExternalServiceParameters(string hostOrIp, int port)
        {
            _device.SetExternalServiceParameters(hostOrIp, port);
        }

        #endregion overrides from SeeTec device
    }

    #endregion PluginAdapter


    #region RuleConverter

    /// <summary>
    /// Static helpers that translate an SDK rule, its type and its polygon primitives into contract
    /// types.
    /// </summary>
    internal static class RuleConverter
    {
        /// <summary>
        /// Copies name, flags, IDs and description, maps the type, and converts each primitive in
        /// order.
        /// </summary>
        internal static Contract.DataClasses.Rule Convert(Rule oldRule)
        {
            return new Contract.DataClasses.Rule(oldRule.Name)
            {
                Enabled = oldRule.Enabled,
                Description = oldRule.Description,
                Id = oldRule.ID,
                ThirdPartyId = oldRule.ThirdPartyID,
                Type = ConvertRuleType(oldRule.Type),
                Primitives = oldRule.Primitives.ConvertAll(ConvertRulePrimitive)
            };
        }

        private static Contract.Enums.RuleType ConvertRuleType(RuleType oldRuleType)
        {
            // Three SDK rule types are mapped explicitly. Every other SDK value falls through to
            // PassesArea.
            switch (oldRuleType)
            {
                case RuleType.RuleAllInfoInAll:
                    return Contract.Enums.RuleType.InArea;
                case RuleType.RuleEnterLimitedById:
                    return Contract.Enums.RuleType.EntersArea;
                case RuleType.RuleLeaveLimitedById:
                    return Contract.Enums.RuleType.LeavesArea;
                default:
                    return Contract.Enums.RuleType.PassesArea;
            }
        }

        private static Contract.DataClasses.RulePrimitive ConvertRulePrimitive(RulePrimitive oldRulePrimitive)
        {
            // Copies the points into a new list, so the contract primitive has its own list
            // instance.
            return new Contract.DataClasses.RulePrimitive
            {
                PolyPoints = new List<System.Windows.Point>(oldRulePrimitive.PolyPoints)
            };
        }
    }

    #endregion RuleConverter


    #region TimeConversion

    internal static class TimeConversion
    {
        /// <summary>
        /// Umwandeln von time_t in DateTime (es wird mit dem DateTimeKind Local gearbeitet, falls überhaupt UTC zurück kommt)
        /// </summary>
        /// <param name="time">Die Zeit in Millisekunden, seit dem 1.1.1970 UTC</param>
        internal static DateTime LongToDateTime(long time)
        {
            try
            {
                // Values of long.MaxValue - 1 and above skip the conversion. Example: 1000 gives
                // 1970-01-01 00:00:01 UTC, then shifted to local time, and -1000 gives one second
                // before the epoch.
                if (time < long.MaxValue - 1)
                {
                    DateTime nativeTimestamp = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                    TimeSpan timeSpan = TimeSpan.FromMilliseconds(time);

                    // Converts the UTC result to the machine's local zone, so the returned
                    // DateTime has Kind Local.
                    return TimeZoneInfo.ConvertTimeFromUtc(nativeTimestamp + timeSpan, TimeZoneInfo.Local);
                }

                // This line is reached only for the two largest long values, where time is
                // positive, so it returns DateTime.MaxValue.
                return time > 0 ? DateTime.MaxValue : DateTime.MinValue;
            }
            catch (OverflowException)
            {
                // Thrown by TimeSpan.FromMilliseconds when the value exceeds the TimeSpan range.
                // The sign then picks MaxValue or MinValue.
                return time > 0 ? DateTime.MaxValue : DateTime.MinValue;
            }
            catch (System.ArgumentOutOfRangeException)
            {
                // Raised when the epoch plus the span falls outside the years DateTime supports.
                // Positive inputs map to MaxValue and others to MinValue.
                return time > 0 ? DateTime.MaxValue : DateTime.MinValue;
            }
        }
    }

    #endregion TimeConversion
}
