/*
 * Wraps a RestSharp client that calls a remote server's HTTP API under the /vrageremote/ prefix.
 * Connect stores the key, builds the RestClient and pings. The first ping's reply raises Connected
 * or ConnectFailed, and later pings raise Disconnected when the reply is not "Pong". Every request
 * is built by CreateRequest, which adds a Date header and an HMAC-SHA1 Authorization header built
 * from a fresh random nonce. Each operation method checks for a client, sends one request and
 * hands the raw RestSharp response to the caller's callback. Because they are async void, their
 * argument exceptions go to the captured synchronization context rather than back to the caller,
 * and the methods cannot be awaited.
 */
using RestSharp;
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;

namespace VRage.RemoteClient.Core
{
	public class RemoteClient
	{
		/// <summary>
		/// Template for the request path and also for the text that is signed; for example
		/// "v1/server/ping" becomes "/vrageremote/v1/server/ping".
		/// </summary>
		private readonly string m_remoteUrl = "/vrageremote/{0}";
		public event EventHandler Connected;
		public event EventHandler Disconnected;
		public event EventHandler ConnectFailed;
		private RestClient m_client;
		/// <summary>
		/// True only between Connect and the completion of the ping it starts; PingServerAsync
		/// reads it to decide whether a reply settles a connect attempt or is a liveness check.
		/// </summary>
		private bool m_isConnecting;
		private bool m_isConnected;
		public bool IsConnecting { get { return m_isConnecting; } }
		public bool IsConnected { get { return m_isConnected; } }
		/// <summary>
		/// Null before Connect and after a failed or lost ping, and every operation method checks
		/// for that.
		/// </summary>
		public RestClient Client { get { return m_client; } }
		private readonly string m_pingResponse = "Pong";
		private readonly string m_pingResource = "v1/server/ping";
		private readonly string m_broadcastMessagesResource = "v1/session/chat";
		private readonly string m_poweredGridsResource = "v1/session/poweredGrids";
		private readonly string m_bannedPlayersResource = "v1/admin/bannedPlayers";
		private readonly string m_kickedPlayersResource = "v1/admin/kickedPlayers";
		private readonly string m_promotedPlayersResource = "v1/admin/promotedPlayers";
		/// <summary>
		/// Same path as m_serverHealthValuesResource; StopServer sends DELETE to it, while the
		/// health query sends GET.
		/// </summary>
		private readonly string m_runningServersResponse = "v1/server";
		private readonly string m_gridsResource = "v1/session/grids";
		private readonly string m_asteroidsResource = "v1/session/asteroids";
		private readonly string m_floatingObjectsResource = "v1/session/floatingObjects";
		private readonly string m_planetsResource = "v1/session/planets";
		private readonly string m_charactersResource = "v1/session/characters";
		private readonly string m_playersResource = "v1/session/players";
		private readonly string m_serverHealthValuesResource = "v1/server";
		private readonly string m_cheatersResource = "v1/admin/cheaters";
		/// <summary>
		/// Cryptographic random source for the per-request nonces.
		/// </summary>
		readonly RandomNumberGenerator random = RandomNumberGenerator.Create();
		/// <summary>
		/// Expected to be base64 text. It is decoded on every CreateRequest, so a malformed key
		/// only surfaces as a FormatException when the first request is built, inside the connect
		/// ping.
		/// </summary>
		private string m_securityKey;
		/// <summary>
		/// Holds the nonce of the most recent request; every CreateRequest overwrites it.
		/// </summary>
		private int m_nonce;

        /// <summary>
        /// Returns right away, and the outcome arrives only through the Connected or ConnectFailed
        /// events.
        /// </summary>
        public void Connect(Uri uri, string securityKey)
		{
			m_securityKey = securityKey;
			m_client = new RestClient(uri);
			m_isConnecting = true;
			// m_isConnecting is set first, so this ping's completion is handled as the connect
			// attempt rather than as a liveness check.
			PingServerAsync();
		}

		/// <summary>
		/// Also serves as a liveness check once connected: a reply other than "Pong" drops the
		/// client and raises Disconnected, while a matching reply changes nothing.
		/// </summary>
		public async void PingServerAsync()
		{
			if (m_client == null)
			{
				throw new InvalidOperationException("Client is not connected.");
			}

			var request = CreateRequest(m_pingResource, Method.Get);

			var response = await m_client.ExecuteAsync<PingResult>(request);
			// The flag is read after the await, so it reflects the state when the reply arrives.
			if (m_isConnecting)
			{
				m_isConnecting = false;
				// The null-conditional chain treats a transport failure, an error status or an
				// unparsable body as a failed connect, because each leaves Data null.
				if (response.Data?.Data?.Result == m_pingResponse)
				{
					m_isConnected = true;
					if (Connected != null)
					{
						Connected.Invoke(this, EventArgs.Empty);
					}
				}
				else
				{
					// Clearing the client makes every later operation throw
					// InvalidOperationException until Connect is called again.
					m_client = null;
					if (ConnectFailed != null)
					{
						ConnectFailed.Invoke(this, EventArgs.Empty);
					}
				}
			}
			else
			{
				if (response.Data?.Data?.Result != m_pingResponse)
				{
					m_isConnected = false;
					m_client = null;
					if (Disconnected != null)
					{
						Disconnected.Invoke(this, EventArgs.Empty);
					}
				}
			}
		}

		/// <summary>
		/// Signs the request with HMAC-SHA1 over the text path, optional "?query", newline, nonce,
		/// newline, date, newline. With params (Date, 123) and (x, y), the first line is
		/// "/vrageremote/v1/session/chat?Date=123&amp;x=y". AppendLine uses Environment.NewLine, so
		/// the signed bytes contain CRLF on Windows and LF elsewhere.
		/// </summary>
		public RestRequest CreateRequest(string resourceLink, Method method, params Tuple<string, string>[] queryParams)
		{
			var resource = String.Format(m_remoteUrl, resourceLink);
			var request = new RestRequest(resource, method);
			// The "r" pattern gives an RFC 1123 GMT string. The same string goes into the header
			// and into the signed text, so the two always match.
			var dateString = DateTime.UtcNow.ToString("r", CultureInfo.InvariantCulture);
			request.AddHeader("Date", dateString);
			var nonceBytes = new byte[4];
			random.GetBytes(nonceBytes);
			// Masking clears the sign bit so the nonce stays in 0..2147483647; for example, bytes
			// reading as -5 (0xFFFFFFFB) give 0x7FFFFFFB = 2147483643.
			m_nonce = BitConverter.ToInt32(nonceBytes, 0) & Int32.MaxValue;
			var nonceString = m_nonce.ToString();
			var messageBuilder = new StringBuilder();
			messageBuilder.Append(resource);
			if (queryParams.Length > 0)
			{
				messageBuilder.Append("?");
			}
			for (int i = 0; i < queryParams.Length; ++i)
			{
				var q = queryParams[i];
				// The value is URL-encoded on the wire, but the next line signs the raw, unencoded
				// text.
				request.AddQueryParameter(q.Item1, q.Item2, true);
				messageBuilder.AppendFormat("{0}={1}", q.Item1, q.Item2);
				if (i != queryParams.Length - 1)
				{
					messageBuilder.Append("&");
				}
			}
			messageBuilder.AppendLine();
			messageBuilder.AppendLine(nonceString);
			messageBuilder.AppendLine(dateString);
			var message = messageBuilder.ToString();

			var messageBytes = Encoding.UTF8.GetBytes(message);

			byte[] hash;
			string hashString;

			// The key is decoded from base64 on each call; a null key throws ArgumentNullException
			// and non-base64 text throws FormatException.
			using (var hmacsha1 = new HMACSHA1(Convert.FromBase64String(m_securityKey)))
			{
				hash = hmacsha1.ComputeHash(messageBytes);
			}

			hashString = Convert.ToBase64String(hash);

			// Header value is "nonce:base64hash". Anything added to the request after this point,
			// such as a JSON body, is not covered by the signature.
			request.AddHeader("Authorization", String.Format("{0}:{1}", nonceString, hashString));
			return request;
		}

		/// <summary>
		/// Sends DELETE to resource/entityId; for example, entity 42 on the grids resource becomes
		/// "/vrageremote/v1/session/grids/42".
		/// </summary>
		private async void SendRemoveCommandAsync(string resource, long entityId, Action<RestResponse> callback)
		{
			if (m_client == null)
			{
				throw new InvalidOperationException("Client is not connected.");
			}
			if (callback == null)
			{
				throw new ArgumentNullException("callback");
			}
			resource = resource + "/" + entityId.ToString();
			var request = CreateRequest(resource, Method.Delete);
			var response = await m_client.ExecuteAsync(request);
			callback?.Invoke(response);

        }

		/// <summary>
		/// The entity null check throws synchronously because this wrapper is not async, while the
		/// client and callback checks happen inside the async helper. The Remove wrappers below
		/// follow the same pattern.
		/// </summary>
		public void RemoveGridAsync(Grid grid, Action<RestResponse> callback)
		{
			if (grid == null)
			{
				throw new ArgumentNullException("grid");
			}
			SendRemoveCommandAsync(m_gridsResource, grid.EntityId, callback);
		}

		public void RemoveAsteroidAsync(Asteroid asteroid, Action<RestResponse> callback)
		{
			if (asteroid == null)
			{
				throw new ArgumentNullException("asteroid");
			}
			SendRemoveCommandAsync(m_asteroidsResource, asteroid.EntityId, callback);
		}

		public void RemoveFloatingObjectAsync(FloatingObject floatingObject, Action<RestResponse> callback)
		{
			if (floatingObject == null)
			{
				throw new ArgumentNullException("floatingObject");
			}

			SendRemoveCommandAsync(m_floatingObjectsResource, floatingObject.EntityId, callback);
		}

		public void RemovePlanetAsync(Planet planet, Action<RestResponse> callback)
		{
			if (planet == null)
			{
				throw new ArgumentNullException("planet");
			}

			SendRemoveCommandAsync(m_planetsResource, planet.EntityId, callback);
		}

		/// <summary>
		/// Generic GET for any relative resource path, such as the resource constants above. T
		/// needs a parameterless constructor for RestSharp's deserializer, and an empty path is
		/// rejected like null.
		/// </summary>
		public async void GetWorldDataAsync<T>(string resourceType, Action<RestResponse<T>> callback) where T : new()
		{
			if (m_client == null)
			{
				throw new InvalidOperationException("Client is not connected.");
			}
			if (callback == null)
			{
				throw new ArgumentNullException("callback");
			}
			if (String.IsNullOrEmpty(resourceType))
			{
				throw new ArgumentNullException("resourceType");
			}

			var request = CreateRequest(resourceType, Method.Get);
			var response = await m_client.ExecuteAsync<T>(request);
			callback.Invoke(response);

		}

		/// <summary>
		/// Like every Get method here, this passes the response on even for HTTP or transport
		/// errors, so the callback must check the status and whether Data is null.
		/// </summary>
		public async void GetWorldGridsAsync(Action<RestResponse<WorldGridsResponse>> callback)
		{
			if (m_client == null)
			{
				throw new InvalidOperationException("Client is not connected.");
			}
			if (callback == null)
			{
				throw new ArgumentNullException("callback");
			}
			var request = CreateRequest(m_gridsResource, Method.Get);
			var response = await m_client.ExecuteAsync<WorldGridsResponse>(request);
			callback.Invoke(response);
		}

		public async void GetWorldCharactersAsync(Action<RestResponse<WorldCharactersResponse>> callback)
		{
			if (m_client == null)
			{
				throw new InvalidOperationException("Client is not connected.");
			}
			if (callback == null)
			{
				throw new ArgumentNullException("callback");
			}
			var request = CreateRequest(m_charactersResource, Method.Get);
			var response = await m_client.ExecuteAsync<WorldCharactersResponse>(request);
			callback.Invoke(response);
		}

		public async void GetWorldFloatingObjectsAsync(Action<RestResponse<WorldFloatingObjectsResponse>> callback)
		{
			if (m_client == null)
			{
				throw new InvalidOperationException("Client is not connected.");
			}
			if (callback == null)
			{
				throw new ArgumentNullException("callback");
			}
			var request = CreateRequest(m_floatingObjectsResource, Method.Get);
			var response = await m_client.ExecuteAsync<WorldFloatingObjectsResponse>(request);
			callback.Invoke(response);
		}

		public async void GetWorldPlanetsAsync(Action<RestResponse<WorldPlanetsResponse>> callback)
		{
			if (m_client == null)
			{
				throw new InvalidOperationException("Client is not connected.");
			}
			if (callback == null)
			{
				throw new ArgumentNullException("callback");
			}
			var request = CreateRequest(m_planetsResource, Method.Get);
			var response = await m_client.ExecuteAsync<WorldPlanetsResponse>(request);
			callback.Invoke(response);
		}

		public async void GetWorldPlayersAsync(Action<RestResponse<WorldPlayersResponse>> callback)
		{
			if (m_client == null)
			{
				throw new InvalidOperationException("Client is not connected.");
			}
			if (callback == null)
			{
				throw new ArgumentNullException("callback");
			}
			var request = CreateRequest(m_playersResource, Method.Get);
			var response = await m_client.ExecuteAsync<WorldPlayersResponse>(request);
			callback.Invoke(response);
		}

		public async void GetWorldAsteroidsAsync(Action<RestResponse<WorldAsteroidsResponse>> callback)
		{
			if (m_client == null)
			{
				throw new InvalidOperationException("Client is not connected.");
			}
			if (callback == null)
			{
				throw new ArgumentNullException("callback");
			}
			var request = CreateRequest(m_asteroidsResource, Method.Get);
			var response = await m_client.ExecuteAsync<WorldAsteroidsResponse>(request);
			callback.Invoke(response);
		}

		public async void GetWorldBannedPlayersAsync(Action<RestResponse<WorldBannedPlayersResponse>> callback)
		{
			if (m_client == null)
			{
				throw new InvalidOperationException("Client is not connected.");
			}
			if (callback == null)
			{
				throw new ArgumentNullException("callback");
			}
			var request = CreateRequest(m_bannedPlayersResource, Method.Get);
			var response = await m_client.ExecuteAsync<WorldBannedPlayersResponse>(request);
			callback.Invoke(response);
		}

		public async void GetWorldKickedPlayersAsync(Action<RestResponse<WorldKickedPlayersResponse>> callback)
		{
			if (m_client == null)
			{
				throw new InvalidOperationException("Client is not connected.");
			}
			if (callback == null)
			{
				throw new ArgumentNullException("callback");
			}
			var request = CreateRequest(m_kickedPlayersResource, Method.Get);
			var response = await m_client.ExecuteAsync<WorldKickedPlayersResponse>(request);
			callback.Invoke(response);
		}

		/// <summary>
		/// GET on "v1/server"; the same path with DELETE stops the server.
		/// </summary>
		public async void GetServerHealthValuesAsync(Action<RestResponse<ServerHealthValuesResponse>> callback)
		{
			if (m_client == null)
			{
				throw new InvalidOperationException("Client is not connected.");
			}
			if (callback == null)
			{
				throw new ArgumentNullException("callback");
			}
			var request = CreateRequest(m_serverHealthValuesResource, Method.Get);
			var response = await m_client.ExecuteAsync<ServerHealthValuesResponse>(request);
			callback.Invoke(response);
		}

		/// <summary>
		/// Sends lastChatUpdate.Ticks (100-ns intervals since 0001-01-01) as the Date query
		/// parameter, and that parameter is part of the signed text. The DateTime's Kind is not
		/// converted, so local and UTC values give different ticks.
		/// </summary>
		public async void GetBroadcastMessagesAsync(DateTime lastChatUpdate, Action<RestResponse<ChatMessagesResponse>> callback)
		{
			if (m_client == null)
			{
				throw new InvalidOperationException("Client is not connected.");
			}
			if (callback == null)
			{
				throw new ArgumentNullException("callback");
			}
			var request = CreateRequest(m_broadcastMessagesResource, Method.Get,
				new Tuple<string, string>("Date", lastChatUpdate.Ticks.ToString()));
			var response = await m_client.ExecuteAsync<ChatMessagesResponse>(request);
			callback.Invoke(response);
		}

		/// <summary>
		/// DELETE on poweredGrids/entityId; PowerUpGridAsync sends POST to the same path.
		/// </summary>
		public async void DepowerGridAsync(Grid grid, Action<RestResponse> callback)
		{
			if (m_client == null)
			{
				throw new InvalidOperationException("Client is not connected.");
			}
			if (callback == null)
			{
				throw new ArgumentNullException("callback");
			}
			if (grid == null)
			{
				throw new ArgumentNullException("grid");
			}
			var resource = m_poweredGridsResource + "/" + grid.EntityId.ToString();
			var request = CreateRequest(resource, Method.Delete);
			var response = await m_client.ExecuteAsync(request);
			callback.Invoke(response);
		}

		public async void PowerUpGridAsync(Grid grid, Action<RestResponse> callback)
		{
			if (m_client == null)
			{
				throw new InvalidOperationException("Client is not connected.");
			}
			if (callback == null)
			{
				throw new ArgumentNullException("callback");
			}
			if (grid == null)
			{
				throw new ArgumentNullException("grid");
			}
			var resource = m_poweredGridsResource + "/" + grid.EntityId.ToString();
			var request = CreateRequest(resource, Method.Post);
			var response = await m_client.ExecuteAsync(request);
			callback.Invoke(response);
		}

		/// <summary>
		/// Sends PATCH with no body to resource/entityId, for the grid, floating object and
		/// character wrappers below.
		/// </summary>
		private async void StopCommandAsync(string resource, long entityId, Action<RestResponse> callback)
		{
			if (m_client == null)
			{
				throw new InvalidOperationException("Client is not connected.");
			}
			if (callback == null)
			{
				throw new ArgumentNullException("callback");
			}
			resource = resource + "/" + entityId.ToString();
			var request = CreateRequest(resource, Method.Patch);
			var response = await m_client.ExecuteAsync(request);
			callback.Invoke(response);
		}

		public void StopGridAsync(Grid grid, Action<RestResponse> callback)
		{
			if (grid == null)
			{
				throw new ArgumentNullException("grid");
			}
			StopCommandAsync(m_gridsResource, grid.EntityId, callback);
		}

		public void StopFloatingObjectAsync(FloatingObject floatingObject, Action<RestResponse> callback)
		{
			if (floatingObject == null)
			{
				throw new ArgumentNullException("floatingObject");
			}
			StopCommandAsync(m_floatingObjectsResource, floatingObject.EntityId, callback);
		}

		public void StopCharacterAsync(Character character, Action<RestResponse> callback)
		{
			if (character == null)
			{
				throw new ArgumentNullException("character");
			}
			StopCommandAsync(m_charactersResource, character.EntityId, callback);
		}

		/// <summary>
		/// POST to bannedPlayers/SteamID; UnbanPlayerAsync sends DELETE to the same path. Kick and
		/// promote work the same way, paired with RemoveKickedPlayerAsync and DemotePlayerAsync.
		/// </summary>
		public async void BanPlayerAsync(Player player, Action<RestResponse> callback)
		{
			if (m_client == null)
			{
				throw new InvalidOperationException("Client is not connected.");
			}
			if (callback == null)
			{
				throw new ArgumentNullException("callback");
			}
			if (player == null)
			{
				throw new ArgumentNullException("player");
			}
			// SteamID is appended through string concatenation, so its ToString text forms the
			// path segment.
			var resource = m_bannedPlayersResource + "/" + player.SteamID;
			var request = CreateRequest(resource, Method.Post);
			var response = await m_client.ExecuteAsync(request);
			callback.Invoke(response);
		}

		public async void KickPlayerAsync(Player player, Action<RestResponse> callback)
		{
			if (m_client == null)
			{
				throw new InvalidOperationException("Client is not connected.");
			}
			if (callback == null)
			{
				throw new ArgumentNullException("callback");
			}
			if (player == null)
			{
				throw new ArgumentNullException("player");
			}
			var resource = m_kickedPlayersResource + "/" + player.SteamID;
			var request = CreateRequest(resource, Method.Post);
			var response = await m_client.ExecuteAsync(request);
			callback.Invoke(response);

		}

		public async void PromotePlayerAsync(Player player, Action<RestResponse> callback)
		{
			if (m_client == null)
			{
				throw new InvalidOperationException("Client is not connected.");
			}
			if (callback == null)
			{
				throw new ArgumentNullException("callback");
			}
			if (player == null)
			{
				throw new ArgumentNullException("player");
			}
			var resource = m_promotedPlayersResource + "/" + player.SteamID;
			var request = CreateRequest(resource, Method.Post);
			var response = await m_client.ExecuteAsync(request);
			callback.Invoke(response);
		}

		public async void DemotePlayerAsync(Player player, Action<RestResponse> callback)
		{
			if (m_client == null)
			{
				throw new InvalidOperationException("Client is not connected.");
			}
			if (callback == null)
			{
				throw new ArgumentNullException("callback");
			}
			if (player == null)
			{
				throw new ArgumentNullException("player");
			}
			var resource = m_promotedPlayersResource + "/" + player.SteamID;
			var request = CreateRequest(resource, Method.Delete);
			var response = await m_client.ExecuteAsync(request);
			callback.Invoke(response);
		}

		/// <summary>
		/// POST to the same chat resource that GetBroadcastMessagesAsync reads with GET. The body
		/// is added after signing, so the message text is not covered by the Authorization hash.
		/// </summary>
		public async void SendChatMessageAsync(string message, Action<RestResponse> callback)
		{
			if (m_client == null)
			{
				throw new InvalidOperationException("Client is not connected.");
			}
			if (callback == null)
			{
				throw new ArgumentNullException("callback");
			}
			var request = CreateRequest(m_broadcastMessagesResource, Method.Post);
			// With the true flag, RestSharp serializes the text as a JSON string value instead of
			// sending it as raw JSON.
			request.AddJsonBody(message, true);
			var response = await m_client.ExecuteAsync(request);
			callback.Invoke(response);
		}

		public async void UnbanPlayerAsync(Player player, Action<RestResponse> callback)
		{
			if (m_client == null)
			{
				throw new InvalidOperationException("Client is not connected.");
			}
			if (callback == null)
			{
				throw new ArgumentNullException("callback");
			}
			if (player == null)
			{
				throw new ArgumentNullException("player");
			}
			var resource = m_bannedPlayersResource + "/" + player.SteamID;
			var request = CreateRequest(resource, Method.Delete);
			var response = await m_client.ExecuteAsync(request);
			callback.Invoke(response);
		}

		public async void RemoveKickedPlayerAsync(Player player, Action<RestResponse> callback)
		{
			if (m_client == null)
			{
				throw new InvalidOperationException("Client is not connected.");
			}
			if (callback == null)
			{
				throw new ArgumentNullException("callback");
			}
			if (player == null)
			{
				throw new ArgumentNullException("player");
			}
			var resource = m_kickedPlayersResource + "/" + player.SteamID;
			var request = CreateRequest(resource, Method.Delete);
			var response = await m_client.ExecuteAsync(request);
			callback.Invoke(response);
		}

		/// <summary>
		/// DELETE on "v1/server", the path that GetServerHealthValuesAsync reads with GET.
		/// </summary>
		public async void StopServer(Action<RestResponse> callback)
		{
			if (m_client == null)
			{
				throw new InvalidOperationException("Client is not connected.");
			}
			if (callback == null)
			{
				throw new ArgumentNullException("callback");
			}
			var request = CreateRequest(m_runningServersResponse, Method.Delete);
			var response = await m_client.ExecuteAsync(request);
			callback.Invoke(response);
		}

		/// <summary>
		/// GET on "v1/admin/cheaters", passing the response on unchecked like the other queries.
		/// </summary>
		public async void GetCheatersAsync(Action<RestResponse<CheatersListResponse>> callback)
		{
			if (m_client == null)
			{
				throw new InvalidOperationException("Client is not connected.");
			}
			if (callback == null)
			{
				throw new ArgumentNullException("callback");
			}
			var request = CreateRequest(m_cheatersResource, Method.Get);
			var response = await m_client.ExecuteAsync<CheatersListResponse>(request);
			callback.Invoke(response);


		}
	}
}
