// Stand-in for the ValiFrame framework: the user-interaction service. The program registers
// the implementation (message boxes in a GUI, a scripted one in a test); without one, messages
// go to the console and take their default answer.
using System;
using System.Windows.Forms;

namespace TelbeRen.ValiFrame.Base
{
	/// <summary>
	/// A connection diagram: how the instruments are cabled to the device for one test.
	/// </summary>
	public class VFConnectionSetup
	{
		public VFConnectionSetup(string name, string imageFile)
		{
			Name = name;
			ImageFile = imageFile;
		}

		public string Name { get; private set; }

		/// <summary>
		/// The diagram picture, or null when the setup has none.
		/// </summary>
		public string ImageFile { get; private set; }
	}
}

namespace TelbeRen.ValiFrame.Base.Services
{
	public interface IUserInteraction
	{
		UserInteraction.ResultE ShowMessage(string message, string title, UserInteraction.OptionsE options, UserInteraction.IconE icon, UserInteraction.DefaultOptionE defaultOption);

		UserInteraction.ResultE ShowConnection(VFConnectionSetup connection, IWin32Window owner, string title, string message, string helpText, bool showCancel);
	}

	public static class UserInteraction
	{
		public enum OptionsE
		{
			OK,
			OKCancel,
			YesNo,
			RetryCancel
		}

		public enum IconE
		{
			None,
			Information,
			Question,
			Warning,
			Exclamation,
			Error
		}

		public enum DefaultOptionE
		{
			Button1,
			Button2,
			/// <summary>
			/// The safe answer: No, Cancel or OK.
			/// </summary>
			RecommendedButton
		}

		public enum ResultE
		{
			OK,
			Cancel,
			Yes,
			No,
			Retry
		}

		static IUserInteraction s_Implementation = new ConsoleUserInteraction();

		public static void Register(IUserInteraction implementation)
		{
			s_Implementation = implementation;
		}

		public static ResultE ShowMessage(string message)
		{
			return ShowMessage(message, "", OptionsE.OK);
		}

		public static ResultE ShowMessage(string message, string title)
		{
			return ShowMessage(message, title, OptionsE.OK);
		}

		public static ResultE ShowMessage(string message, string title, OptionsE options)
		{
			return ShowMessage(message, title, options, IconE.None);
		}

		public static ResultE ShowMessage(string message, string title, OptionsE options, IconE icon)
		{
			return ShowMessage(message, title, options, icon, DefaultOptionE.Button1);
		}

		public static ResultE ShowMessage(string message, string title, OptionsE options, IconE icon, DefaultOptionE defaultOption)
		{
			return s_Implementation.ShowMessage(message, title, options, icon, defaultOption);
		}

		public static ResultE ShowConnection(VFConnectionSetup connection, IWin32Window owner, string title)
		{
			return ShowConnection(connection, owner, title, null, null, true);
		}

		public static ResultE ShowConnection(VFConnectionSetup connection, IWin32Window owner, string title, string message, string helpText, bool showCancel)
		{
			return s_Implementation.ShowConnection(connection, owner, title, message, helpText, showCancel);
		}

		/// <summary>
		/// The answers of the buttons an option set shows, the first button first.
		/// </summary>
		public static ResultE[] Answers(OptionsE options)
		{
			switch (options)
			{
				case OptionsE.OKCancel: return new[] { ResultE.OK, ResultE.Cancel };
				case OptionsE.YesNo: return new[] { ResultE.Yes, ResultE.No };
				case OptionsE.RetryCancel: return new[] { ResultE.Retry, ResultE.Cancel };
				default: return new[] { ResultE.OK };
			}
		}

		class ConsoleUserInteraction : IUserInteraction
		{
			public ResultE ShowMessage(string message, string title, OptionsE options, IconE icon, DefaultOptionE defaultOption)
			{
				ResultE[] answers = Answers(options);
				ResultE answer = defaultOption == DefaultOptionE.RecommendedButton ? answers[answers.Length - 1] : answers[Math.Min((int)defaultOption, answers.Length - 1)];
				Console.WriteLine("[" + title + "] " + message + " -> " + answer);
				return answer;
			}

			public ResultE ShowConnection(VFConnectionSetup connection, IWin32Window owner, string title, string message, string helpText, bool showCancel)
			{
				Console.WriteLine("[" + title + "] connection " + connection.Name + " -> " + ResultE.OK);
				return ResultE.OK;
			}
		}
	}
}
