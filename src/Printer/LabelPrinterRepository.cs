using System.Collections.Generic;
using System.Linq;

namespace BraroLin.TSC.Printer
{
    /// <summary>
    /// Открытые принтеры этикеток по их идентификаторам.
    /// </summary>
    public class LabelPrinterRepository : Singleton<LabelPrinterRepository>
    {
        private readonly Dictionary<string, ILabelPrinter> _printers = new Dictionary<string, ILabelPrinter>();
        private readonly Dictionary<string, ConnectionSettings> _connections = new Dictionary<string, ConnectionSettings>();

        private LabelPrinterRepository()
        {
        }

        /// <summary>
        /// Открывает принтер с указанными настройками подключения или возвращает уже открытый для того же подключения.
        /// </summary>
        public ILabelPrinter Open(ConnectionSettings settings)
        {
            var printer = GetByConnectionSettings(settings);
            if (printer != null)
            {
                return printer;
            }

            printer = settings.IsUsb() ? (ILabelPrinter)new UsbLabelPrinter(settings) : new LabelPrinter(settings);
            // Both maps share the DeviceId key and must change together, since
            // GetByConnectionSettings indexes _printers with a key taken from _connections. A
            // repeated DeviceId overwrites the earlier entry without closing it.
            _printers[printer.DeviceId] = printer;
            _connections[printer.DeviceId] = settings;
            return printer;
        }

        /// <summary>
        /// Возвращает открытый принтер для того же подключения (то же имя USB-принтера или тот же COM-порт) или null.
        /// </summary>
        public ILabelPrinter GetByConnectionSettings(ConnectionSettings settings)
        {
            var deviceId = _connections
                .Where(c => c.Value.IsUsb() == settings.IsUsb() && (settings.IsUsb() ? c.Value.PrinterName == settings.PrinterName : c.Value.PortNumber == settings.PortNumber))
                .Select(c => c.Key)
                .FirstOrDefault();

            return deviceId == null ? null : _printers[deviceId];
        }

        /// <summary>
        /// Возвращает открытый принтер или null.
        /// </summary>
        public ILabelPrinter Get(string deviceId)
        {
            ILabelPrinter printer;
            // Checked for null first because Dictionary.TryGetValue throws on a null key.
            return deviceId != null && _printers.TryGetValue(deviceId, out printer) ? printer : null;
        }

        /// <summary>
        /// Закрывает принтер и возвращает его или null, если принтер с таким идентификатором не открыт.
        /// </summary>
        public ILabelPrinter Close(string deviceId)
        {
            var printer = Get(deviceId);
            if (printer != null)
            {
                // Entries are removed only after Close returns, so if Close throws the printer
                // stays registered.
                printer.Close();
                _printers.Remove(deviceId);
                _connections.Remove(deviceId);
            }

            return printer;
        }

        /// <summary>
        /// Закрывает все открытые принтеры.
        /// </summary>
        public void CloseAll()
        {
            // Keys are copied first because Close removes entries, and changing a Dictionary while
            // enumerating it throws.
            foreach (var deviceId in _printers.Keys.ToList())
            {
                Close(deviceId);
            }
        }
    }
}
