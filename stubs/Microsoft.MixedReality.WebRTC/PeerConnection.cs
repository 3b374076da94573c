// Plain stand-in for Microsoft.MixedReality.WebRTC.PeerConnection (not served): no media and no network; two peers
// in this process are joined by Connect (in place of the offer/answer exchange through the signal server), and the
// data channels one opens appear on the other, carrying messages between them.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Microsoft.MixedReality.WebRTC
{
    public class PeerConnection : IDisposable
    {
        private readonly object _lock = new object();
        private PeerConnection _remote;

        public List<DataChannel> DataChannels { get; } = new List<DataChannel>();

        public bool IsConnected
        {
            get { return _remote != null; }
        }

        public event Action<DataChannel> DataChannelAdded;

        public void Connect(PeerConnection remote)
        {
            if (remote == null || remote == this)
                throw new ArgumentException("a remote peer is needed", nameof(remote));
            _remote = remote;
            remote._remote = this;
        }

        public Task<DataChannel> AddDataChannelAsync(string label, bool ordered, bool reliable)
        {
            if (_remote == null)
                throw new InvalidOperationException("The peer connection is not connected.");
            DataChannel local = new DataChannel(label, ordered, reliable);
            DataChannel remote = new DataChannel(label, ordered, reliable);
            local.Peer = remote;
            remote.Peer = local;
            Add(local);
            _remote.Add(remote);
            return Task.FromResult(local);
        }

        private void Add(DataChannel channel)
        {
            lock (_lock)
            {
                DataChannels.Add(channel);
            }
            DataChannelAdded?.Invoke(channel);
        }

        public void Close()
        {
            PeerConnection remote = _remote;
            _remote = null;
            if (remote != null && remote._remote == this)
                remote.Close();
            lock (_lock)
            {
                foreach (DataChannel channel in DataChannels)
                    channel.Peer = null;
                DataChannels.Clear();
            }
        }

        public void Dispose()
        {
            Close();
        }
    }
}
