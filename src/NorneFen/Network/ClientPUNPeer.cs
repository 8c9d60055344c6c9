using System.Collections.Generic;
using ExitGames.Client.Photon;

namespace NorneFen.Network
{
	/// <summary>
	/// ClientPUN's connection: wraps a Photon peer that reports to the given listener, and can be
	/// reset to a fresh peer after a disconnection.
	/// </summary>
	public class ClientPUNPeer
	{
		private IPhotonPeerListener mListener;
		private ConnectionProtocol mProtocol;
		private PhotonPeer mPeer;

		public ClientPUNPeer(IPhotonPeerListener listener, ConnectionProtocol protocol)
		{
			mListener = listener;
			mProtocol = protocol;
			mPeer = new PhotonPeer(listener, protocol);
		}

		public PeerStateValue PeerState { get { return mPeer.PeerState; } }

		/// <summary>Starts the key exchange; the listener gets EncryptionEstablished or EncryptionFailedToEstablish.</summary>
		public bool EstablishEncryption()
		{
			return mPeer.EstablishEncryption();
		}

		/// <summary>Starts connecting; the listener gets Connect when done.</summary>
		public bool Connect(string serverAddress, string applicationName)
		{
			return mPeer.Connect(serverAddress, applicationName);
		}

		/// <summary>Starts disconnecting; the listener gets Disconnect when done.</summary>
		public void Disconnect()
		{
			mPeer.Disconnect();
		}

		/// <summary>
		/// Services the peer once more, so the callbacks it still holds (the Disconnect status)
		/// reach the listener, then replaces it with a fresh peer for the next Connect.
		/// </summary>
		public void Reset()
		{
			mPeer.Service();
			mPeer = new PhotonPeer(mListener, mProtocol);
		}

		public bool OpCustom(byte customOpCode, Dictionary<byte, object> customOpParameters, bool sendReliable, byte channelId, bool encrypt)
		{
			return mPeer.OpCustom(customOpCode, customOpParameters, sendReliable, channelId, encrypt);
		}

		/// <summary>Sends what is queued and dispatches what was received to the listener.</summary>
		public void Service()
		{
			mPeer.Service();
		}

		/// <summary>Sends only acknowledgements, keeping the connection alive in the background.</summary>
		public bool SendAcksOnly()
		{
			return mPeer.SendAcksOnly();
		}
	}
}
