using TelbeRen;
using TelbeRen.ValiFrame.Base;
using System.Reflection;
using System.Runtime.InteropServices;

// General Information about an assembly is controlled through the following
// set of attributes. Change these attribute values to modify the information
// associated with an assembly.
[assembly: AssemblyTitle("SATA Station")]
[assembly: AssemblyCompany("Telberen Digital Test AB")]
[assembly: AssemblyProduct("ValiFrameSATA")]
[assembly: AssemblyCopyright("Telberen Digital Test AB")]
[assembly: AssemblyTrademark("ValiFrame")]

// Setting ComVisible to false makes the types in this assembly not visible
// to COM components.  If you need to access a type in this assembly from
// COM, set the ComVisible attribute to true on that type.
[assembly: ComVisible(false)]

// The following GUID is for the ID of the typelib if this project is exposed to COM
[assembly: Guid("4de6645e-44dd-475d-90de-59486a9f7bc9")]

[assembly: AssemblyVersion(ProgramInformation.Version + ".*")]
[assembly: AssemblyFileVersion(ProgramInformation.Version)]
[assembly: VFComponent()]
[assembly: VFProduct(VFProduct.ProductE.SataM)]
