/* Stand-in for TSCLIB.dll, the maker's library for TSC printers on USB (a device's driver, not rebuilt):
 * only what UsbLabelPrinter calls through NativeMethods. What it is sent is appended to "<printer>.prn"
 * in the current directory; it reports the printer it was opened with, a dpi of 203 and a serial number. */
#include <stdio.h>
#include <string.h>

static char printer_name[256];
static FILE *output;

int openport(const char *name)
{
    char path[300];
    snprintf(printer_name, sizeof printer_name, "%s", name ? name : "");
    snprintf(path, sizeof path, "%s.prn", printer_name);
    output = fopen(path, "ab");
    return output != NULL;
}

int closeport(void)
{
    if (output)
        fclose(output);
    output = NULL;
    return 1;
}

int clearbuffer(void)
{
    return output != NULL;
}

int sendBinaryData(const unsigned char *data, int length)
{
    if (!output || length < 0)
        return 0;
    return fwrite(data, 1, (size_t)length, output) == (size_t)length;
}

const char *usbprintername(void)
{
    return printer_name;
}

const char *usbprinterdpi(void)
{
    return "203";
}

const char *usbprinterserial(void)
{
    return "TSCLIB-0001";
}
