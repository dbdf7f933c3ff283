// Stand-in for the instrument IO layer: a session that exchanges text lines over a raw TCP socket.
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace TelbeRen.ValiFrame.Instruments
{
	/// <summary>
	/// Lines end in a newline; reads wait at most the time-out given on opening.
	/// </summary>
	internal class TcpLineSession
	{
		readonly TcpClient m_Client;

		readonly StreamReader m_Reader;

		readonly StreamWriter m_Writer;

		TcpLineSession(TcpClient client)
		{
			m_Client = client;
			NetworkStream stream = client.GetStream();
			m_Reader = new StreamReader(stream, Encoding.ASCII);
			m_Writer = new StreamWriter(stream, Encoding.ASCII) { NewLine = "\n", AutoFlush = true };
		}

		public static TcpLineSession Open(string host, int port, TimeSpan timeOut)
		{
			TcpClient client = new TcpClient();
			try
			{
				if (!client.ConnectAsync(host, port).Wait(timeOut))
					throw new VFInstrumentException("No connection to " + host + ":" + port + " within " + timeOut.TotalSeconds + " s");
			}
			catch (AggregateException exception)
			{
				client.Close();
				throw new VFInstrumentException("Could not connect to " + host + ":" + port + " (" + exception.InnerException.Message + ")", exception.InnerException);
			}
			catch
			{
				client.Close();
				throw;
			}
			client.ReceiveTimeout = (int)timeOut.TotalMilliseconds;
			client.SendTimeout = (int)timeOut.TotalMilliseconds;
			return new TcpLineSession(client);
		}

		public void WriteLine(string line)
		{
			try
			{
				m_Writer.WriteLine(line);
			}
			catch (IOException exception)
			{
				throw new VFInstrumentException("Could not send '" + line + "' (" + exception.Message + ")", exception);
			}
		}

		/// <summary>
		/// The description names what is read in the error message.
		/// </summary>
		public string ReadLine(string description)
		{
			string line;
			try
			{
				line = m_Reader.ReadLine();
			}
			catch (IOException exception)
			{
				throw new VFInstrumentException("No answer for " + description + " (" + exception.Message + ")", exception);
			}
			if (line == null)
				throw new VFInstrumentException("Connection closed while reading " + description);
			return line;
		}

		public string Query(string query, string description)
		{
			WriteLine(query);
			return ReadLine(description);
		}

		public void Close()
		{
			m_Client.Close();
		}
	}
}
