/*
 * Base for printer queries. Subclasses supply TSPL commands, which are turned into output lines of
 * a temporary BASIC program. Callers send its run code, read the answer and pass it to
 * ParseAnswer.
 */
using System.Collections.Generic;
using System.Linq;
using BraroLin.TSC.Printer.TSPL;

namespace BraroLin.TSC.Printer
{
	internal abstract class OutCmdCodeEntity
	{
		public OutCmdCodeEntity()
		{
			// GetCommands runs from this base constructor, before any derived constructor body, so
			// overrides cannot rely on fields that body sets.
			_commands = GetCommands();
			_prog = new BasProgram().AddLines(_commands.Select(c => TsplHelper.GetOutCommand(c)));
		}

		public string GetCode()
		{
			return _prog.GetRunCode();
		}

		public abstract void ParseAnswer(string answer);

		public ReadCommSettings GetAnswerSettings()
		{
			// The second argument is the number of commands.
			return new ReadCommSettingsByStopByte(10, (uint)_commands.Count());
		}

		public string GetDeleteCode()
		{
			return _prog.GetDeleteCode();
		}

		protected static string TrimAnswer(string answer)
		{
			return answer.TrimEnd(System.Environment.NewLine.ToCharArray());
		}

		protected abstract IEnumerable<string> GetCommands();

		private IEnumerable<string> _commands;
		private BasProgram _prog;
	}
	
}
