// Stand-in for the network side of the devices: a TCP server on 127.0.0.1 that answers text lines.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace TelbeRen.DeviceStandIns
{
	/// <summary>
	/// Each client gets its own thread; Answer returns the reply to a line or null for none.
	/// </summary>
	public abstract class LineServer : IDisposable
	{
		readonly TcpListener m_Listener;

		/// <summary>
		/// Port 0 picks a free port; Port tells which.
		/// </summary>
		protected LineServer(int port)
		{
			m_Listener = new TcpListener(IPAddress.Loopback, port);
			m_Listener.Start();
			new Thread(AcceptClients) { IsBackground = true }.Start();
		}

		public int Port
		{
			get { return ((IPEndPoint)m_Listener.LocalEndpoint).Port; }
		}

		/// <summary>
		/// Receives every line and reply, e.g. to print them.
		/// </summary>
		public event Action<string> Traffic;

		protected abstract string Answer(string line);

		void AcceptClients()
		{
			try
			{
				for (;;)
				{
					TcpClient client = m_Listener.AcceptTcpClient();
					new Thread(() => Serve(client)) { IsBackground = true }.Start();
				}
			}
			catch (SocketException)
			{
				// The listener was stopped.
			}
			catch (ObjectDisposedException)
			{
			}
		}

		void Serve(TcpClient client)
		{
			using (client)
			{
				try
				{
					NetworkStream stream = client.GetStream();
					StreamReader reader = new StreamReader(stream, Encoding.ASCII);
					StreamWriter writer = new StreamWriter(stream, Encoding.ASCII) { NewLine = "\n", AutoFlush = true };
					string line;
					while ((line = reader.ReadLine()) != null)
					{
						string reply;
						lock (this)
							reply = Answer(line.Trim());
						Traffic?.Invoke(reply == null ? "<- " + line : "<- " + line + "   -> " + reply);
						if (reply != null)
							writer.WriteLine(reply);
					}
				}
				catch (IOException)
				{
					// The client went away.
				}
			}
		}

		public void Dispose()
		{
			m_Listener.Stop();
		}
	}
}
