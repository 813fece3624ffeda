/*
 * Turns raw integer serial-port parameters and a printer name into typed, validated connection
 * settings. The constructor passes each integer through a To* helper, which calls the matching
 * public static Validate* method and then returns the value, cast to the System.IO.Ports enum
 * where needed. A Validate* method that rejects a value throws the exception built by
 * State.GetOtherError(...).ToException(), so construction stops at the first bad parameter. IsUsb
 * reports whether a non-blank printer name was supplied.
 */
using System;
using System.IO.Ports;

namespace BraroLin.TSC.Printer
{
    using BraroLin.TSC.Settings;

    public class ConnectionSettings
    {
        public ConnectionSettings(Parameters parameters)
        {
            // Checks run in this order: port, baud rate, parity, data bits, stop bits. The printer
            // name is copied without any check.
            PortNumber = ToPortNumber(parameters.PortNumber);
            BaudRate = ToBaudRate(parameters.BaudRate);
            Parity = ToParity(parameters.Parity);
            DataBits = ToDataBits(parameters.DataBits);
            StopBits = ToStopBits(parameters.StopBits);
            PrinterName = parameters.PrinterName;
        }

        public int PortNumber {get;private set;}

        public int BaudRate {get;private set;}

        public Parity Parity {get;private set;}

        public int DataBits {get;private set;}

        public StopBits StopBits {get;private set;}

        public string PrinterName {get;private set;}

        private int ToPortNumber(int portNumberParam)
        {
            ValidatePortNumber(portNumberParam);
            return portNumberParam;
        }

        private int ToBaudRate(int baudRateParam)
        {
            ValidateBaudRate(baudRateParam);
            return baudRateParam;
        }

        private Parity ToParity(int parityParam)
        {
            ValidateParity(parityParam);
            // The cast is reached only after validation, so the result is always None, Odd or
            // Even.
            return (Parity)Enum.ToObject(typeof(Parity), parityParam);
        }

        private int ToDataBits(int dataBitsParam)
        {
            ValidateDataBits(dataBitsParam);
            return dataBitsParam;
        }

        private StopBits ToStopBits(int stopBitsParam)
        {
            ValidateStopBits(stopBitsParam);
            return (StopBits)Enum.ToObject(typeof(StopBits), stopBitsParam);
        }

        public static void ValidatePortNumber(int portNumberParam)
        {
            // Accepts 1 to 256 inclusive. 0 and 257 both throw.
            if (portNumberParam < 1 || portNumberParam > 256)
            {
                throw State
                    .GetOtherError(string.Format("Неверное значение '{0}' параметра {1}", portNumberParam, ParameterName.PortNumber))
                    .ToException();
            }
        }

        public static void ValidateBaudRate(int baudRateParam)
        {
            // Only these seven rates pass. A value such as 14400 falls through to the throw.
            switch (baudRateParam)
            { 
                case 2400:
                case 4800:
                case 9600:
                case 19200:
                case 38400:
                case 57600:
                case 115200:
                    return;
            }

            throw State
                .GetOtherError(string.Format("Неверное значение '{0}' параметра {1}", baudRateParam, ParameterName.BaudRate))
                .ToException();
        }

        public static void ValidateParity(int parityParam)
        {
            // Parity defines None=0, Odd=1, Even=2, Mark=3 and Space=4. The range check also
            // rejects Mark and Space, even though they are defined.
            if (!Enum.IsDefined(typeof(Parity), parityParam) || parityParam < 0 || parityParam > 2)
            {
                throw State
                    .GetOtherError(string.Format("Неверное значение '{0}' параметра {1}", parityParam, ParameterName.Parity))
                    .ToException();
            }
        }

        public static void ValidateDataBits(int dataBitsParam)
        {
            if (dataBitsParam != 7 && dataBitsParam != 8)
            { 
                throw State
                    .GetOtherError(string.Format("Неверное значение '{0}' параметра {1}", dataBitsParam, ParameterName.DataBits))
                    .ToException();        
            }
        }

        public static void ValidateStopBits(int stopBitsParam)
        {
            // StopBits defines None=0, One=1, Two=2 and OnePointFive=3. Only One and Two are
            // accepted.
            if (!Enum.IsDefined(typeof(StopBits), stopBitsParam) || (stopBitsParam != 1 && stopBitsParam != 2))
            { 
                throw State
                    .GetOtherError(string.Format("Неверное значение '{0}' параметра {1}", stopBitsParam, ParameterName.StopBits))
                    .ToException();
            }
        }

        public bool IsUsb()
        { 
            // The Trim check makes a whitespace-only name such as "  " return false, just like
            // null or an empty string.
            return !string.IsNullOrEmpty(PrinterName) && !string.IsNullOrEmpty(PrinterName.Trim());
        }
    }
}
