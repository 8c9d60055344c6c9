// Stand-in for Photon's ExitGames.Client.Photon.PhotonPeer: a client's connection to a Photon
// server, which reports to its listener only from inside Service. The game's servers are not
// part of this player: Connect starts connecting, and the next Service reports that no server
// answered (a DebugReturn error, then the Disconnect status), so the peer never gets connected.
using System.Collections.Generic;

namespace ExitGames.Client.Photon
{
	public class PhotonPeer
	{
		private readonly IPhotonPeerListener mListener;
		private readonly ConnectionProtocol mProtocol;
		private PeerStateValue mPeerState = PeerStateValue.Disconnected;
		private string mServerAddress = string.Empty;

		/// <summary>Status changes waiting for the next Service, in the order they happened.</summary>
		private readonly List<StatusCode> mPendingStatus = new List<StatusCode>();

		public PhotonPeer(IPhotonPeerListener listener, ConnectionProtocol protocolType)
		{
			mListener = listener;
			mProtocol = protocolType;
		}

		public PeerStateValue PeerState
		{
			get { return mPeerState; }
		}

		/// <summary>
		/// Starts connecting to the address (host:port, with the protocol's scheme for web
		/// sockets). Returns false when the peer is not disconnected.
		/// </summary>
		public bool Connect(string serverAddress, string applicationName)
		{
			if (mPeerState != PeerStateValue.Disconnected)
			{
				Report(DebugLevel.WARNING, "Connect() ignored: the peer is " + mPeerState + ".");
				return false;
			}

			mServerAddress = serverAddress ?? string.Empty;
			mPeerState = PeerStateValue.Connecting;
			return true;
		}

		/// <summary>Starts closing the connection; the next Service reports Disconnect.</summary>
		public void Disconnect()
		{
			if (mPeerState == PeerStateValue.Disconnected || mPeerState == PeerStateValue.Disconnecting)
				return;

			mPeerState = PeerStateValue.Disconnecting;
		}

		/// <summary>
		/// Starts the key exchange with the server: possible only while connected, and then
		/// answered on the next Service with EncryptionFailedToEstablish, as no server takes part.
		/// </summary>
		public bool EstablishEncryption()
		{
			if (mPeerState != PeerStateValue.Connected)
				return false;

			mPendingStatus.Add(StatusCode.EncryptionFailedToEstablish);
			return true;
		}

		/// <summary>Sends an operation; possible only while connected.</summary>
		public bool OpCustom(byte customOpCode, Dictionary<byte, object> customOpParameters, bool sendReliable, byte channelId, bool encrypt)
		{
			if (mPeerState != PeerStateValue.Connected)
			{
				Report(DebugLevel.ERROR, "OpCustom(" + customOpCode + ") not sent: the peer is " + mPeerState + ".");
				return false;
			}
			return true;
		}

		/// <summary>Sends only the acknowledgements; there are some to send only while connected.</summary>
		public bool SendAcksOnly()
		{
			return mPeerState == PeerStateValue.Connected;
		}

		/// <summary>
		/// Moves the connection on and hands what happened to the listener: a connection being
		/// opened finds no server, one being closed is closed.
		/// </summary>
		public void Service()
		{
			if (mPeerState == PeerStateValue.Connecting)
			{
				mPeerState = PeerStateValue.Disconnected;
				Report(DebugLevel.ERROR, "Connect to '" + mServerAddress + "' (" + mProtocol + ") failed: no server answers.");
				mPendingStatus.Add(StatusCode.Disconnect);
			}
			else if (mPeerState == PeerStateValue.Disconnecting)
			{
				mPeerState = PeerStateValue.Disconnected;
				mPendingStatus.Add(StatusCode.Disconnect);
			}

			while (mPendingStatus.Count > 0)
			{
				StatusCode statusCode = mPendingStatus[0];
				mPendingStatus.RemoveAt(0);
				if (mListener != null)
					mListener.OnStatusChanged(statusCode);
			}
		}

		private void Report(DebugLevel level, string message)
		{
			if (mListener != null)
				mListener.DebugReturn(level, "PhotonPeer." + message);
		}
	}
}
