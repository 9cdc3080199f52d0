using System;
using System.Net.Sockets;
using System.Net;
using EmbeddedSensorCloud.HTTP;

namespace EmbeddedSensorCloud.Core.Server
{
	/// <summary>
	/// Humble object for talking the the server
	/// </summary>
	public sealed class ServerCore
	{
		/// <summary>
		/// Receives one of the EventArgs types in this namespace to tell which step happened.
		/// </summary>
		public delegate void ServerStatusChangedEventHandler(EventArgs serverState);
		public event ServerStatusChangedEventHandler ServerStatusChanged;

		/// <summary>
		/// Whether the server is listeneing or not
		/// </summary>
		public bool Listening { get { return listener != null; } }

		/// <summary>
		/// Returns ip
		/// </summary>
		public IPAddress IP { get; private set; }

		/// <summary>
		/// Returns port
		/// </summary>
		public int Port { get; private set; }

		/// <summary>
		/// The TCPListener of the server
		/// </summary>
		private TcpListener listener;

		/// <summary>
		/// The Action performed when a request has been parsed
		/// </summary>
		private readonly Action<NetworkStream, Request> newClientAction;

		/// <summary>
		/// Constructor
		/// </summary>
		public ServerCore(Action<NetworkStream, Request> newClientAction)
		{
			this.newClientAction = newClientAction;
		}

		/// <summary>
		/// Runs on a thread-pool thread per accepted client; events are raised from that thread.
		/// </summary>
		private void DoAcceptTcpClient(IAsyncResult ar)
		{
			// The ar (asyncresult) parameter must not be null, otherwise an AsyncState null-pointer
			// exception will be thrown when trying accessing it.
			if (ar == null || ar.AsyncState == null)
			{
				throw new ArgumentNullException();
			}

			// Note that the state in the ar is a reference to the listener in this case... you can
			// cast the state object to a TcpListener instance to access it.
			var tcpListener = (TcpListener)ar.AsyncState;
			TcpClient tcpClient = null;
			try
			{
				// The next accept is queued immediately so other clients are served while this one
				// is handled.
				tcpClient = tcpListener.EndAcceptTcpClient(ar);
				listener.BeginAcceptTcpClient(DoAcceptTcpClient, tcpListener);
			}
			catch (Exception)
			{
				// After Stop, EndAcceptTcpClient or the next BeginAcceptTcpClient throws, which ends
				// the accept loop quietly; a client accepted just before is closed.
				if (tcpClient != null)
				{
					tcpClient.Close();
				}
				return;
			}
			try
			{
				// RemoteEndPoint is read before Close because it is unavailable afterwards.
				ChangeStatus(new ClientOpenedEventArgs(tcpClient.Client.RemoteEndPoint));

				if (tcpClient.Client.Connected)
				{
					Request request = null;
					try
					{
						// Parsing blocks on the stream until the request is read.
						request = Request.Parse(tcpClient.GetStream());
					}
					catch (Exception e)
					{
						ChangeStatus(new RequestParsingFailedEventArgs(e.ToString()));
						return;
					}
					ChangeStatus(new RequestParsedEventArgs(request.Url));

					if (newClientAction != null)
					{
						newClientAction(tcpClient.GetStream(), request);
					}
				}

				ChangeStatus(new ClientClosedEventArgs(tcpClient.Client.RemoteEndPoint));
			}
			catch (Exception)
			{
				// A failing client action or status handler, such as a send to a client that has
				// gone, ends only this client; on the pool thread it would end the process.
			}
			finally
			{
				tcpClient.Close();
			}
		}

		/// <summary>
		/// Opens server on ip and port.
		/// </summary>
		/// <param name="ip">IP-address</param>
		/// <param name="port">TCP-port</param>
		/// <exception cref="ArgumentNullException">If ip is null, see <see cref="IPAddress"/></exception>
		/// <exception cref="InvalidIPException">If ip is IPAddress.None, see <see cref="IPAddress"/></exception>
		/// <exception cref="PortAlreadyInUseException">If port is in use or reserved</exception>
		/// <exception cref="ArgumentOutOfRangeException">If port is not in range [1, 65535]</exception>
		/// <exception cref="ServerAlreadyListeningException">If the server is already listening</exception>
		/// <exception cref="ServerException">If opening the listener failed</exception>
		public void Start(IPAddress ip, int port)
		{
			if (ip == null)
			{
				throw new ArgumentNullException("IP cannot be null");
			}

			// Rejects the IPv4 "none" address by value and the IPv6 one as the static instance,
			// since its value :: is also IPv6Any; the exception always reports the IPv4 form.
			if (ip.Equals(IPAddress.None) || ip == IPAddress.IPv6None)
			{
				throw new InvalidIPException(IPAddress.None.ToString(), "IP cannot be none");
			}

			// Valid TCP ports are 1 to 65535; zero is rejected even though it would ask for any
			// free port.
			if (port <= 0 || port >= 65536)
			{
				throw new ArgumentOutOfRangeException("Port must be between [1, 65535]");
			}

			// Checked before the listening check, so a running server's own port reports "in use"
			// rather than "already listening".
			if (PortHelper.IsUsed(port))
			{
				throw new PortAlreadyInUseException(port, "Port already in use");
			}

			if (listener != null)
			{
				var endpoint = (IPEndPoint)listener.LocalEndpoint;
				throw new ServerAlreadyListeningException(endpoint.Address, endpoint.Port);
			}

			listener = new TcpListener(ip, port);

			try
			{
				listener.Start();
				listener.BeginAcceptTcpClient(DoAcceptTcpClient, listener);
			}
			catch (Exception e)
			{
				// The failed listener is released and dropped, so Listening stays false and Start
				// can be called again.
				listener.Stop();
				listener = null;
				throw new ServerException("Starting server failed", e);
			}

			// IP and Port are set only after a successful start, and keep their values after Stop.
			IP = ip;
			Port = port;
		}

		/// <summary>
		/// Stops the server.
		/// </summary>
		/// <exception cref="ServerNotListeningException">If the server is not listening</exception>
		/// <exception cref="ServerException">If the stop operation failed</exception>
		public void Stop()
		{
			if (listener == null)
			{
				throw new ServerNotListeningException("Server is not listening");
			}

			try
			{
				listener.Stop();
			}
			catch (SocketException e)
			{
				throw new ServerException("Stopping server failed", e);
			}

			// Clearing the listener is what makes Listening false and allows Start again.
			listener = null;
		}

		private void ChangeStatus(EventArgs serverState)
		{
			// Publish the status event to the rest of the program.
			if (ServerStatusChanged != null)
			{
				ServerStatusChanged(serverState);
			}
		}
	}
}
