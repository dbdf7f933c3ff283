// Stand-in for the ValiFrame instrument manager: the instruments a station supports, with their
// addresses, and the ones its configuration uses.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace TelbeRen.ValiFrame.Instruments
{
	public class VFInstrumentManager
	{
		readonly List<IVFInstrument> m_Defined = new List<IVFInstrument>();
		readonly List<IVFInstrument> m_InUse = new List<IVFInstrument>();

		public IEnumerable<IVFInstrument> DefinedInstruments
		{
			get { return m_Defined; }
		}

		public IEnumerable<IVFInstrument> InstrumentsInUse
		{
			get { return m_InUse; }
		}

		public T DefineInstrument<T>(string address) where T : IVFInstrument, new()
		{
			T instrument = new T();
			instrument.Address = address;
			m_Defined.Add(instrument);
			return instrument;
		}

		/// <summary>
		/// Defines one instrument of each concrete T found in the plug-in assemblies next to the
		/// program whose file names match the pattern.
		/// </summary>
		public void DefineInstruments<T>(string filePattern, string description) where T : IVFInstrument
		{
			foreach (string file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, filePattern))
			{
				foreach (Type type in Assembly.LoadFrom(file).GetTypes().Where(t => typeof(T).IsAssignableFrom(t) && !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null))
				{
					IVFInstrument instrument = (IVFInstrument)Activator.CreateInstance(type);
					instrument.Description = description;
					m_Defined.Add(instrument);
				}
			}
		}

		public IEnumerable<string> GetNames<T>()
		{
			return m_Defined.OfType<T>().Cast<IVFInstrument>().Select(i => i.Name).ToList();
		}

		public void ClearInstrumentInUseList()
		{
			m_InUse.Clear();
		}

		/// <summary>
		/// Throws when the station defines no such instrument.
		/// </summary>
		public T AddInstrumentInUse<T>()
		{
			T instrument = m_Defined.OfType<T>().FirstOrDefault();
			if (instrument == null)
				throw new InvalidOperationException("No " + typeof(T).Name + " is defined.");
			m_InUse.Add((IVFInstrument)instrument);
			return instrument;
		}

		public T AddInstrumentInUse<T>(string name)
		{
			T instrument = m_Defined.OfType<T>().FirstOrDefault(i => ((IVFInstrument)i).Name == name);
			if (instrument == null)
				throw new InvalidOperationException("No " + typeof(T).Name + " named '" + name + "' is defined.");
			m_InUse.Add((IVFInstrument)instrument);
			return instrument;
		}
	}
}
