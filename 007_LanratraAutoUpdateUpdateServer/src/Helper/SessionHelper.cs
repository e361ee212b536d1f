/*
 * Tracks client sessions and caps how many may download at once. Each call identifies the caller
 * by a sessionId request header or, failing that, by its IP address. _clients holds the last
 * ClientInformation for each id and _downloadingSessionIds holds the ids that have a slot; both
 * are guarded by locking _clients. Sessions whose LastSeen is older than five minutes are dropped
 * from both collections when a new slot is asked for.
 */
using Lanratra.AutoUpdate.Base.Serializable;
using SolneDor.Base;
using SolneDor.BusinessLogic;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.ServiceModel.Web;

namespace Lanratra.AutoUpdate.UpdateServer.Helper
{
    public class SessionHelper
    {
        /// <summary>
        /// IsDownloadSlotAvailable answers false once this many ids hold slots.
        /// </summary>
        private const int MAX_PARALLEL_DOWNLOAD_SLOTS = 50;
        private const int MAX_SESSION_TIMEOUT_MINUTES = 5;

        private readonly ILogger _log = LoggerFactory.GetLogger(typeof(SessionHelper));
        private readonly IRemoteEndpointReader _remoteEndpointReader;
        private readonly Dictionary<string, ClientInformation> _clients = new Dictionary<string, ClientInformation>();
        /// <summary>
        /// Ids that hold a download slot; it is a HashSet, so reserving twice keeps a single slot.
        /// </summary>
        private readonly HashSet<string> _downloadingSessionIds = new HashSet<string>();

        public SessionHelper(IRemoteEndpointReader remoteEndpointReader)
        {
            _remoteEndpointReader = remoteEndpointReader ?? throw new ArgumentNullException(nameof(remoteEndpointReader));
        }

        /// <summary>
        /// Example: with 50 slots held and none expired, a new session gets false while any of
        /// those 50 still gets true. This check only answers; ReserveClientDownloadSlot takes the
        /// slot and does not check the cap itself.
        /// </summary>
        public bool IsDownloadSlotAvailable()
        {
            var clientSessionId = this.GetClientSessionId();

            // A session that already holds a slot always gets true, so a client with a running
            // download is never turned away by the cap. The slots are guarded by the lock the
            // purge holds on _clients.
            lock (_clients)
            {
                if (_downloadingSessionIds.Contains(clientSessionId))
                {
                    return true;
                }
            }

            // Expired sessions are purged before counting, so their slots are freed for this
            // caller.
            this.RemoveExpiredSessions();

            if (_downloadingSessionIds.Count >= MAX_PARALLEL_DOWNLOAD_SLOTS)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Only ids present in _clients can expire, and an entry with a null ClientInformation
        /// never does. Failures are logged and not rethrown.
        /// </summary>
        private void RemoveExpiredSessions()
        {
            try
            {
                var toBeRemovedSessions = new List<string>();

                lock (_clients)
                {
                    // Iterates over a copy of the keys and removes entries after the loop, so the
                    // dictionary is not changed while it is being read.
                    foreach (var key in _clients.Keys.ToList())
                    {
                        ClientInformation information = _clients[key];
                        if (information != null && DateTime.Now - information.LastSeen > TimeSpan.FromMinutes(MAX_SESSION_TIMEOUT_MINUTES))
                        {
                            _log.Info(
                                nameof(RemoveExpiredSessions),
                                $"Session of client {information.IPAdress} is expired. Client timed out."
                            );

                            toBeRemovedSessions.Add(key);
                        }
                    }

                    if (toBeRemovedSessions.Any())
                    {
                        foreach (var toBeDeletedSessionId in toBeRemovedSessions)
                        {
                            if (_clients.ContainsKey(toBeDeletedSessionId))
                            {
                                _clients.Remove(toBeDeletedSessionId);
                            }

                            _downloadingSessionIds.Remove(toBeDeletedSessionId);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                _log.Error(
                    nameof(RemoveExpiredSessions),
                    $"Exception! Message: {e}");
            }
        }

        public void ReserveClientDownloadSlot()
        {
            var clientSessionId = this.GetClientSessionId();
            if (clientSessionId != null)
            {
                lock (_clients)
                {
                    this._downloadingSessionIds.Add(clientSessionId);
                }
            }
        }

        public void ReleaseClientDownloadSlot()
        {
            var clientSessionId = this.GetClientSessionId();

            lock (_clients)
            {
                if (clientSessionId != null && _downloadingSessionIds.Contains(clientSessionId))
                {
                    _downloadingSessionIds.Remove(clientSessionId);
                }
            }
        }

        /// <summary>
        /// Adds or overwrites the entry for the caller's session; expiry is judged on the LastSeen
        /// of the object stored here.
        /// </summary>
        public void RefreshClientInformation(ClientInformation clientInformation)
        {
            var sessionId = this.GetClientSessionId();

            lock (_clients)
            {
                if (!_clients.ContainsKey(sessionId))
                {
                    _log.Info(
                        nameof(RefreshClientInformation),
                        $"Client {clientInformation.IPAdress} is newly registered with sessionId {sessionId}.");
                }

                _clients[sessionId] = clientInformation;
            }
        }

        /// <summary>
        /// The header takes precedence over the IP address, so several clients behind one address
        /// can hold separate sessions if they send distinct ids.
        /// </summary>
        private string GetClientSessionId()
        {
            WebHeaderCollection headerCollection = WebOperationContext.Current?.IncomingRequest?.Headers;
            if (headerCollection != null && headerCollection["sessionId"] != null)
            {
                return headerCollection["sessionId"];
            }

            return _remoteEndpointReader.GetIpAddress();
        }

        /// <summary>
        /// Returns null when the caller's session has no stored entry, including after it has
        /// expired.
        /// </summary>
        public ClientInformation GetClientInformationBySessionId()
        {
            string sessionId = GetClientSessionId();

            lock (_clients)
            {
                if (_clients.TryGetValue(sessionId, out ClientInformation sessionData))
                {
                    return sessionData;
                }

                return null;
            }
        }
    }
}
