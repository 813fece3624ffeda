/*
 * Queries a printer's DPI, model, serial number and firmware version and parses the reply.
 * GetCommands fixes four commands whose order ParseAnswer relies on, reading reply line i as the
 * answer to command i. Only DPI is checked as a number; the other three lines are kept as trimmed
 * text. A wrong line count or a bad DPI is logged and thrown as a wrong-answer error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BraroLin.TSC.Printer.TSPL;

namespace BraroLin.TSC.Printer {
    class SysInfo : OutCmdCodeEntity {
        public UInt16 Dpi { get; set; }
        public String Model { get; set; }
        public String SerialNumber { get; set; }
        public String FwVersion { get; set; }

        protected override IEnumerable<String> GetCommands() {
            return new List<string>() { TsplHelper.GetDpiCommand(), TsplHelper.GetModelCommand(), TsplHelper.GetSerialNumberCommand(), TsplHelper.GetFwVersionCommand() };
        }

        public override void ParseAnswer(string answer) {
            // Splits only on Environment.NewLine, so the reply must use that exact separator to
            // yield four lines.
            var answerLines = TrimAnswer(answer).Split(new[] { Environment.NewLine }, StringSplitOptions.None);
            var commandsCount = GetCommands().Count();
            if(answerLines.Length != commandsCount) {
                Singleton<Logging.LoggingService>.Instance.Log.Error("Ошибка получения системной информации принтера. Число строк в ответе (answer={0},answerLines.Length={1}) не соответствует числу запросов {2}.", answer, answerLines.Length, commandsCount);
                throw State.GetWrongAnswerError().ToException();
            }
            for (var i = 0; i < commandsCount; i++) {
                UInt16 outputValue;
                switch (i) {
                    case 0:
                        // DPI must fit UInt16: 203 parses, while 70000 or a blank line fails.
                        if(!UInt16.TryParse(TrimAnswer(answerLines[i]), out outputValue)) {
                            Singleton<Logging.LoggingService>.Instance.Log.Error("Ошибка получения системной информации принтера. DPI не является коротким целым числом без знака (answer={0}, answerLines[{1}]={2})", answer, i, answerLines[i]);
                            throw State.GetWrongAnswerError().ToException();
                        }
                        Dpi = outputValue;
                        break;
                    case 1:
                        Model = TrimAnswer(answerLines[i]);
                        break;
                    case 2:
                        SerialNumber = TrimAnswer(answerLines[i]);
                        break;
                    case 3:
                        FwVersion = TrimAnswer(answerLines[i]);
                        break;
                }
            }
        }

        /// <summary>
        /// Shared preset with fixed values; it is one mutable object for all callers, since its
        /// setters are public.
        /// </summary>
        public static SysInfo Test = new SysInfo {
            Dpi = 203,
            Model = "PrintToFile",
            SerialNumber = "SN",
            FwVersion = "FWVER"
        };
    }
}
