/*
 * Describes when a read from the printer link should stop: after a fixed byte count, or on a stop
 * byte repeated a set number of times.
 */
using System;

namespace BraroLin.TSC.Printer {
    abstract class ReadCommSettings {
        protected ReadCommSettings() {
        }
    }

    class ReadCommSettingsByLength : ReadCommSettings {
        /// <summary>
        /// Rejects zero or negative counts with ArgumentException.
        /// </summary>
        public ReadCommSettingsByLength(int bytesToRead) {
            if(bytesToRead <= 0) {
                throw new ArgumentException("Необходимо задать число символов для чтения больше 0.");
            }
            BytesToRead = bytesToRead;
        }

        public int BytesToRead { get; private set; }
    }

    class ReadCommSettingsByStopByte : ReadCommSettings {
        /// <summary>
        /// Single stop byte, the same as passing a repeat count of 1.
        /// </summary>
        public ReadCommSettingsByStopByte(byte stopByte)
            : this(stopByte, 1) {
        }

        /// <summary>
        /// Zero repeats are rejected; the uint type already excludes negatives.
        /// </summary>
        public ReadCommSettingsByStopByte(byte stopByte, uint stopByteCount) {
            if(stopByteCount == 0) {
                throw new ArgumentException("Для критерия остановки чтения по стоповому символу необходимо задать количество повторов стопового символа больше 0.");
            }
            StopByte = stopByte;
            StopByteCount = stopByteCount;
        }

        public byte StopByte { get; private set; }
        public uint StopByteCount { get; private set; }
    }
}
