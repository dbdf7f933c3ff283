// Stand-in for the ValiFrame framework: the plug-in entry point and the component loader.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace TelbeRen.ValiFrame.Base
{
	/// <summary>
	/// Implemented by every object a plug-in hands to the host (drivers, stations, products).
	/// </summary>
	public interface IVFComponentClass
	{
		bool OnCreate();
	}

	/// <summary>
	/// Entry point of a plug-in assembly: the host creates the component's objects through it.
	/// </summary>
	public abstract class VFComponent
	{
		public abstract IVFComponentClass CreateInstance();
	}

	/// <summary>
	/// Marks an assembly as a ValiFrame component.
	/// </summary>
	[AttributeUsage(AttributeTargets.Assembly)]
	public class VFComponentAttribute : Attribute
	{
	}

	/// <summary>
	/// Loads a plug-in assembly and creates its VFComponent.
	/// </summary>
	public class VFComponentLoader
	{
		/// <summary>
		/// A relative name is looked up next to the calling assembly. Returns false when the file
		/// holds no VFComponent.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool Load(string dllName, ref VFComponent component)
		{
			string path = dllName;
			if (!Path.IsPathRooted(path))
				path = Path.Combine(Path.GetDirectoryName(Assembly.GetCallingAssembly().Location), dllName);
			Assembly assembly = Assembly.LoadFrom(path);
			Type type = assembly.GetTypes().FirstOrDefault(t => typeof(VFComponent).IsAssignableFrom(t) && !t.IsAbstract);
			if (type == null)
				return false;
			component = (VFComponent)Activator.CreateInstance(type);
			return true;
		}
	}
}
