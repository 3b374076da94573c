// Plain stand-in for Microsoft.MixedReality.WebRTC.DataChannel (not served): a labelled, ordered message channel;
// what one end sends is raised, as a copy, on the other end's MessageReceived
// (synchronously, so in sending order).
using System;

namespace Microsoft.MixedReality.WebRTC
{
    public class DataChannel
    {
        internal DataChannel(string label, bool ordered, bool reliable)
        {
            Label = label;
            Ordered = ordered;
            Reliable = reliable;
        }

        internal DataChannel Peer { get; set; }

        public string Label { get; private set; }
        public bool Ordered { get; private set; }
        public bool Reliable { get; private set; }

        public event Action<byte[]> MessageReceived;

        public void SendMessage(byte[] message)
        {
            DataChannel peer = Peer;
            if (peer == null)
                throw new InvalidOperationException("Cannot send a message through a data channel that is not open.");
            byte[] copy = (byte[])message.Clone();
            peer.MessageReceived?.Invoke(copy);
        }
    }
}
