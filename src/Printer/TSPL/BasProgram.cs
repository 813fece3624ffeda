/*
 * Collects BASIC lines and wraps them in a TSPL download of a temporary program file. GetRunCode
 * and GetDeleteCode use the same file name.
 */
using System.Collections.Generic;
using System.Text;

namespace BraroLin.TSC.Printer.TSPL
{
	/// <summary>
	/// Программа на BASIC
	/// </summary>
	internal class BasProgram
	{
		public BasProgram AddLine(string line)
		{
			return AddLines(line);
		}

		public BasProgram AddLines(params string[] lines)
		{
			return AddLines((IEnumerable<string>)lines);
		}

		public BasProgram AddLines(IEnumerable<string> lines)
		{
			_lines.AddRange(lines);
			return this;
		}

		public string GetRunCode()
		{
			var sb = new StringBuilder();
			// The output is DOWNLOAD "Tmp.BAS", each stored line, EOP, then the bare name Tmp,
			// each ending with Environment.NewLine.
			sb.AppendLine("DOWNLOAD " + _tmpProgramName);
			foreach (var line in _lines)
			{
				sb.AppendLine(line);
			}
			sb.AppendLine("EOP");
			sb.AppendLine("Tmp");

			return sb.ToString();
		}

		public string GetDeleteCode()
		{
			return string.Format("KILL {0}{1}", _tmpProgramName, System.Environment.NewLine);
		}

		private List<string> _lines = new List<string>();
		private string _tmpProgramName = "\"Tmp.BAS\"";
	}
}
