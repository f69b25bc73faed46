using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using GHN_AT_PROG_USB;

//Device list from the USB driver (Refresh), kept until the next Refresh
//    Check parameters CH, UserID, ATT, slope state (Translate into error codes)
//Read and write the devices through the driver

namespace GHN_AT_PROG_LIB
{
    public class DLL_LIB
    {
        /// <summary>
        /// Results of every call. The CLI prints them through its errorDict, keyed by these values;
        /// the GUI reads success as OK and sets ERROR in its own catch.
        /// </summary>
        public enum ErrorCode
        {
            ERR_SUCCESS = 0,
            OK = ERR_SUCCESS,
            ERR_INVALID_COMMAND = -1,
            ERROR = ERR_INVALID_COMMAND,
            ERR_INVALID_UERID = -2,
            ERR_CAN_NOT_FIND_CH = -3,
            ERR_INVALID_ATTN_VAL = -4,
            ERR_INVALID_SLOPE_STATE = -5,
            ERR_CAN_NOT_ACCESS_DEV = -6,
            ERR_CAN_NOT_WRITE_ATTN = -7,
            ERR_CAN_NOT_WRITE_SLOPEFILTER = -8,
            ERR_CAN_NOT_WRITE_EEPROM = -9,
            ERR_CAN_NOT_READ_EEPROM = -10,
            ERR_CAN_NOT_GET_DEV_COUNT = -11,
            ERR_CAN_NOT_FIND_DEV = -12
        }
        public enum SlopefilterState
        {
            off = 0,
            on = 1
        }
        public enum CommandList
        {
            set,
            show,
            refresh,
            userid,
            attndevicelist,
            version
        }
        public enum DeviceType
        {
            attn,
            slopefilter
        }
        public struct DeviceInfo
        {
            public char[] userIDNum;
            public char[] serialNum;
            public int attnCh1;
            public int attnCh2;
            public int attnCh3;
            public int slopeStateCh1;
            public int slopeStateCh2;
            public int slopeStateCh3;
        }

        const int MaxChannel = 3;
        const int MinAttnValue = 1;
        const int MaxAttnValue = 100;
        // A user ID fills the eight EEPROM slots with letters or digits
        static private Regex userIDNumReg = new Regex(@"^[0-9A-Za-z]{8}\z");

        // Devices found by the last Refresh, in the order found; entry i of both lists is one device
        List<string> serialNums = new List<string>();
        List<string> userIDNums = new List<string>();

        public ErrorCode Refresh()
        {
            ErrorCode errorCode = ErrorCode.ERR_SUCCESS;

            try
            {
                List<string> foundSerialNums;
                List<string> foundUserIDNums = new List<string>();

                // A failed Refresh leaves no device to address
                serialNums = new List<string>();
                userIDNums = new List<string>();

                if (!UsbDriver.GetSerialNums(out foundSerialNums))
                    return ErrorCode.ERR_CAN_NOT_GET_DEV_COUNT;

                foreach (string serialNum in foundSerialNums)
                {
                    string userIDNum;
                    if (!UsbDriver.ReadUserIDNum(serialNum, out userIDNum))
                        return ErrorCode.ERR_CAN_NOT_READ_EEPROM;
                    foundUserIDNums.Add(userIDNum);
                }

                serialNums = foundSerialNums;
                userIDNums = foundUserIDNums;
            }
            catch (Exception)
            {
                errorCode = ErrorCode.ERR_CAN_NOT_ACCESS_DEV;
            }

            return errorCode;
        }
        public ErrorCode GetDeviceCount(ref uint deviceCount)
        {
            deviceCount = (uint)serialNums.Count;
            return ErrorCode.ERR_SUCCESS;
        }
        /// <summary>
        /// Fills entry i for device i of the last Refresh; the array may be longer than the count.
        /// </summary>
        public ErrorCode GetDeviceInfoAll(ref DeviceInfo[] deviceInfo)
        {
            ErrorCode errorCode = ErrorCode.ERR_SUCCESS;

            try
            {
                for (int idx = 0; idx < serialNums.Count; idx++)
                {
                    if ((errorCode = ReadDeviceInfo(idx, ref deviceInfo[idx])) != ErrorCode.ERR_SUCCESS)
                        return errorCode;
                }
            }
            catch (Exception)
            {
                errorCode = ErrorCode.ERR_CAN_NOT_ACCESS_DEV;
            }

            return errorCode;
        }
        /// <summary>
        /// Fills entry i for the device whose user ID is userIDNums[i].
        /// </summary>
        public ErrorCode GetDeviceInfo(List<string> userIDNums, ref DeviceInfo[] deviceInfo)
        {
            ErrorCode errorCode = ErrorCode.ERR_SUCCESS;

            try
            {
                List<int> deviceIdxList;
                if ((errorCode = FindDevices(userIDNums, out deviceIdxList)) != ErrorCode.ERR_SUCCESS)
                    return errorCode;

                for (int i = 0; i < deviceIdxList.Count; i++)
                {
                    if ((errorCode = ReadDeviceInfo(deviceIdxList[i], ref deviceInfo[i])) != ErrorCode.ERR_SUCCESS)
                        return errorCode;
                }
            }
            catch (Exception)
            {
                errorCode = ErrorCode.ERR_CAN_NOT_ACCESS_DEV;
            }

            return errorCode;
        }
        public ErrorCode SetAttn(List<string> userIDNums, List<int> channelNums, int attn)
        {
            if (attn < MinAttnValue || attn > MaxAttnValue)
                return ErrorCode.ERR_INVALID_ATTN_VAL;

            return WriteChannels(userIDNums, channelNums, (serialNum, channelNum) => UsbDriver.WriteAttn(serialNum, channelNum, attn), ErrorCode.ERR_CAN_NOT_WRITE_ATTN);
        }
        /// <summary>
        /// state is a name of SlopefilterState, "on" or "off", as typed.
        /// </summary>
        public ErrorCode SetSlopeFilter(List<string> userIDNums, List<int> channelNums, string state)
        {
            if (!Enum.GetNames<SlopefilterState>().Contains(state))
                return ErrorCode.ERR_INVALID_SLOPE_STATE;

            int slopeState = (int)Enum.Parse<SlopefilterState>(state);
            return WriteChannels(userIDNums, channelNums, (serialNum, channelNum) => UsbDriver.WriteSlopeState(serialNum, channelNum, slopeState), ErrorCode.ERR_CAN_NOT_WRITE_SLOPEFILTER);
        }
        /// <summary>
        /// Writes the new ID into the EEPROM of the device that has the old one. The kept list takes
        /// the new ID at once, so it addresses the device without a Refresh.
        /// </summary>
        public ErrorCode SetUserIDNum(string userIDNum, string newUserIDNum)
        {
            ErrorCode errorCode = ErrorCode.ERR_SUCCESS;

            try
            {
                List<int> deviceIdxList;
                if ((errorCode = FindDevices(new List<string> { userIDNum }, out deviceIdxList)) != ErrorCode.ERR_SUCCESS)
                    return errorCode;

                if (!userIDNumReg.IsMatch(newUserIDNum))
                    return ErrorCode.ERR_INVALID_UERID;

                int deviceIdx = deviceIdxList[0];
                if (!IsConnected(serialNums[deviceIdx]))
                    return ErrorCode.ERR_CAN_NOT_ACCESS_DEV;

                if (!UsbDriver.WriteUserIDNum(serialNums[deviceIdx], newUserIDNum))
                    return ErrorCode.ERR_CAN_NOT_WRITE_EEPROM;

                userIDNums[deviceIdx] = newUserIDNum;
            }
            catch (Exception)
            {
                errorCode = ErrorCode.ERR_CAN_NOT_ACCESS_DEV;
            }

            return errorCode;
        }
        /// <summary>
        /// Checks every channel and user ID before anything is written, then writes each listed
        /// channel of each listed device.
        /// </summary>
        ErrorCode WriteChannels(List<string> userIDNums, List<int> channelNums, Func<string, int, bool> write, ErrorCode writeErrorCode)
        {
            ErrorCode errorCode = ErrorCode.ERR_SUCCESS;

            try
            {
                if (channelNums.Any(channelNum => channelNum < 1 || channelNum > MaxChannel))
                    return ErrorCode.ERR_CAN_NOT_FIND_CH;

                List<int> deviceIdxList;
                if ((errorCode = FindDevices(userIDNums, out deviceIdxList)) != ErrorCode.ERR_SUCCESS)
                    return errorCode;

                foreach (int deviceIdx in deviceIdxList)
                {
                    if (!IsConnected(serialNums[deviceIdx]))
                        return ErrorCode.ERR_CAN_NOT_ACCESS_DEV;

                    foreach (int channelNum in channelNums)
                    {
                        if (!write(serialNums[deviceIdx], channelNum))
                            return writeErrorCode;
                    }
                }
            }
            catch (Exception)
            {
                errorCode = ErrorCode.ERR_CAN_NOT_ACCESS_DEV;
            }

            return errorCode;
        }
        /// <summary>
        /// Indices in the kept list of the devices with these user IDs, compared as typed.
        /// </summary>
        ErrorCode FindDevices(List<string> findUserIDNums, out List<int> deviceIdxList)
        {
            deviceIdxList = new List<int>();
            foreach (string userIDNum in findUserIDNums)
            {
                if (!userIDNumReg.IsMatch(userIDNum))
                    return ErrorCode.ERR_INVALID_UERID;

                int deviceIdx = userIDNums.IndexOf(userIDNum);
                if (deviceIdx < 0)
                    return ErrorCode.ERR_CAN_NOT_FIND_DEV;
                deviceIdxList.Add(deviceIdx);
            }
            return ErrorCode.ERR_SUCCESS;
        }
        /// <summary>
        /// False once the device is unplugged, or when the driver can't list the devices.
        /// </summary>
        bool IsConnected(string serialNum)
        {
            List<string> connectedSerialNums;
            return UsbDriver.GetSerialNums(out connectedSerialNums) && connectedSerialNums.Contains(serialNum);
        }
        ErrorCode ReadDeviceInfo(int deviceIdx, ref DeviceInfo deviceInfo)
        {
            string serialNum = serialNums[deviceIdx];
            int[] attn = new int[MaxChannel];
            int[] slopeState = new int[MaxChannel];

            for (int channelNum = 1; channelNum <= MaxChannel; channelNum++)
            {
                if (!UsbDriver.ReadAttn(serialNum, channelNum, out attn[channelNum - 1]) ||
                    !UsbDriver.ReadSlopeState(serialNum, channelNum, out slopeState[channelNum - 1]))
                    return ErrorCode.ERR_CAN_NOT_ACCESS_DEV;
            }

            // The callers' buffers may be missing or of another size, so each entry gets its own
            deviceInfo.userIDNum = userIDNums[deviceIdx].ToCharArray();
            deviceInfo.serialNum = serialNum.ToCharArray();
            deviceInfo.attnCh1 = attn[0];
            deviceInfo.attnCh2 = attn[1];
            deviceInfo.attnCh3 = attn[2];
            deviceInfo.slopeStateCh1 = slopeState[0];
            deviceInfo.slopeStateCh2 = slopeState[1];
            deviceInfo.slopeStateCh3 = slopeState[2];
            return ErrorCode.ERR_SUCCESS;
        }
    }
}
