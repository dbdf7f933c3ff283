/*
 * Starts a WinForms application by setting the invariant culture on the calling thread,
 * registering a visual user-interaction handler and a crash dialog, and recording the product
 * group and program type before it builds the main form and runs its message loop.
 */
using System;
using System.Windows.Forms;
using TelbeRen.ValiFrame.Base;
using TelbeRen.ValiFrame.Base.Services;
using ValiFrame.GUI;
using TelbeRen.ValiFrame.Base.ExceptionHandling;
using TelbeRen.ValiFrame.Instruments;

namespace TelbeRen.FrameGeneratorGui
{
	public static class Program
	{
		private static MainForm mainForm;

		public static void Start(ProductGroupE productGroup, string[] args)
		{
			VFCulture.SetCultureInvariantOnCurrentThread();
			UserInteraction.Register(new VisualUserInteraction());
			AppDomain.CurrentDomain.UnhandledException += ApplicationDomain_UnhandledException;

			// These two calls have to come before any window is created, so they run before the
			// main form is constructed.
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);

			ProgramInformation.ProductGroup = productGroup;
			ProgramInformation.ProgramType = (ProgramTypeE)ValiFrameProgramTypeE.FrameGenGui;

			mainForm = new MainForm(args);
			// This call blocks until the main form closes.
			Application.Run(mainForm);
		}

		private static void ApplicationDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
		{
			// When the runtime is already terminating, the message also warns the user that the
			// application will close.
			ErrorDialog.ShowError(null, "Critical Error", "An unknown error occurred. Please contact TelbeRen with the details below (press Ctrl+C to copy to clipboard)." + (e.IsTerminating ? " The Application will terminate now." : ""), (Exception)e.ExceptionObject);
		}
	}
}
