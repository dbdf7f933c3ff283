// Stand-in for the ValiFrame instrument layer: what every driver has in common.
using System;
using TelbeRen.ValiFrame.Base;

namespace TelbeRen.ValiFrame.Instruments
{
	public interface IVFInstrument
	{
		string Name { get; set; }

		string Description { get; set; }

		string Address { get; set; }

		TimeSpan TimeOut { get; set; }

		/// <summary>
		/// The instrument is simulated: Connect leaves it unconnected and the procedures run
		/// offline.
		/// </summary>
		bool DoNotConnect { get; set; }

		bool Connected { get; }

		void Connect();

		void Disconnect();
	}

	/// <summary>
	/// Connect runs the driver's ConnectSpecific with the configured address and time-out.
	/// </summary>
	public abstract class VFInstrument : IVFInstrument, IVFComponentClass
	{
		protected VFString m_model = new VFString("Model", "");

		protected VFString m_company = new VFString("Company", "");

		protected bool m_Connected;

		protected VFInstrument(string name)
		{
			Name = name;
			Address = "";
			TimeOut = TimeSpan.FromSeconds(10);
		}

		public string Name { get; set; }

		public string Description { get; set; }

		public string Address { get; set; }

		public TimeSpan TimeOut { get; set; }

		public bool DoNotConnect { get; set; }

		public string Model
		{
			get { return m_model.Value; }
		}

		public string Company
		{
			get { return m_company.Value; }
		}

		public bool Connected
		{
			get { return m_Connected; }
		}

		public virtual bool OnCreate()
		{
			return true;
		}

		public void Connect()
		{
			if (DoNotConnect)
				return;
			ConnectSpecific(Address, TimeOut, true, false);
		}

		protected virtual void ConnectSpecific(string address, TimeSpan timeOut, bool queryIdentity, bool performReset)
		{
			m_Connected = true;
		}

		public virtual void Disconnect()
		{
			m_Connected = false;
		}

		public virtual void Reset()
		{
		}

		public virtual bool SelfTest()
		{
			return true;
		}
	}
}
