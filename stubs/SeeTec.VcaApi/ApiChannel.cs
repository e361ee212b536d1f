// Stands in for the VCA plugin API (SeeTec.VcaApi): the channel base class a plugin derives from,
// with the members the Lanratra analytics adapter calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Threading.Tasks;
using Lanratra.Analytics.Contract.Enums;

namespace SeeTec.VcaApi
{
    /// <summary>
    /// One analysed stream of a plugin. The alerts, metadata and errors of the last processed frame
    /// wait in GetAlerts, GetMetaDataList and GetErrorList until the next frame is processed.
    /// </summary>
    public abstract class ApiChannel : IDisposable
    {
        private readonly ApiDevice _device;
        private readonly List<Alert> _alerts = new List<Alert>();
        private readonly List<MetaData> _metaData = new List<MetaData>();
        private readonly List<int> _errors = new List<int>();
        private List<Tuple<string, string>> _genericParameters = new List<Tuple<string, string>>();
        private Task _pending = Task.FromResult(0);

        /// <summary>
        /// The plugin's own id of the channel is the caller's id as text.
        /// </summary>
        protected ApiChannel(ApiDevice device, string name, long id)
        {
            _device = device;
            Name = name;
            ID = id;
            ThirdpartyID = id.ToString(CultureInfo.InvariantCulture);
        }

        public event EventHandler AlertOccurred;

        public event EventHandler ChannelStateChanged;

        public event EventHandler ErrorOccured;

        /// <summary>
        /// Raised by plugins that pull their own stream when they have new metadata.
        /// </summary>
        public event EventHandler MetaDataAvailable;

        public event EventHandler ChannelChanged;

        public string Name { get; set; }

        public long ID { get; set; }

        public string ThirdpartyID { get; set; }

        public ChannelState GetChannelState { get; private set; } = ChannelState.UNKNOWN_STATE;

        public Tuple<int, int> MinMaxFrameWidth { get; protected set; }

        public Tuple<int, int> MinMaxFrameHeight { get; protected set; }

        public Tuple<uint, uint> MinMaxMilliFramesPerSecond { get; protected set; }

        public bool Enabled { get; set; } = true;

        public List<Rule> Rules { get; } = new List<Rule>();

        public MetaDataMode SendingMetaData { get; set; }

        public IPEndPoint CameraEndpoint { get; set; }

        public List<Tuple<string, string>> GenericParameters
        {
            get => _genericParameters;
            set
            {
                _genericParameters = value;
                ChannelChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public abstract int InitActiveChannel(int width, int height, int numberOfColors);

        public abstract int InitPassiveChannel();

        public abstract string GetErrorDescription(int errorNumber);

        public virtual void SetCredentials(string username, string password)
        {
        }

        public virtual void SetExternalServiceParameters(string hostOrIp, int port)
        {
        }

        public List<Alert> GetAlerts() => _alerts;

        public List<MetaData> GetMetaDataList() => _metaData;

        public List<int> GetErrorList() => _errors;

        public MetaData ProcessFrame(byte[] frame, long timeStamp) => Process(frame, timeStamp);

        /// <summary>
        /// Queues the frame behind the ones before it and hands the metadata to the callback when done.
        /// </summary>
        public void ProcessFrameAsync(byte[] frame, long timeStamp, Action<object> callback)
        {
            byte[] copy = (byte[])frame.Clone();
            lock (_metaData)
            {
                _pending = _pending.ContinueWith(previous => callback(Process(copy, timeStamp)));
            }
        }

        public virtual void Dispose() => _device.RemoveChannel(this);

        /// <summary>
        /// Analyses one frame: adds its alerts and error numbers to the lists and returns its metadata,
        /// or null when the frame could not be analysed.
        /// </summary>
        protected abstract MetaData Analyse(byte[] frame, long timeStamp, List<Alert> alerts, List<int> errors);

        /// <summary>
        /// For plugins that pull their own stream: analyses one frame of it like ProcessFrame and raises
        /// MetaDataAvailable when the frame gave metadata.
        /// </summary>
        protected void ProcessStreamFrame(byte[] frame, long timeStamp)
        {
            if (Process(frame, timeStamp) != null)
            {
                MetaDataAvailable?.Invoke(this, EventArgs.Empty);
            }
        }

        protected void SetChannelState(ChannelState state)
        {
            GetChannelState = state;
            ChannelStateChanged?.Invoke(this, EventArgs.Empty);
        }

        private MetaData Process(byte[] frame, long timeStamp)
        {
            lock (_alerts)
            {
                _alerts.Clear();
                _metaData.Clear();
                _errors.Clear();
                MetaData metaData = Analyse(frame, timeStamp, _alerts, _errors);
                if (metaData != null)
                {
                    _metaData.Add(metaData);
                }

                if (_errors.Count > 0)
                {
                    ErrorOccured?.Invoke(this, EventArgs.Empty);
                    _device.RaiseError();
                }

                if (_alerts.Count > 0)
                {
                    AlertOccurred?.Invoke(this, EventArgs.Empty);
                }

                return metaData;
            }
        }
    }
}
