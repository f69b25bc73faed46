/*
 * Calls the library directly against the device file written by Devices.Create, and checks the
 * error codes, the filled DeviceInfo entries and the file contents. Each test makes its own
 * DLL_LIB and calls Refresh first, because every lookup goes through the ID list that Refresh
 * keeps. The tests cover reading all devices and then editing one, the checks made before any
 * write, the slope state names, and devices that are unknown, unplugged since the last Refresh, or
 * absent.
 */
using System;
using System.Collections.Generic;
using System.IO;
using GHN_AT_PROG_LIB;
using Xunit;

namespace GHN_AT_PROG_TEST
{
    public class LibTests
    {
        static List<string> Ids(params string[] ids)
        {
            return new List<string>(ids);
        }
        static List<int> Channels(params int[] channels)
        {
            return new List<int>(channels);
        }

        [Fact]
        public void GuiFlow_ReadsAllDevicesThenSetsOneDevice()
        {
            // As MainWindow.xaml.cs: refresh, count, read all into count x 6 entries, then edit
            Devices.Create();
            DLL_LIB dllClass = new DLL_LIB();
            uint deviceCount = 0;

            Assert.Equal(DLL_LIB.ErrorCode.OK, dllClass.Refresh());
            Assert.Equal(DLL_LIB.ErrorCode.OK, dllClass.GetDeviceCount(ref deviceCount));
            Assert.Equal(3u, deviceCount);
            // Sized 3 x 6 = 18 entries; GetDeviceInfoAll fills only entries 0 to 2, in the order
            // Refresh found the devices.
            DLL_LIB.DeviceInfo[] deviceInfo = new DLL_LIB.DeviceInfo[deviceCount * 6];
            Assert.Equal(DLL_LIB.ErrorCode.OK, dllClass.GetDeviceInfoAll(ref deviceInfo));
            // Entry 1 is the second sample line: user ID 1234567b, serial AT000002, attenuations 1
            // 50 100.
            Assert.Equal("1234567b", new string(deviceInfo[1].userIDNum));
            Assert.Equal("AT000002", new string(deviceInfo[1].serialNum));
            Assert.Equal(new[] { 1, 50, 100 }, new[] { deviceInfo[1].attnCh1, deviceInfo[1].attnCh2, deviceInfo[1].attnCh3 });
            Assert.Equal(new[] { 0, 1, 0 }, new[] { deviceInfo[0].slopeStateCh1, deviceInfo[0].slopeStateCh2, deviceInfo[0].slopeStateCh3 });

            Assert.Equal(DLL_LIB.ErrorCode.OK, dllClass.SetAttn(Ids("1234567a"), Channels(3), 77));
            Assert.Equal(DLL_LIB.ErrorCode.OK, dllClass.SetSlopeFilter(Ids("1234567a"), Channels(3), "on"));
            Assert.Equal(DLL_LIB.ErrorCode.OK, dllClass.SetUserIDNum("1234567a", "newid001"));

            // The new ID works without a Refresh, and a new library sees what the device keeps
            Assert.Equal(DLL_LIB.ErrorCode.OK, dllClass.GetDeviceInfo(Ids("newid001"), ref deviceInfo));
            // GetDeviceInfo fills entry 0 for the first requested ID, overwriting what
            // GetDeviceInfoAll put there.
            Assert.Equal(77, deviceInfo[0].attnCh3);
            Assert.Equal((int)DLL_LIB.SlopefilterState.on, deviceInfo[0].slopeStateCh3);
            DLL_LIB other = new DLL_LIB();
            // This Refresh reads the IDs back from the devices, so finding newid001 shows the
            // rename reached the EEPROM.
            Assert.Equal(DLL_LIB.ErrorCode.OK, other.Refresh());
            Assert.Equal(DLL_LIB.ErrorCode.OK, other.GetDeviceInfo(Ids("newid001"), ref deviceInfo));
            Assert.Equal(77, deviceInfo[0].attnCh3);
        }

        [Fact]
        public void Set_ChecksValueChannelAndIdsBeforeWriting()
        {
            string path = Devices.Create();
            DLL_LIB dllClass = new DLL_LIB();
            dllClass.Refresh();

            // SetAttn checks the 1 to 100 range before the channels and IDs, so these calls fail
            // even though 1234567a exists.
            Assert.Equal(DLL_LIB.ErrorCode.ERR_INVALID_ATTN_VAL, dllClass.SetAttn(Ids("1234567a"), Channels(1), 0));
            Assert.Equal(DLL_LIB.ErrorCode.ERR_INVALID_ATTN_VAL, dllClass.SetAttn(Ids("1234567a"), Channels(1), 101));
            Assert.Equal(DLL_LIB.ErrorCode.ERR_CAN_NOT_FIND_CH, dllClass.SetAttn(Ids("1234567a"), Channels(1, 4), 50));
            Assert.Equal(DLL_LIB.ErrorCode.ERR_CAN_NOT_FIND_CH, dllClass.SetSlopeFilter(Ids("1234567a"), Channels(0), "on"));
            // The first ID is valid, but the empty second one fails the eight-character pattern,
            // so the call returns before any write to device a.
            Assert.Equal(DLL_LIB.ErrorCode.ERR_INVALID_UERID, dllClass.SetAttn(Ids("1234567a", ""), Channels(1), 50));
            Assert.Equal(DLL_LIB.ErrorCode.ERR_INVALID_UERID, dllClass.SetAttn(Ids("1234567"), Channels(1), 50));
            Assert.Equal(DLL_LIB.ErrorCode.ERR_INVALID_UERID, dllClass.SetUserIDNum("1234567a", "1234-67a"));
            // IDs are compared as typed
            Assert.Equal(DLL_LIB.ErrorCode.ERR_CAN_NOT_FIND_DEV, dllClass.SetAttn(Ids("1234567a", "1234567A"), Channels(1), 50));
            // The file still matches the sample, because each ID and channel is checked before the
            // first write.
            Assert.Equal(Devices.Sample, File.ReadAllText(path));

            Assert.Equal(DLL_LIB.ErrorCode.ERR_SUCCESS, dllClass.SetAttn(Ids("1234567a"), Channels(1), 100));
            Assert.StartsWith("AT000001 1234567a 100 20 30", File.ReadAllText(path));
        }

        [Fact]
        public void SetSlopeFilter_TakesOnlyTheStateNames()
        {
            string path = Devices.Create();
            DLL_LIB dllClass = new DLL_LIB();
            dllClass.Refresh();

            // State names must match as typed, so On is rejected, and so is 0, though it is the
            // numeric value of off.
            Assert.Equal(DLL_LIB.ErrorCode.ERR_INVALID_SLOPE_STATE, dllClass.SetSlopeFilter(Ids("1234567b"), Channels(1), "On"));
            Assert.Equal(DLL_LIB.ErrorCode.ERR_INVALID_SLOPE_STATE, dllClass.SetSlopeFilter(Ids("1234567b"), Channels(1), "0"));
            Assert.Equal(DLL_LIB.ErrorCode.ERR_SUCCESS, dllClass.SetSlopeFilter(Ids("1234567b"), Channels(1, 3), "off"));
            // Device b's slope states 1 1 1 become 0 1 0, with channels 1 and 3 turned off.
            Assert.Contains("AT000002 1234567b 1 50 100 0 1 0", File.ReadAllText(path));
        }

        [Fact]
        public void Devices_UnknownUnpluggedOrNone()
        {
            string path = Devices.Create();
            DLL_LIB dllClass = new DLL_LIB();
            DLL_LIB.DeviceInfo[] deviceInfo = new DLL_LIB.DeviceInfo[1];
            uint deviceCount = 0;
            dllClass.Refresh();

            // abcdefgh fits the ID pattern, but no device carries it.
            Assert.Equal(DLL_LIB.ErrorCode.ERR_CAN_NOT_FIND_DEV, dllClass.GetDeviceInfo(Ids("abcdefgh"), ref deviceInfo));
            Assert.Equal(DLL_LIB.ErrorCode.ERR_CAN_NOT_FIND_DEV, dllClass.SetUserIDNum("abcdefgh", "12345678"));

            // Device 1234567c unplugged since the Refresh
            File.WriteAllText(path, Devices.Sample.Replace("AT000003 1234567c 25 25 25 0 0 0\n", ""));
            // The kept list still holds 1234567c, so the lookup succeeds. The writes then fail the
            // connection check, and the read fails in the driver.
            Assert.Equal(DLL_LIB.ErrorCode.ERR_CAN_NOT_ACCESS_DEV, dllClass.SetAttn(Ids("1234567c"), Channels(1), 50));
            Assert.Equal(DLL_LIB.ErrorCode.ERR_CAN_NOT_ACCESS_DEV, dllClass.SetUserIDNum("1234567c", "12345678"));
            Assert.Equal(DLL_LIB.ErrorCode.ERR_CAN_NOT_ACCESS_DEV, dllClass.GetDeviceInfo(Ids("1234567c"), ref deviceInfo));
            Assert.Equal(DLL_LIB.ErrorCode.ERR_SUCCESS, dllClass.Refresh());
            // After the new Refresh the device is gone from the list, so the error becomes not
            // found.
            Assert.Equal(DLL_LIB.ErrorCode.ERR_CAN_NOT_FIND_DEV, dllClass.GetDeviceInfo(Ids("1234567c"), ref deviceInfo));

            // No devices file: no device connected
            File.Delete(path);
            // With no file the driver lists zero devices and reports success, so Refresh succeeds
            // and the count is 0.
            Assert.Equal(DLL_LIB.ErrorCode.ERR_SUCCESS, dllClass.Refresh());
            Assert.Equal(DLL_LIB.ErrorCode.ERR_SUCCESS, dllClass.GetDeviceCount(ref deviceCount));
            Assert.Equal(0u, deviceCount);
        }
    }
}
