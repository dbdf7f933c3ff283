// Stand-in for the SATA frame generator library: the sequences and patterns the generator plays
// and the script generator that writes its sequencer scripts.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using TelbeRen.ValiFrame.Base;

namespace TelbeRen.ValiFrame.Instruments
{
	public enum SequenceE
	{
		Default,
		Main,
		Pattern,
		Mftp,
		Alignp,
		OFF,
		ForceBreak,
		LaneSync,
		Bist,
		Dbist,
		TxElectricalTest,
		RxElectricalTest
	}

	public enum PatternE
	{
		PRBS7,
		CLK,
		CTS,
		Comp,
		FCOMP,
		MFTP,
		Mftp,
		Dual,
		PatternA,
		FTP__B36,
		SSC__B37h3x32,
		SSC__B37h2x64,
		SSC__B37h1x128,
		CP1C
	}

	public enum BistModeE
	{
		None,
		ModeATSendData,
		ModeDTNearEndPathAlt
	}

	/// <summary>
	/// The settings a sequencer script is written from.
	/// </summary>
	public class ScriptParameters
	{
		public VFBoolean UseTrigger { get; } = new VFBoolean("Use Trigger", false);

		public VFInteger NumAlignPairs { get; } = new VFInteger("Number of ALIGN Pairs", 1, 1, 8);

		public VFBoolean AlternativeFillerPattern { get; } = new VFBoolean("Alternative Filler Pattern", false);

		public VFEnum<PatternE> TargetPattern { get; } = new VFEnum<PatternE>("Target Pattern", PatternE.PRBS7);

		public VFEnum<BistModeE> TargetBistMode { get; } = new VFEnum<BistModeE>("Target BIST Mode", BistModeE.None);

		/// <summary>
		/// The DUT type and the rates: a host is trained from a device's side and the other way
		/// round, and the speed negotiation climbs from 1.5 Gbit/s to the target rate.
		/// </summary>
		public string UutType { get; private set; }

		public int MaxDataRate { get; private set; }

		public int TargetDataRate { get; private set; }

		public void UpdateDefaults(Enum uutType, Enum maxDataRate, Enum targetDataRate)
		{
			UutType = uutType.ToString();
			MaxDataRate = Convert.ToInt32(maxDataRate);
			TargetDataRate = Convert.ToInt32(targetDataRate);
		}

		public void Reset()
		{
			UseTrigger.SetToDefault();
			NumAlignPairs.SetToDefault();
			AlternativeFillerPattern.SetToDefault();
			TargetPattern.SetToDefault();
			TargetBistMode.SetToDefault();
		}
	}

	/// <summary>
	/// Writes sequencer scripts: a plain script plays the target pattern in a loop; a BIST
	/// script holds the DUT idle in block 1 until the loop is broken, then plays the speed
	/// negotiation and the BIST activation and loops the target pattern in the data block.
	/// </summary>
	public static class SataScriptGenerator
	{
		public const string FirstDataBlockKey = "FirstDataBlock=";

		static void AppendSettings(StringBuilder script, ScriptParameters p)
		{
			script.AppendLine("# DUT " + p.UutType + ", target rate " + p.TargetDataRate + " of " + p.MaxDataRate);
			script.AppendLine("AlignPairs=" + p.NumAlignPairs.Value + (p.AlternativeFillerPattern.Value ? ", alternative filler" : ""));
			if (p.UseTrigger.Value)
				script.AppendLine("Trigger=On");
		}

		public static string GeneratePlainPatternScript(ScriptParameters p)
		{
			StringBuilder script = new StringBuilder();
			AppendSettings(script, p);
			script.AppendLine("Block 1: Loop " + p.TargetPattern.Value);
			return script.ToString();
		}

		public static string GenerateBistSequenceScript(ref int firstDataBlockNo, ScriptParameters p, Enum generator, IEnumerable<PatternE> txPatterns)
		{
			StringBuilder script = new StringBuilder();
			script.AppendLine("# " + generator);
			AppendSettings(script, p);
			script.AppendLine("Block 1: Loop Idle until break");
			int block = 2;
			for (int rate = 0; rate <= p.TargetDataRate; rate++)
				script.AppendLine("Block " + block++ + ": Speed negotiation, rate " + rate);
			script.AppendLine("Block " + block++ + ": BIST activation " + p.TargetBistMode.Value);
			firstDataBlockNo = block;
			if (txPatterns != null)
			{
				foreach (PatternE pattern in txPatterns)
					script.AppendLine("Block " + block++ + ": Play " + pattern);
			}
			script.AppendLine("Block " + block + ": Loop " + p.TargetPattern.Value);
			script.AppendLine(FirstDataBlockKey + firstDataBlockNo);
			return script.ToString();
		}

		/// <summary>
		/// Reads the user's script for the generator from the folder (M8040A.seq or M8020A.seq);
		/// its FirstDataBlock line gives the data block.
		/// </summary>
		public static string GetCustomSequenceScript(ref int firstDataBlockNo, string folder, ScriptParameters p, bool generatorIsM8040A, IEnumerable<PatternE> txPatterns)
		{
			string fileName = Path.Combine(folder, generatorIsM8040A ? "M8040A.seq" : "M8020A.seq");
			string script = File.ReadAllText(fileName).Replace("[Pattern]", p.TargetPattern.Value.ToString());
			string line = script.Split('\n').Select(l => l.Trim()).FirstOrDefault(l => l.StartsWith(FirstDataBlockKey));
			if (line == null)
				throw new InvalidDataException(fileName + " has no " + FirstDataBlockKey + " line.");
			firstDataBlockNo = int.Parse(line.Substring(FirstDataBlockKey.Length));
			return script;
		}
	}
}
