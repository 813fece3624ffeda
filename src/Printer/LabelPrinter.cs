/*
 * Drives a label printer over a serial port. The constructor opens and configures the port, and
 * each query writes a text command and reads the printer's reply as a fixed length or up to a
 * count of stop bytes. PrintLabels is the main path: it validates the XML label table against an
 * embedded schema and deserializes it. It then checks the package status against the template kept
 * from earlier calls, builds the printer code, saves a copy to a file and sends it to the port.
 * Port number 0 means no printer: no port is opened, Initialize returns at once, system info comes
 * from SysInfo.Test, the font list is a fixed set and printing only writes the file. Shared state
 * is the port, the init flag, the template carried between PrintLabels calls and a static schema
 * set loaded once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using BraroLin.TSC.Logging;
using BraroLin.TSC.Printer.Labels;
using BraroLin.TSC.Printer.Labels.Templates;
using BraroLin.TSC.Printer.TSPL;

namespace BraroLin.TSC.Printer
{
    /// <summary>
    /// Each instance holds one serial connection and at most one open label package. Close, Dispose
    /// and ILabelPrinter.Close all end in Dispose(bool), which closes the port once. A package
    /// started with First must be ended by a Last call before a new First is accepted, because
    /// _currentLabelTemplate is the only record that a package is open.
    /// </summary>
    public class LabelPrinter : ILabelPrinter, IDisposable
    {
        // To detect redundant calls
        private bool disposed;

        /// <summary>
        /// Параметры настройки подключения к принтеру.
        /// </summary>
        private ConnectionSettings _connectionSettings;

        /// <summary>
        /// COM-порт принтера.
        /// </summary>
        private SerialPort _port;

        /// <summary>
        /// Флаг того, что инициализация порта выполнена ранее.
        /// </summary>
        private bool _commInitialized;

        /// <summary>
        /// Идентификатор принтера.
        /// </summary>
        private string _deviceId;

        /// <summary>
        /// Схема XSD для проверки XML-описания таблицы этикеток.
        /// </summary>
        private static XmlSchemaSet _labelsPackageSchemaSet;

        /// <summary>
        /// Текущий шаблон этикетки <see cref="LabelTemplate"/>. 
        /// Если пакет этикеток не начат или завершен, то значение равно null.
        /// </summary>
        private LabelTemplate _currentLabelTemplate;

        /// <summary>
        /// Создает принтер этикеток и инициализирует подключение к нему.
        /// </summary>
        /// <param name="connectionSettings">Настройки подключения к принтеру.</param>
        public LabelPrinter(ConnectionSettings connectionSettings)
        {
            // The settings are stored before InitCommunication runs, because it and the NoPrinter
            // property read the port number and serial parameters from this field.
            _connectionSettings = connectionSettings;
            try
            {
                // primaryInit is true here, so the SerialPort object is built and configured from
                // the settings. Later reopenings from WriteComm pass false and reuse that same
                // object.
                InitCommunication(true);
            }
            catch
            {
                // Объект не будет создан: порт, открытый до ошибки, закрывается здесь.
                CloseCommunication();
                // The bare throw keeps the communication error built in InitCommunication,
                // together with its inner exception.
                throw;
            }
        }

        /// <summary>
        /// Runs the printer queries one after another and discards their return values. What
        /// matters here are the checks inside each query, which throw when a reply has an
        /// unexpected shape. Each query writes its command and reads its reply before the next
        /// command is sent. Bytes left unread stay in the input buffer and would be read by the
        /// next ReadComm.
        /// </summary>
        void ILabelPrinter.Initialize()
        {
            // With port number 0 there is no port, so any query would fail. Returning here lets
            // Initialize succeed in that mode.
            if (NoPrinter)
            {
                return;
            }

            GetStatus();
            GetAdvancedStatus();
            GetMileage();
            GetFreeMemory();
            IsRTCPresents();
            GetFiles();
            GetRegionalSettings();
            GetSysInfo();
            GetFileSystemMemoryInfo();
        }

        /// <summary>
        /// Метод печати одной или нескольких этикеток согласно пакету этикеток в формате XML.
        /// <para>
        /// Подробное описание формата XML-структуры таблицы этикеток приведено в XML-схеме LabelsPackage.xsd.
        /// </para>
        /// <para>
        /// Значение параметра packageStatus зависит от позиции этикетки в пакете печатаемых этикеток:
        /// <list type="table">
        ///    <listheader>
        ///        <term>статус пакета</term> 
        ///        <description>описание кода обработки печати этикетки в пакете</description>
        ///    </listheader>
        ///    <item>
        ///        <term><see cref="LabelsPackageStatus.First"/></term> 
        ///        <description>Начало пакета, создает шаблон <see cref="LabelTemplate"/> для всего набора этикеток.
        ///                     <para>
        ///                     Обязательно требует присутствия в таблице секции <see cref="Formatting">Formatting</see> 
        ///                     с описанием шаблона <see cref="LabelTemplate">этикетки для печати</see>.
        ///                     </para>
        ///        </description>
        ///    </item>
        ///    <item>
        ///        <term><see cref="LabelsPackageStatus.Regular"/></term> 
        ///        <description>Код при печати любых этикеток за исключением первой и последней в наборе.
        ///                     <para>
        ///                     Не допускает присутствия в таблице секции <see cref="Formatting">Formatting</see>.
        ///                     </para>
        ///        </description>
        ///    </item>
        ///    <item>
        ///        <term><see cref="LabelsPackageStatus.Last"/></term> 
        ///        <description>Завершение пакета.
        ///                     <para>
        ///                     Если пакет не был начат (единственный вызов), требует присутствия в таблице секции 
        ///                     <see cref="Formatting">Formatting</see>, иначе не допускает её присутствия.
        ///                     </para>
        ///        </description>
        ///    </item>
        /// </list>
        /// </para>
        /// </summary>
        /// <param name="labelsTable">Описание таблицы этикеток в XML формате.</param>
        /// <param name="packageStatus">Код статуса обработки печати текущего пакета этикеток <see cref="T:LabelsPackageStatus"/>.</param>
        void ILabelPrinter.PrintLabels(string labelsTable, LabelsPackageStatus packageStatus)
        {
            // информация о принтере требуется: для расчета выражений TSPL (кол-во строк и информации о точках на дюйм)
            SysInfo sysInfo = NoPrinter ? SysInfo.Test : GetSysInfo();
            // Schema validation and deserialization run before any package-status check. A
            // malformed table therefore throws an XML error even when the status would also be
            // rejected, and _currentLabelTemplate is not touched.
            Labels.Data package = GetLabelsPackage(labelsTable);
            Formatting formatting = package.GetFormatting();
            LabelTemplate template = null;

            // The font list comes from the printer's file listing, or from the fixed list when
            // there is no printer. Only names ending in .ttf, compared without regard to case,
            // reach template creation. For example, "ARIALR.TTF" passes while a name ending in
            // .PCX would not. GetFiles is queried on every call, not cached.
            IEnumerable<string> ttfs = GetFiles().Where(f => f.EndsWith(".ttf", StringComparison.InvariantCultureIgnoreCase));

            // First needs no open package and a Formatting section. Regular needs an open package
            // and no Formatting. Last either closes an open package, with no Formatting allowed,
            // or, when none is open, serves as a one-call package that needs Formatting. Only
            // First and the one-call Last build a new template; the other cases reuse the stored
            // one.
            switch (packageStatus)
            {
                case LabelsPackageStatus.First:
                    // A second First without a Last in between is rejected, so the stored template
                    // cannot be replaced in the middle of a package.
                    if (_currentLabelTemplate != null)
                    {
                        throw State.GetMethodArgValueInvalidError("Метод уже был вызван со статусом пакета 'First'.").ToException();
                    }
                    if (formatting == null)
                    {
                        throw State.GetFormattingInvalidError("При вызове метода со статусом пакета 'First' в таблице этикеток должна присутствовать " +
                                                              "секция описания форматирования шаблона этикетки (Formatting)").ToException();
                    }
                    // The template is built from the printer's dots per inch, the TTF names and
                    // the Formatting section. It stays in a local variable and is stored in the
                    // field only after printing succeeds.
                    template = LabelTemplate.Create(sysInfo.Dpi, ttfs, formatting);
                    break;
                case LabelsPackageStatus.Regular:
                    if (_currentLabelTemplate == null)
                    {
                        throw State.GetMethodArgValueInvalidError("Метод ещё не был вызван cо статусом пакета 'First'").ToException();
                    }
                    if (formatting != null)
                    {
                        throw State.GetFormattingInvalidError(String.Format(
                            "При вызове метода со статусом пакета 'Regular' в таблице этикеток не может присутствовать " +
                            "секция описания форматирования шаблона этикетки (Formatting)"
                            )).ToException();
                    }
                    break;
                case LabelsPackageStatus.Last:
                    if (_currentLabelTemplate == null)
                    {
                        if (formatting == null)
                        {
                            throw State.GetFormattingInvalidError(
                                "При единственном вызове метода со статусом пакета 'Last' в таблице этикеток должна присутствовать " +
                                "секция описания форматирования шаблона этикетки (Formatting)")
                                .ToException();
                        }
                        // For a one-call package this template is used once and never stored,
                        // since the Last handling after printing clears the field anyway.
                        template = LabelTemplate.Create(sysInfo.Dpi, ttfs, formatting);
                    }
                    else
                    {
                        if (formatting != null)
                        {
                            throw State.GetFormattingInvalidError(
                                String.Format("При завершающем вызове метода со статусом пакета 'Last' " +
                                              "в таблице этикеток не может присутствовать секция описания форматирования шаблона этикетки (Formatting)"
                                        ))
                                .ToException();
                        }
                    }
                    break;
                // Any value other than the three named statuses is rejected, for example an
                // integer cast to LabelsPackageStatus.
                default:
                    throw State.GetMethodArgValueInvalidError(String.Format("Неизвестный статус пакета {0}", packageStatus)).ToException();
            }

            // The stored template wins when there is one. For Regular and a closing Last, the
            // local template is null and the field is used; for First and a one-call Last, the
            // field is null and the new local template is used. Every switch case that would leave
            // both null has already thrown, so the result is never null here.
            string tspl = (_currentLabelTemplate ?? template).GetLabelsTspl(sysInfo.Dpi, package.GetLabels());

            // Printing happens before the state update. If writing the file or the port throws, a
            // First call leaves no package open and can be repeated, and a Last call leaves the
            // package open.
            Print(tspl);

            if (packageStatus == LabelsPackageStatus.First)
            {
                _currentLabelTemplate = template;
            }

            // Clearing here ends the package both after a closing Last and after a one-call Last.
            // The next call must then start again with First or a one-call Last.
            if (packageStatus == LabelsPackageStatus.Last)
            {
                _currentLabelTemplate = null;
            }
        }

        string ILabelPrinter.Test()
        {
            // With no printer, the model and firmware come from SysInfo.Test. Otherwise a real
            // system-info query runs, so a communication or answer error comes out as an exception
            // rather than as a returned message.
            SysInfo sysInfo = NoPrinter ? SysInfo.Test : GetSysInfo();
            return String.Format("Тест выполнен успешно на принтере {0} с прошивкой версии {1}.", sysInfo.Model, sysInfo.FwVersion);
        }

        // Summary:
        //     Закрывает порт и освобождает ресурсы.
        void ILabelPrinter.Close()
        {
            // Forwards to the public Close, so the interface route and the IDisposable route run
            // the same one-time disposal.
            Close();
        }

        /// <summary>
        /// Закрывает порт и освобождает ресурсы.
        /// </summary>
        /// <remarks>
        /// <para>
        /// Метод <see cref="SerialPort.Close"/> закрывает порт и освобождает ресурсы, инициализированные и используемые объектом 
        /// <see cref="SerialPort"/> во время его открытия, в том числе внутренние входной и выходной буферы, состояние и 
        /// обработчики событий.
        /// </para>
        /// <para>
        /// Вызывает метод <see cref="Dispose(bool)"/> для чистки ресурсов, после чего вызывает <see cref="GC.SuppressFinalize">GC.SuppressFinalize.</see>
        ///  </para>
        /// </remarks>
        public void Close()
        {
            // After the first call the disposed flag is set, so later calls to Close or Dispose do
            // nothing.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        // To correctly implement the disposable pattern.
        public void Dispose()
        {
            Close();
        }

        string ILabelPrinter.DeviceId
        {
            // The id is "Device@" plus the port name, for example "Device@COM3" for port 3, or
            // "Device@NULL" when the port number is 0.
            get { return _deviceId; }
        }

        int ILabelPrinter.PortNumber
        {
            // Read from the stored settings, so it reports the configured number whether or not
            // the port is open.
            get { return _connectionSettings.PortNumber; }
        }

        /// <summary>
        /// Инициализация подключения к принтеру.
        /// </summary>
        /// <param name="primaryInit">Требуется ли полная инициализация COM-порта (флаг первоначально существующего подключения).</param>
        private void InitCommunication(bool primaryInit)
        {
            try
            {
                // For port 0 only the device id is set and no port is touched. _commInitialized
                // still becomes true at the end, and that is what makes NoPrinter true.
                if (_connectionSettings.PortNumber == 0)
                {
                    _deviceId = GetDeviceId("NULL");
                }
                else
                {
                    if (primaryInit)
                    {
                        // For example, PortNumber 3 gives the name "COM3".
                        string portName = String.Format("COM{0}", _connectionSettings.PortNumber);
                        _deviceId = GetDeviceId(portName);

                        // Any earlier port object is closed and released before it is replaced, so
                        // a repeated primary init does not leave the old port open.
                        CloseCommunication();
                        _port = new SerialPort(portName, _connectionSettings.BaudRate,
                                               _connectionSettings.Parity, _connectionSettings.DataBits, _connectionSettings.StopBits);
                        // ReadComm calls Read only when BytesToRead is positive and keeps its own
                        // deadline of 3000 ms. The WriteTimeout set next reads _port.BaudRate, so
                        // the port object must already exist with its baud rate.
                        _port.ReadTimeout = 100;

                        // Расчет ожидаемого времени записи в порт
                        _port.WriteTimeout = GetWriteWaitTimeout(_port.WriteBufferSize);

                        // Кодировка 1251 является однобайтовой, не включает символы Unicode.
                        _port.Encoding = System.Text.Encoding.GetEncoding(1251);
                    }

                    // This runs for both primary and repeat init. With primaryInit false it
                    // reopens the existing _port with its earlier settings, so a primary init must
                    // have created the object first.
                    _port.Open();
                    // Both buffers are emptied after opening, so stale bytes are not taken as the
                    // reply to the first command sent.
                    _port.DiscardInBuffer();
                    _port.DiscardOutBuffer();

                    // Делаем обращение без каких-либо результатов какой бы то ни было команды.
                    _port.WriteLine(String.Empty);
                    // Чистка буфера
                    _port.DiscardOutBuffer();
                }
            }
            catch (IOException e)
            {
                // Each specific exception type maps to its own communication-error text, and
                // Exception is caught last as a general fallback. The original exception is passed
                // to ToException as the inner exception.
                throw State
                    .GetCommunicationError(
                        "Ошибка открытия порта. Возможные причины: " + "'Порт не найден в системе', 'Порт находится в некорректном состоянии'.")
                    .ToException(e);
            }
            catch (UnauthorizedAccessException e)
            {
                throw State
                    .GetCommunicationError("Ошибка открытия порта. Возможные причины: " + "'Порт уже открыт этой или другой программой', " +
                                           "'Нет доступа к порту'.")
                    .ToException(e);
            }
            catch (ArgumentOutOfRangeException e)
            {
                throw State
                    .GetCommunicationError("Ошибка открытия порта. Возможные причины: " + "'Один или несколько параметров настройки порта " +
                                           "имеют неверное значение'.")
                    .ToException(e);
            }
            catch (InvalidOperationException e)
            {
                throw State
                    .GetCommunicationError("Ошибка открытия порта. Возможные причины: " + "'Порт уже открыт этой программой'.")
                    .ToException(e);
            }
            catch (Exception e)
            {
                throw State.GetCommunicationError("Ошибка открытия порта").ToException(e);
            }

            // Reached only when no exception was thrown. After a failed init the flag stays as it
            // was, which is false after CloseCommunication.
            _commInitialized = true;
        }

        /// <summary>
        /// Возвращает идентификатор принтера.
        /// </summary>
        /// <returns>Строка с доступом к принтеру.</returns>
        private static string GetDeviceId(string comPortName)
        {
            return "Device@" + comPortName;
        }

        /// <summary>
        /// Возвращает таймаут ожидания записи в порт.
        /// </summary>
        /// <param name="bufferSize">Размер буфера.</param>
        /// <returns>Время записи буфера в порт, мс.</returns>
        /// <remarks>
        /// Расчет ожидаемого времени записи в порт выражается формулой:
        /// <para>y = x / (speed / 8) * 15 * 0,1 * 1000.</para>
        /// </remarks>
        private int GetWriteWaitTimeout(int bufferSize)
        {
            // Bytes divided by baud/8 is the transfer time in seconds. It is multiplied by 15 *
            // 0.1 = 1.5, then by 1000 to get milliseconds, and rounded down. Example: 2048 bytes
            // at 9600 baud gives 2048 / 1200 = 1.7067 s, times 1.5 is 2.56 s, so 2560 ms. Decimal
            // arithmetic avoids integer truncation in the division.
            return (int) Math.Floor((bufferSize / ((decimal) _port.BaudRate / 8)) * 15 * 0.1m * 1000);
        }

        /// <summary>
        /// Пишет данные в COM-порт.
        /// </summary>
        /// <param name="data">Строка данных.</param>
        private void WriteComm(string data)
        {
            // A closed port is reopened with its existing settings. This relies on _port still
            // referring to the object created by the primary init.
            if (!_port.IsOpen)
            {
                InitCommunication(false);
            }

            // преобразуем данные в массив байтов
            byte[] buffer = _port.Encoding.GetBytes(data);
            List<int> waitTimes = new List<int>();
            int offset = 0;

            // вычисляем кол-во частей
            int parts = buffer.Length / _port.WriteBufferSize;
            int start = Environment.TickCount;
            // The bytes are sent in whole write-buffer chunks, then a remainder. For example, 5000
            // bytes with a 2048-byte write buffer gives parts = 2 writes of 2048 bytes and a last
            // write of 904 bytes. After each write the thread sleeps for that chunk's expected
            // transfer time minus the time Write itself took, so the next chunk is not queued
            // while the previous one is still being sent.
            for (int i = 0; i < parts; i++)
            {
                int startWrite = Environment.TickCount;

                WriteCommBytes(buffer, offset, _port.WriteBufferSize);
                offset += _port.WriteBufferSize;

                int endWrite = Environment.TickCount;
                // This value is negative when Write took longer than the estimate, and then no
                // sleep happens.
                int waitTime = GetWriteWaitTimeout(_port.WriteBufferSize) - (endWrite - startWrite);
                waitTimes.Add(waitTime);
                if (waitTime > 0)
                {
                    System.Threading.Thread.Sleep(waitTime);
                }
            }

            // The remainder is written only when the length is not a whole multiple of the buffer
            // size. For example, 904 bytes at 9600 baud then waits up to 904 / 1200 * 1500 = 1130
            // ms. An empty string writes nothing at all.
            if (offset < buffer.Length)
            {
                int startWrite = Environment.TickCount;
                int bufferSizeNew = buffer.Length - offset;

                WriteCommBytes(buffer, offset, bufferSizeNew);
                offset += bufferSizeNew;

                int endWrite = Environment.TickCount;
                int waitTime = GetWriteWaitTimeout(bufferSizeNew) - (endWrite - startWrite);
                waitTimes.Add(waitTime);
                if (waitTime > 0)
                {
                    System.Threading.Thread.Sleep(waitTime);
                }
            }

            int end = Environment.TickCount;
        }

        /// <summary>
        /// Turns the closed-port and timeout exceptions of SerialPort.Write into communication
        /// errors. Other exception types pass through unchanged.
        /// </summary>
        private void WriteCommBytes(byte[] buffer, int offset, int count)
        {
            try
            {
                _port.Write(buffer, offset, count);
            }
            catch (InvalidOperationException e)
            {
                throw State.GetCommunicationError(
                    "Ошибка отправки данных через порт. Возможные причины: " +
                    "'Порт закрыт', 'Порт был удален из системы после его открытия'.")
                           .ToException(e);
            }
            catch (TimeoutException e)
            {
                throw State.GetCommunicationError("Ошибка отправки данных через порт. " +
                                                  "Возможные причины: " +
                                                  "'Операция отправки данных через порт не была завершена в течение заданного таймаута'.")
                           .ToException(e);
            }
        }

        /// <summary>
        /// Читает данные с COM-порта.
        /// </summary>
        private byte[] ReadComm(ReadCommSettings readCommSettings)
        {
            // The port is polled until the reply is complete or 3000 ms have passed. Replies are
            // gathered in a fixed buffer of 4096 bytes.
            int totalBytesRead = 0;
            byte[] inBuf = new byte[4096];
            int cycles = 0;
            int stopByteCount = 0;

            // The runtime type of the settings chooses the mode: by length or by stop byte. In
            // stop-byte mode Read asks for one byte at a time, so reading ends right after the
            // last required stop byte and any later bytes stay in the port for the next read.
            ReadCommSettingsByLength readCommSettingsByLength = readCommSettings as ReadCommSettingsByLength;
            ReadCommSettingsByStopByte readCommSettingsByStopByte = readCommSettings as ReadCommSettingsByStopByte;

            int deadline = Environment.TickCount + 3000;
            bool completed = false;

            do
            {
                if (_port.BytesToRead > 0)
                {
                    // Checked before reading, so a reply that would overflow the 4096-byte buffer
                    // is logged with the counts and rejected as a wrong answer.
                    if (totalBytesRead + _port.BytesToRead > inBuf.Length)
                    {
                        Singleton<LoggingService>.Instance.Log.Error("Ошибка чтения данных из порта. " +
                                                                     "Большой объем данных (totalBytesRead={0}, _port.BytesToRead={1}, inBuf.Length={2})",
                                                                     totalBytesRead,
                                                                     _port.BytesToRead,
                                                                     inBuf.Length);
                        throw State.GetWrongAnswerError().ToException();
                    }

                    // In length mode everything available is read at once, which can be more than
                    // BytesToRead.
                    int bytesRead = _port.Read(inBuf, totalBytesRead, readCommSettingsByStopByte != null ? 1 : _port.BytesToRead);

                    if (bytesRead > 0)
                    {
                        totalBytesRead += bytesRead;
                        cycles ++;

                        if (readCommSettingsByStopByte != null)
                        {
                            // Every occurrence of the stop byte counts, not only consecutive ones.
                            // With StopByteCount 2, the read ends at the second stop byte wherever
                            // it falls, and that byte is included in the result.
                            if (inBuf[totalBytesRead - 1] == readCommSettingsByStopByte.StopByte)
                            {
                                stopByteCount ++;

                                if (stopByteCount == readCommSettingsByStopByte.StopByteCount)
                                {
                                    completed = true;
                                    break;
                                }
                            }
                        }
                    }

                    // Length mode finishes as soon as at least BytesToRead bytes have been
                    // collected.
                    if (readCommSettingsByLength != null && (totalBytesRead >= readCommSettingsByLength.BytesToRead))
                    {
                        completed = true;
                        break;
                    }
                }
            } while (Environment.TickCount <= deadline);

            // Neither mode reached completion before the deadline, so the partial data is
            // discarded and a communication error is thrown.
            if (!completed)
            {
                throw State.GetCommunicationError("Ошибка чтения данных из порта. Операция чтения данных из порта не была " +
                                                  "завершена в течение заданного таймаута.").ToException();
            }

            // In length mode only the first BytesToRead bytes are returned, and extra bytes
            // already read are dropped. For example, asking for 1 byte when 3 arrived returns only
            // the first. In stop-byte mode everything read is returned, stop bytes included.
            int bytesToCopy = readCommSettingsByLength != null ? readCommSettingsByLength.BytesToRead : totalBytesRead;
            byte[] outBuf = new byte[bytesToCopy];
            Array.ConstrainedCopy(inBuf, 0, outBuf, 0, bytesToCopy);

            return outBuf;
        }

        /// <summary>
        /// Сброс принтера.
        /// </summary>
        private void Reset()
        {
            // Sends the command without reading any reply.
            WriteComm("\u001B!R");
        }

        /// <summary>
        /// Возвращает статус принтера.
        /// </summary>
        private PrinterStatus GetStatus()
        {
            WriteComm("\u001B!?");

            var answer = ReadComm(new ReadCommSettingsByLength(1));

            // A byte that is not one of the PrinterStatus values is logged in hex together with
            // the whole answer and rejected as a wrong answer.
            if (!Enum.IsDefined(typeof(PrinterStatus), answer[0]))
            {
                Singleton<LoggingService>.Instance.Log.Error("Ошибка получения статуса принтера " +
                                                             "(answer=[{0}], answer[0]=0x{1:X2})",
                                                             answer.Aggregate(String.Empty, (workingSentence, next)
                                                                                            => workingSentence + (String.IsNullOrEmpty(workingSentence)
                                                                                                                      ? String.Empty
                                                                                                                      : ", ") + "0x" + next.ToString("X2")),
                                                             answer[0]);
                throw State.GetWrongAnswerError().ToException();
            }

            return (PrinterStatus) answer[0];
        }

        /// <summary>
        /// The three formatting helpers render the whole answer as comma-separated hex, for example
        /// bytes 1 and 2 as "0x01, 0x02", and add the index and value of the byte that failed.
        /// </summary>
        private string GetErrorMessagePrinterAdvancedStatus(byte[] answer, PrinterAdvancedStatusPacketByte advStatus, int index)
        {
            return String.Format("Ошибка получения статуса принтера {0} " +
                                 "(answer=[{1}], answer[{2}]=0x{3:X2})",
                                 advStatus,
                                 answer.Aggregate(String.Empty, (workingSentence, next)
                                                                => workingSentence + (String.IsNullOrEmpty(workingSentence)
                                                                                          ? String.Empty
                                                                                          : ", ") + "0x" + next.ToString("X2")),
                                 index,
                                 answer[index]);
        }

        private string GetErrorMessagePrinterAdvancedStatusMessage(byte[] answer, string answerType, int index)
        {
            return String.Format("Ошибка получения статуса принтера {0} " +
                                 "(answer=[{1}], answer[{2}]=0x{3:X2})",
                answerType,
                                 answer.Aggregate(String.Empty, (workingSentence, next)
                                                                => workingSentence + (String.IsNullOrEmpty(workingSentence)
                                                                                          ? String.Empty
                                                                                          : ", ") + "0x" + next.ToString("X2")),
                                 index,
                                 answer[index]);
        }

        private string GetErrorMessagePrinterAdvancedStatusErrorByte(byte[] answer, int index)
        {
            // Logs both the raw byte and its value with bit 0x40 cleared, which is the value
            // GetAdvancedStatus validates.
            return String.Format("Ошибка получения статуса принтера ErrorByte{0} " +
                                 "(answer=[{1}], answer[{0}]=0x{2:X2}, answer[{0}] & (~0x40)={3:X2})",
                                 index,
                                 answer.Aggregate(String.Empty, (workingSentence, next)
                                                                => workingSentence + (String.IsNullOrEmpty(workingSentence)
                                                                                          ? String.Empty
                                                                                          : ", ") + "0x" + next.ToString("X2")),
                                 answer[index],
                                 (byte) (answer[index] & ~0x40));
        }

        private PrinterAdvancedStatus GetAdvancedStatus()
        {
            WriteComm("\u001B!S");

            // Expects an 8-byte frame. Byte 0 and bytes 5 to 7 must equal the
            // PrinterAdvancedStatusPacketByte framing values; byte 1 is the message, byte 2 the
            // warning, and bytes 3 and 4 carry error flags. The framing is checked first, so a
            // misaligned reply is rejected before any content byte is read.
            var answer = ReadComm(new ReadCommSettingsByLength(8));

            if (answer[0] != (byte)PrinterAdvancedStatusPacketByte.STX)
            {
                Singleton<LoggingService>.Instance.Log.Error(
                    GetErrorMessagePrinterAdvancedStatus(answer, PrinterAdvancedStatusPacketByte.STX, 0));
                throw State.GetWrongAnswerError().ToException();
            }

            if (answer[5] != (byte)PrinterAdvancedStatusPacketByte.ETX)
            {
                Singleton<LoggingService>.Instance.Log.Error(
                    GetErrorMessagePrinterAdvancedStatus(answer, PrinterAdvancedStatusPacketByte.ETX, 5));
                throw State.GetWrongAnswerError().ToException();
            }

            if (answer[6] != (byte)PrinterAdvancedStatusPacketByte.CR)
            {
                Singleton<LoggingService>.Instance.Log.Error(
                    GetErrorMessagePrinterAdvancedStatus(answer, PrinterAdvancedStatusPacketByte.CR, 6));
                throw State.GetWrongAnswerError().ToException();
            }

            if (answer[7] != (byte)PrinterAdvancedStatusPacketByte.LF)
            {
                Singleton<LoggingService>.Instance.Log.Error(
                    GetErrorMessagePrinterAdvancedStatus(answer, PrinterAdvancedStatusPacketByte.LF, 7));
                throw State.GetWrongAnswerError().ToException();
            }

            PrinterAdvancedStatus result = new PrinterAdvancedStatus();

            if (!Enum.IsDefined(typeof(PrinterAdvancedStatusMessage), answer[1]))
            {
                Singleton<LoggingService>.Instance.Log.Error(
                    GetErrorMessagePrinterAdvancedStatusMessage(answer, "message", 1));
                throw State.GetWrongAnswerError().ToException();
            }
            result.Message = (PrinterAdvancedStatusMessage) answer[1];

            if (!Enum.IsDefined(typeof(PrinterAdvancedStatusWarning), answer[2]))
            {
                Singleton<LoggingService>.Instance.Log.Error(
                    GetErrorMessagePrinterAdvancedStatusMessage(answer, "warning", 2));
                throw State.GetWrongAnswerError().ToException();
            }
            result.Warning = (PrinterAdvancedStatusWarning) answer[2];

            // Error starts at Normal, and flags from both error bytes are OR-ed in, so several
            // errors can be reported at once. For example, a byte 4 holding both the PaperEmpty
            // and RibbonJam flags yields Normal | PaperEmpty | RibbonJam.
            result.Error = PrinterAdvancedStatusError.Normal;

            // Bit 0x40 is cleared before the cast, so that bit never affects validation or the
            // resulting flags. The remaining bits must pass EnumHelpers.IsValid, or the answer is
            // logged and rejected.
            PrinterAdvancedStatusErrorByte3 error3 = (PrinterAdvancedStatusErrorByte3) (answer[3] & ~0x40);
            if (!EnumHelpers.IsValid(error3))
            {
                Singleton<LoggingService>.Instance.Log.Error(
                    GetErrorMessagePrinterAdvancedStatusErrorByte(answer, 3));
                throw State.GetWrongAnswerError().ToException();
            }
            if (error3.HasFlag(PrinterAdvancedStatusErrorByte3.PrintHeadOverheat))
            {
                result.Error |= PrinterAdvancedStatusError.PrintHeadOverheat;
            }
            if (error3.HasFlag(PrinterAdvancedStatusErrorByte3.SteppingMotorOverheat))
            {
                result.Error |= PrinterAdvancedStatusError.SteppingMotorOverheat;
            }
            if (error3.HasFlag(PrinterAdvancedStatusErrorByte3.CutterJam))
            {
                result.Error |= PrinterAdvancedStatusError.CutterJam;
            }
            if (error3.HasFlag(PrinterAdvancedStatusErrorByte3.InsufficientMemory))
            {
                result.Error |= PrinterAdvancedStatusError.InsufficientMemory;
            }

            PrinterAdvancedStatusErrorByte4 error4 = (PrinterAdvancedStatusErrorByte4) (answer[4] & ~0x40);
            if (!EnumHelpers.IsValid(error4))
            {
                Singleton<LoggingService>.Instance.Log.Error(
                    GetErrorMessagePrinterAdvancedStatusErrorByte(answer, 4));
                throw State.GetWrongAnswerError().ToException();
            }
            if (error4.HasFlag(PrinterAdvancedStatusErrorByte4.PaperEmpty))
            {
                result.Error |= PrinterAdvancedStatusError.PaperEmpty;
            }
            if (error4.HasFlag(PrinterAdvancedStatusErrorByte4.PaperJam))
            {
                result.Error |= PrinterAdvancedStatusError.PaperJam;
            }
            if (error4.HasFlag(PrinterAdvancedStatusErrorByte4.RibbonEmpty))
            {
                result.Error |= PrinterAdvancedStatusError.RibbonEmpty;
            }
            if (error4.HasFlag(PrinterAdvancedStatusErrorByte4.RibbonJam))
            {
                result.Error |= PrinterAdvancedStatusError.RibbonJam;
            }
            if (error4.HasFlag(PrinterAdvancedStatusErrorByte4.PrintHeadOpen))
            {
                result.Error |= PrinterAdvancedStatusError.PrintHeadOpen;
            }

            return result;
        }

        /// <summary>
        /// Возвращает пробег принтера в метрах.
        /// </summary>
        /// <returns></returns>
        private int GetMileage()
        {
            WriteComm("~!@");

            // Reads up to the first stop byte 13 and parses the whole reply text, that byte
            // included, as a signed integer. A reply that fails to parse is logged both as hex and
            // as text.
            var answer = ReadComm(new ReadCommSettingsByStopByte(13));
            int result;

            if (!Int32.TryParse(_port.Encoding.GetString(answer), out result))
            {
                Singleton<LoggingService>.Instance.Log.Error(
                    "Ошибка получения пробега принтера (answer=[{0}], answerString={1})",
                    answer.Aggregate(String.Empty, (workingSentence, next)
                                                   => workingSentence + (String.IsNullOrEmpty(workingSentence)
                                                                             ? String.Empty
                                                                             : ", ") + "0x" + next.ToString("X2")),
                    _port.Encoding.GetString(answer));
                throw State.GetWrongAnswerError().ToException();
            }

            return result;
        }

        private object GetFreeMemory()
        {
            const byte stopByte = 13;
            const char stopChar = (char) stopByte;
            const string dramPrefix = "DRAM:";
            const string flashPrefix = "FLASH:";

            WriteComm("~!A");

            // The read ends at the second stop byte. Trailing stop characters are trimmed and the
            // rest is split on the stop character. For example, "DRAM:1024", a stop byte,
            // "FLASH:2048" and a stop byte become two segments, giving dram 1024 and flash 2048.
            byte[] answer = ReadComm(new ReadCommSettingsByStopByte(stopByte, 2));

            string answerString = _port.Encoding.GetString(answer).TrimEnd(new[] {stopChar});

            String[] answerStrings = answerString.Split(new[] {stopChar});

            uint? dram = null, flash = null;
            // Because the read stops at the second stop byte and trailing ones are trimmed, there
            // are at most two segments. Both values are present only when one segment starts with
            // each prefix. Any other prefix, or a size that UInt32.TryParse rejects (empty,
            // negative or non-numeric), throws a wrong-answer error.
            foreach (String item in answerStrings)
            {
                if (item.StartsWith(dramPrefix))
                {
                    string size = item.Substring(dramPrefix.Length);
                    uint result;
                    if (!UInt32.TryParse(size, out result))
                    {
                        Singleton<LoggingService>.Instance.Log.Error(
                            "Ошибка получения объема свободной DRAM-памяти принтера (answer=[{0}], " +
                            "answerString={1}, answerStrings=[{2}], item={3}, size={4})",
                            answer.Aggregate(String.Empty,
                                             (workingSentence, next)
                                             => workingSentence + (String.IsNullOrEmpty(workingSentence)
                                                                       ? String.Empty
                                                                       : ", ") + "0x" + next.ToString("X2")),
                            _port.Encoding.GetString(answer),
                            answerStrings.Aggregate(String.Empty,
                                                    (workingSentence, next)
                                                    => workingSentence + (String.IsNullOrEmpty(workingSentence)
                                                                              ? String.Empty
                                                                              : ", ") + "<" + next + ">"),
                            item, size);
                        throw State.GetWrongAnswerError().ToException();
                    }
                    dram = result;
                }
                else if (item.StartsWith(flashPrefix))
                {
                    string size = item.Substring(flashPrefix.Length);
                    uint result;
                    if (!UInt32.TryParse(size, out result))
                    {
                        Singleton<LoggingService>.Instance.Log.Error(
                            "Ошибка получения объема свободной FLASH-памяти принтера (answer=[{0}], " +
                            "answerString={1}, answerStrings=[{2}], item={3}, size={4})",
                            answer.Aggregate(String.Empty,
                                             (workingSentence, next)
                                             => workingSentence + (String.IsNullOrEmpty(workingSentence)
                                                                       ? String.Empty
                                                                       : ", ") + "0x" + next.ToString("X2")),
                            _port.Encoding.GetString(answer),
                            answerStrings.Aggregate(String.Empty,
                                                    (workingSentence, next)
                                                    => workingSentence + (String.IsNullOrEmpty(workingSentence)
                                                                              ? String.Empty
                                                                              : ", ") + "<" + next + ">"),
                            item, size);
                        throw State.GetWrongAnswerError().ToException();
                    }
                    flash = result;
                }
                else
                {
                    Singleton<LoggingService>.Instance.Log.Error(
                        "Ошибка получения свободной памяти принтера, неизвестный префикс (answer=[{0}], " +
                        "answerString={1}, answerStrings=[{2}], item={3})",
                        answer.Aggregate(String.Empty,
                                         (workingSentence, next)
                                         => workingSentence + (String.IsNullOrEmpty(workingSentence)
                                                                   ? String.Empty
                                                                   : ", ") + "0x" + next.ToString("X2")),
                        _port.Encoding.GetString(answer),
                        answerStrings.Aggregate(String.Empty,
                                                (workingSentence, next)
                                                => workingSentence + (String.IsNullOrEmpty(workingSentence)
                                                                          ? String.Empty
                                                                          : ", ") + "<" + next + ">"),
                        item);
                    throw State.GetWrongAnswerError().ToException();
                }
            }

            if (dram == null)
            {
                Singleton<LoggingService>.Instance.Log.Error(
                    "Ошибка получения свободной памяти принтера, не передано значение DRAM-памяти (answer=[{0}], " +
                    "answerString={1}, answerStrings=[{2}])",
                    answer.Aggregate(String.Empty,
                                     (workingSentence, next)
                                     => workingSentence + (String.IsNullOrEmpty(workingSentence)
                                                               ? String.Empty
                                                               : ", ") + "0x" + next.ToString("X2")),
                    _port.Encoding.GetString(answer),
                    answerStrings.Aggregate(String.Empty,
                                            (workingSentence, next)
                                            => workingSentence + (String.IsNullOrEmpty(workingSentence)
                                                                      ? String.Empty
                                                                      : ", ") + "<" + next + ">"));
                throw State.GetWrongAnswerError().ToException();
            }

            if (flash == null)
            {
                Singleton<LoggingService>.Instance.Log.Error(
                    "Ошибка получения свободной памяти принтера, не передано значение FLASH-памяти (answer=[{0}], " +
                    "answerString={1}, answerStrings=[{2}])",
                    answer.Aggregate(String.Empty,
                                     (workingSentence, next)
                                     => workingSentence + (String.IsNullOrEmpty(workingSentence)
                                                               ? String.Empty
                                                               : ", ") + "0x" + next.ToString("X2")),
                    _port.Encoding.GetString(answer),
                    answerStrings.Aggregate(String.Empty,
                                            (workingSentence, next)
                                            => workingSentence + (String.IsNullOrEmpty(workingSentence)
                                                                      ? String.Empty
                                                                      : ", ") + "<" + next + ">"));
                throw State.GetWrongAnswerError().ToException();
            }

            // The two sizes are returned in an anonymous object with nullable unsigned properties.
            // Both are non-null here, since either missing value has already thrown.
            return new
            {
                Dram = dram,
                Flash = flash
            };
        }

        private bool IsRTCPresents()
        {
            WriteComm("~!C");

            byte[] answer = ReadComm(new ReadCommSettingsByLength(1));
            int n;

            // The one-byte reply is parsed as an integer, and only 0 or 1 is accepted; 1 means
            // present. Any other digit or character is logged and rejected.
            if (!Int32.TryParse(_port.Encoding.GetString(answer), out n))
            {
                Singleton<LoggingService>.Instance.Log.Error(
                    "Ошибка получения статуса наличия RTC принтера (answer=[{0}], answerString={1})",
                    answer.Aggregate(String.Empty,
                                     (workingSentence, next)
                                     => workingSentence + (String.IsNullOrEmpty(workingSentence)
                                                               ? String.Empty
                                                               : ", ") + "0x" + next.ToString("X2")),
                    _port.Encoding.GetString(answer));
                throw State.GetWrongAnswerError().ToException();
            }

            if (n != 0 && n != 1)
            {
                Singleton<LoggingService>.Instance.Log.Error(
                    "Ошибка получения статуса наличия RTC принтера (answer=[{0}], answerString={1}, n={2})",
                    answer.Aggregate(String.Empty,
                                     (workingSentence, next)
                                     => workingSentence + (String.IsNullOrEmpty(workingSentence)
                                                               ? String.Empty
                                                               : ", ") + "0x" + next.ToString("X2")),
                    _port.Encoding.GetString(answer), n);
                throw State.GetWrongAnswerError().ToException();

            }

            return n == 1;
        }

        private String[] GetFiles()
        {
            // With no printer, a fixed list of twelve .TTF names is returned. This lets
            // PrintLabels still pass fonts to LabelTemplate.Create in that mode.
            if (NoPrinter)
            {
                return new[]
                       {
                           "ARIALB.TTF", "ARIALBI.TTF", "ARIALR.TTF", "ARIALRI.TTF",
                           "TIMESNBI.TTF", "TIMESNEB.TTF", "TIMESNER.TTF", "TIMESNRI.TTF",
                           "VERDANAB.TTF", "VERDANAR.TTF", "VERDANBI.TTF", "VERDANRI.TTF"
                       };
            }

            const char newLine = '\r';
            const byte stopName = 0x1A;
            WriteComm("~!F");

            // Reads to the first stop byte 0x1A, trims trailing stop and '\r' characters, then
            // splits on '\r'. An empty listing gives an array holding one empty string, which the
            // .ttf filter in PrintLabels drops.
            byte[] answer = ReadComm(new ReadCommSettingsByStopByte(stopName));
            string answerString = _port.Encoding.GetString(answer).TrimEnd(new[] {Convert.ToChar(stopName), newLine});
            return answerString.Split(new[] {newLine});
        }

        private RegionalSettings GetRegionalSettings()
        {
            const char stopChar = ',';
            WriteComm("~!I");

            // The two reads consume one reply in order. The first takes the code page up to and
            // including a comma, which is then trimmed; the second takes exactly three bytes for
            // the country. Swapping them would misread both fields.
            byte[] codePage = ReadComm(new ReadCommSettingsByStopByte(Convert.ToByte(stopChar)));
            byte[] countryCode = ReadComm(new ReadCommSettingsByLength(3));

            RegionalSettings regionalSettings = new RegionalSettings();
            regionalSettings.CodePage = _port.Encoding.GetString(codePage).TrimEnd(new[] {stopChar});
            regionalSettings.Country = _port.Encoding.GetString(countryCode);

            return regionalSettings;
        }

        /// <summary>
        /// Отсылает в принтер команду, задаваемую <typeparamref name="T"/>, получает ответ и возвращает объект <typeparamref name="T"/>.
        /// </summary>
        /// <typeparam name="T">Тип запроса, имеющего код запроса и парсер ответа, выдаваемого принтером.</typeparam>
        /// <returns>Объект, заполненный на основе ответа принтера.</returns>
        private T GetOutCmdInfo<T>() where T : OutCmdCodeEntity, new()
        {
            // The request object supplies the command, the read settings for the reply, the parser
            // and a delete command. They run in that order, so the delete command is sent only
            // after parsing; if ParseAnswer throws, the delete command is not sent.
            T request = new T();
            string command = request.GetCode();
            WriteComm(command);

            byte[] answer = ReadComm(request.GetAnswerSettings());
            request.ParseAnswer(_port.Encoding.GetString(answer));

            WriteComm(request.GetDeleteCode());

            return request;
        }

        // Summary:
        //     Возвращает информацию о системе.
        private SysInfo GetSysInfo()
        {
            // PrintLabels calls this on every print with a printer, because the dots-per-inch
            // value feeds template creation and code generation.
            return GetOutCmdInfo<SysInfo>();
        }

        /// <summary>
        /// Возвращает определения памяти файловой системы.
        /// </summary>
        private FileSystemMemoryInfo GetFileSystemMemoryInfo()
        {
            return GetOutCmdInfo<FileSystemMemoryInfo>();
        }

        /// <summary>
        /// Закрывает порт и освобождает ресурсы.
        /// </summary>
        private void CloseCommunication()
        {
            // Safe to call repeatedly, since _port is set to null after closing. The next primary
            // init then builds a new port object.
            if (_port != null)
            {
                _port.Close();
                _port = null;
            }

            // Clearing the flag also makes NoPrinter false after close, even when the port number
            // is 0.
            _commInitialized = false;
        }

        /// <summary>
        /// Десериализует пакет этикеток в объект <see cref="Data"/>.
        /// </summary>
        /// <param name="labelsTable">Описание таблицы этикеток в XML формате.</param>
        /// <returns>Десериализованный объект пакета этикеток.</returns>
        public static Data GetLabelsPackage(string labelsTable)
        {
            // если схема не была инициализирована ранее - сделать это здесь
            InitSchema();

            // InitSchema must run first, because ValidateXml passes the static schema set, which
            // stays null until it is loaded.
            ValidateXml(labelsTable);

            return DeserializeLabelsPackage(labelsTable);
        }

        /// <summary>
        /// Инициализация XSD-схемы пакета этикеток.
        /// </summary>
        private static void InitSchema()
        {
            // The schema is loaded once from an embedded resource and shared by all instances for
            // the rest of the process. It is added with an empty target namespace.
            if (_labelsPackageSchemaSet == null)
            {
                System.Reflection.Assembly assembly = System.Reflection.Assembly.GetExecutingAssembly();

                using (var xsdStream = assembly.GetManifestResourceStream("BraroLin.TSC.Printer.Labels.LabelsPackage.xsd"))
                {
                    using (var xsdReader = XmlReader.Create(xsdStream))
                    {
                        _labelsPackageSchemaSet = new XmlSchemaSet();
                        _labelsPackageSchemaSet.Add(String.Empty, xsdReader);
                    }
                }
            }
        }

        /// <summary>
        /// Выполняет валидацию XML-описания этикеток схеме XSD.
        /// </summary>
        /// <param name="labelsTable">XML-описание этикеток.</param>
        private static void ValidateXml(string labelsTable)
        {
            XDocument xmlDocument = null;

            try
            {
                // A parse failure is logged with its exception and rethrown as a generic
                // XML-invalid error that carries no inner exception.
                xmlDocument = XDocument.Parse(labelsTable);
            }
            catch (XmlException e)
            {
                Singleton<LoggingService>.Instance.Log.Error("Ошибка формата таблицы этикеток при парсинге: ", e);
                throw State.GetXmlInvalidError("Ошибка формата таблицы этикеток").ToException();
            }

            ValidationEventArgs validationError = null;
            // The handler overwrites validationError on each event, so only the last reported
            // problem reaches the log. Any event counts as a failure, including one with warning
            // severity.
            xmlDocument.Validate(_labelsPackageSchemaSet, (o, e) => validationError = e);

            if (validationError != null)
            {
                Singleton<LoggingService>.Instance.Log.Error("Ошибка формата таблицы этикеток при валидации: " + validationError.Message);
                throw State.GetXmlInvalidError("Ошибка формата таблицы этикеток").ToException();
            }
        }

        /// <summary>
        /// Выполняет десериализацию пакета этикеток, представленных в XML формате,
        /// собирая все исключения при выполнении, чтобы определить трассировку ошибок.
        /// </summary>
        /// <param name="labelsTable">Пакет этикеток, представленных в XML формате.</param>
        /// <returns>Десериализованный объект <see cref="Data"/>.</returns>
        private static Data DeserializeLabelsPackage(string labelsTable)
        {
            Exception lastException;
            Data labelsPackage;

            // Data.Deserialize reports failure through its return value and an out exception. On
            // success, nested members are processed before the package is returned.
            if (Data.Deserialize(labelsTable, out labelsPackage, out lastException))
            {
                return labelsPackage.ProcessNestedMembers();
            }
            else
            {
                List<Exception> exceptions = new List<Exception>();

                // Walks the InnerException chain from the outermost exception inward, so the log
                // lists the messages in that order.
                while (lastException != null)
                {
                    exceptions.Add(lastException);
                    lastException = lastException.InnerException;
                }

                // The counter is captured by the lambda and incremented per message, so the log
                // reads "DeserializeExceptionMessage1=..." then, on a new line,
                // "DeserializeExceptionMessage2=..." and so on.
                int deserializeExceptionNum = 1;
                Singleton<LoggingService>.Instance.Log.Error("Ошибка десериализации таблицы этикеток: " +
                                                             exceptions.Select(ex => ex.Message).Aggregate(String.Empty, (workingSentence, next)
                                                                                                                                 => workingSentence +
                                                                                                                                    (String.IsNullOrEmpty(
                                                                                                                                         workingSentence)
                                                                                                                                         ? String.Empty
                                                                                                                                         : Environment.NewLine) +
                                                                                                                                    String.Format(
                                                                                                                                        "DeserializeExceptionMessage{0}=",
                                                                                                                                        deserializeExceptionNum++) +
                                                                                                                                    next));
                // The caller gets only the generic message; the details are in the log written
                // above.
                throw State.GetXmlInvalidError("Ошибка формата таблицы этикеток").ToException();
            }
        }

        /// <summary>
        /// Сохраняет TSPL-код в файл и отправляет его в принтер.
        /// </summary>
        private void Print(string tsplCode)
        {
            // Сохранить TSPL в файл 
            File.WriteAllText(Path.Combine(Utils.AppDir, "output.prn"), tsplCode, TsplHelper.Encoding);

            // The file output.prn in the application directory is overwritten on every call, with
            // or without a printer, using TsplHelper.Encoding. The port write below uses the
            // port's own Encoding set in InitCommunication.
            if (!NoPrinter)
            {
                WriteComm(tsplCode);
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            // The flag makes disposal run once. Closing the port happens only on the disposing
            // path, which Close always takes.
            if (!disposed)
            {
                if (disposing)
                {
                    // Dispose managed state (managed objects).
                    CloseCommunication();
                }

                disposed = true;
            }
        }

        /// <summary>
        /// Признак того, что печать (отправка данных в COM-порт) не производится.
        /// </summary>
        bool NoPrinter
        {
            // True only after a successful init with port 0. It is false while the constructor is
            // still running InitCommunication, and again after CloseCommunication clears
            // _commInitialized.
            get { return _commInitialized && (_connectionSettings.PortNumber == 0); }
        }
    }
}
