using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace NorneFen.Network
{
	/// <summary>ClientApi derived class for test that answers requests with dummy responses after a random delay.</summary>
	public class ClientTest : ClientApi
	{
		public bool testCreateUser = false;
		public override string	clientType	{ get { return "Test"; } }

		/// <summary>Reports the connection as established immediately.</summary>
		public override void Connect()
		{
			OnConnected(string.Empty);
		}

		/// <summary>Reports the connection as closed immediately.</summary>
		public override void Disconnect()
		{
			OnDisconnected(string.Empty);
		}

		protected override void _SendRequest(RequestPacket request)
		{
			StartCoroutine(ProcessResponse(request));
		}

		IEnumerator ProcessResponse(RequestPacket request)
		{
			// Only the id is kept across the wait, and the request is looked up again afterwards;
			// a request gone meanwhile gets no reply.
			int	packetId = request.packetId;

			// test wait
			yield return UnityUtil.WaitForSeconds(Random.Range(0.1f, 1.0f), true);

			request = NetworkManager.instance.GetRequest(packetId);
			if (request == null)
				yield break;

			ResponsePacket	response;
			response = request.packetData.NewDummyResponse();
			response.packetId		= request.packetId;
			response.isLastPacket	= true;

			if (response.packetData is AuthenticateResponse)
				TestCreateUser(response.packetData as AuthenticateResponse);

			OnReceive(response);
		}

		public void TestCreateUser(AuthenticateResponse responsePacket)
		{
			// A fresh Guid makes each test login look like a newly created user.
			responsePacket.UserId = System.Guid.NewGuid();
			responsePacket.AuthResult = AuthenticateResult.Created;
		}
	}
}
