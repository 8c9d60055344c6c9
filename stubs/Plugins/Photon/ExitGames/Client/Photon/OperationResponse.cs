// Stand-in for Photon's ExitGames.Client.Photon.OperationResponse: the server's reply to an
// operation, with its code and its parameters keyed by byte.
using System.Collections.Generic;

namespace ExitGames.Client.Photon
{
	public class OperationResponse
	{
		public byte OperationCode;
		public Dictionary<byte, object> Parameters = new Dictionary<byte, object>();
	}
}
