/*
 * Holds the serial connection parameters and printer name as a single shared instance, filled from
 * the defaults in a settings definition. SetDefaults walks every parameter and parses numeric
 * defaults with int.Parse. It routes them through property setters that validate each value with
 * ConnectionSettings before storing it. An unknown parameter name stops the walk with an error.
 */
using System.Linq;
using BraroLin.TSC.Printer;

namespace BraroLin.TSC.Settings {
    public class Parameters : Singleton<Parameters> {
        private int _portNumber;
        private int _baudRate;
        private int _parity;
        private int _dataBits;
        private int _stopBits;
        private string _printerName;

        /// <summary>
        /// Private, so no outside code can create a second instance with new.
        /// </summary>
        private Parameters() {
        }

        /// <summary>
        /// Parameters without a default are skipped and keep their current value. A duplicate name
        /// is applied again, so the later one wins. A non-numeric default makes int.Parse throw,
        /// and values set before that point stay. Returns this so calls can be chained.
        /// </summary>
        public Parameters SetDefaults(Settings settings) {
            var parameters = settings.GetParameters().ToList();
            foreach(var parameter in parameters) {
                switch(parameter.Name) {
                    case ParameterName.PortNumber:
                        if(parameter.DefaultValueSpecified) { PortNumber = int.Parse(parameter.DefaultValue); }
                        break;
                    case ParameterName.BaudRate:
                        if(parameter.DefaultValueSpecified) { BaudRate = int.Parse(parameter.DefaultValue); }
                        break;
                    case ParameterName.Parity:
                        if(parameter.DefaultValueSpecified) { Parity = int.Parse(parameter.DefaultValue); }
                        break;
                    case ParameterName.DataBits:
                        if(parameter.DefaultValueSpecified) { DataBits = int.Parse(parameter.DefaultValue); }
                        break;
                    case ParameterName.StopBits:
                        if(parameter.DefaultValueSpecified) { StopBits = int.Parse(parameter.DefaultValue); }
                        break;
                    case ParameterName.PrinterName:
                        if(parameter.DefaultValueSpecified) { PrinterName = parameter.DefaultValue; }
                        break;
                    default:
                        throw State.GetOtherError(string.Format("Неизвестный параметр {0} в таблице параметров.", parameter)).ToException();
                }
            }
            return this;
        }

        public int PortNumber {
            get { return _portNumber; }
            set {
                // Validation runs before the store, so if it throws, the stored port number stays
                // unchanged.
                ConnectionSettings.ValidatePortNumber(value);
                _portNumber = value;
            }
        }
        public int BaudRate {
            get { return _baudRate; }
            set {
                ConnectionSettings.ValidateBaudRate(value);
                _baudRate = value;
            }
        }
        public int Parity {
            get { return _parity; }
            set {
                ConnectionSettings.ValidateParity(value);
                _parity = value;
            }
        }
        public int DataBits {
            get { return _dataBits; }
            set {
                ConnectionSettings.ValidateDataBits(value);
                _dataBits = value;
            }
        }
        public int StopBits {
            get { return _stopBits; }
            set {
                ConnectionSettings.ValidateStopBits(value);
                _stopBits = value;
            }
        }
        public string PrinterName {
            get { return _printerName; }
            // Unlike the numeric settings, any string, including null, is accepted.
            set { _printerName = value; }
        }
    }
}
