// Stand-in for the USB attenuator devices and their driver, which can't be had here; not the real ones.
// The connected devices are the lines of the text file named by the environment variable
// GHN_AT_PROG_DEVICES, one device a line: serial number, user ID (the EEPROM), the attenuation of
// channels 1 to 3 and the slope filter state of channels 1 to 3 (0 off, 1 on), separated by spaces.
// Each read goes to the file and each write rewrites the device's line. Values are stored as given:
// the checks are the library's work.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace GHN_AT_PROG_USB
{
    public static class UsbDriver
    {
        // Field positions in a device's line; channels 2 and 3 follow channel 1's field
        const int SerialNumField = 0;
        const int UserIDNumField = 1;
        const int AttnCh1Field = 2;
        const int SlopeStateCh1Field = 5;

        /// <summary>
        /// Serial numbers of the connected devices. Unset setting or no file: none connected.
        /// </summary>
        public static bool GetSerialNums(out List<string> serialNums)
        {
            serialNums = new List<string>();
            List<string[]> devices;
            if (!ReadDevices(out devices))
                return false;
            foreach (string[] fields in devices)
            {
                serialNums.Add(fields[SerialNumField]);
            }
            return true;
        }
        public static bool ReadUserIDNum(string serialNum, out string userIDNum)
        {
            return ReadField(serialNum, UserIDNumField, out userIDNum);
        }
        public static bool WriteUserIDNum(string serialNum, string userIDNum)
        {
            return WriteField(serialNum, UserIDNumField, userIDNum);
        }
        public static bool ReadAttn(string serialNum, int channelNum, out int attn)
        {
            return ReadIntField(serialNum, AttnCh1Field + channelNum - 1, out attn);
        }
        public static bool WriteAttn(string serialNum, int channelNum, int attn)
        {
            return WriteField(serialNum, AttnCh1Field + channelNum - 1, attn.ToString());
        }
        public static bool ReadSlopeState(string serialNum, int channelNum, out int slopeState)
        {
            return ReadIntField(serialNum, SlopeStateCh1Field + channelNum - 1, out slopeState);
        }
        public static bool WriteSlopeState(string serialNum, int channelNum, int slopeState)
        {
            return WriteField(serialNum, SlopeStateCh1Field + channelNum - 1, slopeState.ToString());
        }

        static string DevicesPath()
        {
            return Environment.GetEnvironmentVariable("GHN_AT_PROG_DEVICES");
        }
        static string[] SplitLine(string line)
        {
            return line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        }
        static bool ReadDevices(out List<string[]> devices)
        {
            devices = new List<string[]>();
            try
            {
                string path = DevicesPath();
                if (string.IsNullOrEmpty(path) || !File.Exists(path))
                    return true;
                devices = File.ReadAllLines(path).Select(SplitLine).Where(fields => fields.Length > 0).ToList();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        static bool ReadIntField(string serialNum, int field, out int value)
        {
            string text;
            value = 0;
            return ReadField(serialNum, field, out text) && int.TryParse(text, out value);
        }
        static bool ReadField(string serialNum, int field, out string value)
        {
            value = null;
            List<string[]> devices;
            if (!ReadDevices(out devices))
                return false;
            string[] device = devices.FirstOrDefault(fields => fields[SerialNumField] == serialNum);
            if (device == null || field >= device.Length)
                return false;
            value = device[field];
            return true;
        }
        static bool WriteField(string serialNum, int field, string value)
        {
            try
            {
                string path = DevicesPath();
                if (string.IsNullOrEmpty(path) || !File.Exists(path))
                    return false;
                string[] lines = File.ReadAllLines(path);
                for (int i = 0; i < lines.Length; i++)
                {
                    string[] fields = SplitLine(lines[i]);
                    if (fields.Length > field && fields[SerialNumField] == serialNum)
                    {
                        fields[field] = value;
                        lines[i] = string.Join(" ", fields);
                        File.WriteAllLines(path, lines);
                        return true;
                    }
                }
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
