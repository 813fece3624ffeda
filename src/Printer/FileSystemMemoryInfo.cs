/*
 * Queries a printer for DRAM, flash and memory-card sizes and parses the reply into three holders.
 * GetCommands yields seven query commands in a fixed order, and ParseAnswer expects one reply line
 * per command in that same order, mapping line i to the i-th field. Every line must be an unsigned
 * 64-bit number, and the installed flag must be 0 or 1. Any mismatch is logged and thrown as a
 * wrong-answer error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BraroLin.TSC.Printer.TSPL;

namespace BraroLin.TSC.Printer {
    class FileSystemMemoryInfo : OutCmdCodeEntity {
        /// <summary>
        /// Creates the three holders up front so ParseAnswer can assign into them without null
        /// checks.
        /// </summary>
        public FileSystemMemoryInfo() {
            Dram = new MemoryInfo();
            Flash = new MemoryInfo();
            MemoryCard = new MemoryCardInfo();
        }

        public MemoryInfo Dram { get; private set; }
        public MemoryInfo Flash { get; private set; }
        public MemoryCardInfo MemoryCard { get; private set; }

        protected override IEnumerable<string> GetCommands() {
            yield return TsplHelper.GetDramCapacityCommand();
            yield return TsplHelper.GetDramAvailableCommand();
            yield return TsplHelper.GetFlashCapacityCommand();
            yield return TsplHelper.GetFlashAvailableCommand();
            yield return TsplHelper.GetMemoryCardCapacityCommand();
            yield return TsplHelper.GetMemoryCardAvailableCommand();
            yield return TsplHelper.GetMemoryCardInstalledCommand();
        }

        public override void ParseAnswer(string answer) {
            // Splits only on Environment.NewLine; a reply that uses another line break stays one
            // line and fails the count check below.
            var answerLines = TrimAnswer(answer).Split(new[] { Environment.NewLine }, StringSplitOptions.None);
            var commandsCount = GetCommands().Count();
            // For example, a six-line reply checked against seven commands is rejected before any
            // field is set.
            if(answerLines.Length != commandsCount) {
                Singleton<Logging.LoggingService>.Instance.Log.Error("Ошибка получения системной информации принтера. Число строк в ответе (answer={0},answerLines.Length={1}) не соответствует числу запросов {2}.", answer, answerLines.Length, commandsCount);
                throw State.GetWrongAnswerError().ToException();
            }
            for (var i = 0; i < commandsCount; i++) {
                UInt64 v = 0;
                // Label used only in the error log, picked by the same index as the assignment
                // below.
                var n = "unknown";
                switch (i) {
                    case 0:
                        n = "Dram.Capacity";
                        break;
                    case 1:
                        n = "Dram.Available";
                        break;
                    case 2:
                        n = "Flash.Capacity";
                        break;
                    case 3:
                        n = "Flash.Available";
                        break;
                    case 4:
                        n = "MemoryCard.Capacity";
                        break;
                    case 5:
                        n = "MemoryCard.Available";
                        break;
                    case 6:
                        n = "MemoryCard.IsInstalled";
                        break;
                }
                // A failure here leaves the fields from earlier lines already assigned.
                if(!UInt64.TryParse(TrimAnswer(answerLines[i]), out v)) {
                    Singleton<Logging.LoggingService>.Instance.Log.Error("Ошибка получения информации о памяти принтера. {0} не является длинным целым числом без знака (answer={1}, answerLines[{2}]={3})", n, answer, i, answerLines[i]);
                    throw State.GetWrongAnswerError().ToException();
                }
                switch (i) {
                    case 0:
                        Dram.Capacity = v;
                        break;
                    case 1:
                        Dram.Available = v;
                        break;
                    case 2:
                        Flash.Capacity = v;
                        break;
                    case 3:
                        Flash.Available = v;
                        break;
                    case 4:
                        MemoryCard.Capacity = v;
                        break;
                    case 5:
                        MemoryCard.Available = v;
                        break;
                    case 6:
                        // Any value other than 0 or 1, such as 2, is rejected rather than read as
                        // true.
                        if(v != 0 && v != 1) {
                            Singleton<Logging.LoggingService>.Instance.Log.Error("Ошибка получения информации о памяти принтера. Настройка {0} имеет неверное значение {1} (answer={2}, answerLines[{3}]={4})", n, v, answer, i, answerLines[i]);
                            throw State.GetWrongAnswerError().ToException();
                        } else {
                            MemoryCard.IsInstalled = v == 1;
                        }
                        break;
                }
            }
        }
    }
}
