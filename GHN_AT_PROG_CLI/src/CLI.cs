/*
 * Runs an interactive console that reads one command line at a time and sets or reports the
 * attenuation, slope filter and user ID of devices reached through a single shared DLL_LIB
 * instance. Main scans for devices once and hands control to ShowPrompt, which passes each line,
 * split on spaces, to ReadCommand. ReadCommand dispatches on the first word to SetAPI, ShowAPI or
 * RefreshAPI. These check the argument count, turn ID and channel text into lists and call
 * DLL_LIB. Each returns an ErrorCode that showResult prints as a message after echoing the
 * command; any report text is built into a string by reference and written after that status line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using GHN_AT_PROG_LIB;
using System.Reflection;

//read readString from CLI
//    Check input parameters CH, UserID, ATT, etc (Translate into error codes)
//DLL_LIB, error code
//Display logic

namespace GHN_AT_PROG_CLI
{
    class CLI
    {
        /// <summary>
        /// Accepts only unsigned runs of ASCII digits, so a sign, decimal point or space makes the
        /// attenuation value invalid before int.Parse runs.
        /// </summary>
        static private Regex numberReg = new Regex("^[0-9]+$");
        /// <summary>
        /// Every command goes through this one instance, created when the class is first used and
        /// shared by all handlers.
        /// </summary>
        static DLL_LIB dllClass = new DLL_LIB();

        static int MaxUserIDNums = 9;

        /// <summary>
        /// Messages are looked up by the integer value of a DLL_LIB.ErrorCode. A code with no entry
        /// here makes the lookup throw KeyNotFoundException instead of printing a message.
        /// </summary>
        static IDictionary<int, string> errorDict = new Dictionary<int, string> 
        {   { 0, "Successful" },
            { -1, "Error : Invalid command"},
            { -2, "Error : Invalid user ID number"},
            { -3, "Error : Invalid channel number"},
            { -4, "Error : Invalid attenuation value"},
            { -5, "Error : Invalid slope state"},
            { -6, "Error : Failed to access device"},
            { -7, "Error : Failed to write attenuation"},
            { -8, "Error : Failed to write slopefilter"},
            { -9, "Error : Failed to write EEPROM"},
            { -10, "Error : Failed to read EEPROM"},
            { -11, "Error : Failed to get the number of devices connected with PC"},
            { -12, "Error : Device not found"}
        };

        /// <summary>
        /// Maps the integer of each SlopefilterState member to its name. ShowAttn uses it both to
        /// print a channel's state and to decide whether a state line is printed at all.
        /// </summary>
        static Dictionary<int, string> slopefilterStateDict = new Dictionary<int, string>
        {   { (int)DLL_LIB.SlopefilterState.off, DLL_LIB.SlopefilterState.off.ToString()}, 
            { (int)DLL_LIB.SlopefilterState.on, DLL_LIB.SlopefilterState.on.ToString()}
        };

        static void Main(string[] args)
        {
            // The window title is set before the device scan, so it shows during the wait.
            Console.Title = "Melvavan GHN-AT-PROG-3";

            Console.Write("Please wait for few seconds... ");
            // Scans for devices once before the first prompt, so commands can reach devices
            // without a manual refresh. The returned code is not shown.
            dllClass.Refresh();

            // Clearing removes the wait message, so the session starts with a bare prompt.
            Console.Clear();
            ShowPrompt();
        }
        static void ShowPrompt()
        {
            // ShowPrompt loops, one command a turn, so a long session adds no stack frames; the
            // console stops at the end of input.
            while (true)
            {
                Console.Write("Melvavan ATT-PROG-3>");

                try
                {
                    string readString = Console.ReadLine();
                    // At the end of input ReadLine returns null and the CLI ends. An empty line is
                    // skipped without output.
                    if (readString == null)
                        return;
                    if (readString != "")
                    {
                        // Splitting on single spaces keeps empty tokens, so "set  attn" with two
                        // spaces has an extra empty argument. That changes the argument count the
                        // handlers test.
                        ReadCommand(readString.Split(' '));
                    }
                }
                catch (Exception)
                {
                    // Reached when ReadCommand itself throws, for example from showResult on a
                    // code missing from errorDict. The command is then reported only as invalid,
                    // without the echo.
                    Console.WriteLine(errorDict[(int)DLL_LIB.ErrorCode.ERR_INVALID_COMMAND]);
                }
            }
        }
        static void ReadCommand(string[] readString)
        {
            DLL_LIB.ErrorCode errorCode = DLL_LIB.ErrorCode.ERR_SUCCESS;
            string resultStr = "";
            try
            {
                int argLen = readString.Length;
                // Lowering is done in place, so the echo printed by showResult shows the command
                // word in lower case. A non-empty line always yields at least one token, so index
                // 0 exists.
                readString[0] = readString[0].ToLower();

                //set attn/set slopefilter/set userid
                if (readString[0] == DLL_LIB.CommandList.set.ToString())
                {
                    errorCode = SetAPI(argLen, readString);
                }
                    //show attn/show attndevicelist/show version/show -h
                else if (readString[0] == DLL_LIB.CommandList.show.ToString())
                {
                    errorCode = ShowAPI(argLen, readString, ref resultStr);
                }
                //refresh
                else if (readString[0] == DLL_LIB.CommandList.refresh.ToString())
                {
                    errorCode = RefreshAPI(argLen, readString);
                }
                else
                {
                    errorCode = DLL_LIB.ErrorCode.ERR_INVALID_COMMAND;
                }
            }
            catch (Exception)
            {
                errorCode = DLL_LIB.ErrorCode.ERR_INVALID_COMMAND;
                showResult(readString, (int)errorCode);
            }

            // The status line is printed before resultStr, so report text from a show command
            // appears below the echoed command and its message.
            showResult(readString, (int)errorCode);
            Console.Write(resultStr);
        }
        static DLL_LIB.ErrorCode SetAPI(int argLen, string[] readString)
        {
            DLL_LIB.ErrorCode errorCode = DLL_LIB.ErrorCode.ERR_SUCCESS;

            try
            {
                string userIDNums, channelNums, type, slopefilterState;
                int attnLevel = 0;
                List<string> userIDNumList = new List<string>();
                List<int> channelNumList = new List<int>();

                //set <type> <UserID> <CH> <attn/slopefilter>
                if (argLen == 5)
                {
                    type = readString[1].ToLower();
                    userIDNums = readString[2];
                    channelNums = readString[3].ToLower();

                    if (type == DLL_LIB.DeviceType.attn.ToString())
                    {
                        // The value is checked before IDs and channels, so a line with both a bad
                        // value and bad IDs reports the value error. For example "150" parses but
                        // fails the 1 to 100 test and gives ERR_INVALID_ATTN_VAL. A digit string
                        // too long for int makes int.Parse throw, and the catch below reports
                        // ERR_INVALID_COMMAND instead.
                        if (numberReg.IsMatch(readString[4]))
                        {
                            attnLevel = int.Parse(readString[4]);
                            if (attnLevel < 1 || attnLevel > 100)
                            {
                                errorCode = DLL_LIB.ErrorCode.ERR_INVALID_ATTN_VAL;
                                return errorCode;
                            }
                        }
                        else
                        {
                            errorCode = DLL_LIB.ErrorCode.ERR_INVALID_ATTN_VAL;
                            return errorCode;
                        }

                        // Each step returns its own code at the first failure, so DLL_LIB is
                        // called only after both lists were built.
                        if ((errorCode = GetUserIDNumList(userIDNums, ref userIDNumList)) != DLL_LIB.ErrorCode.ERR_SUCCESS)
                            return errorCode;

                        if ((errorCode = GetChannelNumList(channelNums, ref channelNumList)) != DLL_LIB.ErrorCode.ERR_SUCCESS)
                            return errorCode;

                        if ((errorCode = dllClass.SetAttn(userIDNumList, channelNumList, attnLevel)) != DLL_LIB.ErrorCode.ERR_SUCCESS)
                            return errorCode;
                    }
                    else if (type == DLL_LIB.DeviceType.slopefilter.ToString())
                    {
                        // The state text is passed on unlowered and unchecked; DLL_LIB decides
                        // whether it is valid and returns the error code.
                        slopefilterState = readString[4];

                        if ((errorCode = GetUserIDNumList(userIDNums, ref userIDNumList)) != DLL_LIB.ErrorCode.ERR_SUCCESS)
                            return errorCode;

                        if ((errorCode = GetChannelNumList(channelNums, ref channelNumList)) != DLL_LIB.ErrorCode.ERR_SUCCESS)
                            return errorCode;
                        if ((errorCode = dllClass.SetSlopeFilter(userIDNumList, channelNumList, slopefilterState)) != DLL_LIB.ErrorCode.ERR_SUCCESS)
                            return errorCode;
                    }
                    else
                    {
                        errorCode = DLL_LIB.ErrorCode.ERR_INVALID_COMMAND;
                    }
                }
                //set userid <UserID> <newUserID>
                else if (argLen == 4)
                {
                    readString[1] = readString[1].ToLower();
                    if (readString[1] == DLL_LIB.CommandList.userid.ToString())
                    {
                        string sUserIDNum = readString[2];
                        string sNewUserIDNum = readString[3];

                        if ((errorCode = dllClass.SetUserIDNum(sUserIDNum, sNewUserIDNum)) != DLL_LIB.ErrorCode.ERR_SUCCESS)
                            return errorCode;
                    }
                    else
                    {
                        errorCode = DLL_LIB.ErrorCode.ERR_INVALID_COMMAND;
                    }
                }
                else
                {
                    errorCode = DLL_LIB.ErrorCode.ERR_INVALID_COMMAND;
                }
            }
            catch (Exception)
            {
                errorCode = DLL_LIB.ErrorCode.ERR_INVALID_COMMAND;
            }

            return errorCode;
        }
        /// <summary>
        /// resultStr is appended to, not replaced, and only the handlers reached on a matching
        /// command add to it. A failed check leaves it empty, so ReadCommand prints just the
        /// status.
        /// </summary>
        static DLL_LIB.ErrorCode ShowAPI(int argLen, string[] readString, ref string resultStr)
        {
            DLL_LIB.ErrorCode errorCode = DLL_LIB.ErrorCode.ERR_SUCCESS;
            try
            {
                List<string> userIDNumList = new List<string>();

                //show attn <UserID>
                if (argLen == 3)
                {
                    readString[1] = readString[1].ToLower();
                    if (readString[1] == DLL_LIB.DeviceType.attn.ToString())
                    {
                        if ((errorCode = GetUserIDNumList(readString[2], ref userIDNumList)) != DLL_LIB.ErrorCode.ERR_SUCCESS)
                            return errorCode;

                        if ((errorCode = ShowAttn(userIDNumList, ref resultStr)) != DLL_LIB.ErrorCode.ERR_SUCCESS)
                            return errorCode;
                    }
                    else
                    {
                        errorCode = DLL_LIB.ErrorCode.ERR_INVALID_COMMAND;
                    }
                }
                else if (argLen == 2)
                {
                    readString[1] = readString[1].ToLower();
                    if (readString[1] == DLL_LIB.CommandList.attndevicelist.ToString())
                    {
                        if ((errorCode = ShowAttnDeviceList(ref resultStr)) != DLL_LIB.ErrorCode.ERR_SUCCESS)
                            return errorCode;
                    }
                    else if (readString[1] == DLL_LIB.CommandList.version.ToString())
                    {
                        if ((errorCode = ShowVersion(ref resultStr)) != DLL_LIB.ErrorCode.ERR_SUCCESS)
                            return errorCode;
                    }
                    else if (readString[1] == "-h")
                    {
                        if ((errorCode = ShowHelp(ref resultStr)) != DLL_LIB.ErrorCode.ERR_SUCCESS)
                            return errorCode;
                    }
                    else
                    {
                        errorCode = DLL_LIB.ErrorCode.ERR_INVALID_COMMAND;
                    }
                }
                else
                {
                    errorCode = DLL_LIB.ErrorCode.ERR_INVALID_COMMAND;
                }
            }
            catch (Exception)
            {
                errorCode = DLL_LIB.ErrorCode.ERR_INVALID_COMMAND;
            }

            return errorCode;
        }
        static DLL_LIB.ErrorCode RefreshAPI(int argLen, string[] readString)
        {
            DLL_LIB.ErrorCode errorCode = DLL_LIB.ErrorCode.ERR_SUCCESS;

            try
            {
                //refresh
                if (argLen == 1)
                {
                    if ((errorCode = dllClass.Refresh()) != DLL_LIB.ErrorCode.ERR_SUCCESS)
                        return errorCode;
                }
                else
                {
                    errorCode = DLL_LIB.ErrorCode.ERR_INVALID_COMMAND;
                }
            }
            catch (Exception)
            {
                errorCode = DLL_LIB.ErrorCode.ERR_INVALID_COMMAND;
            }

            return errorCode;
        }
        static DLL_LIB.ErrorCode ShowAttn(List<string> userIDNumList, ref string resultStr)
        {
            DLL_LIB.ErrorCode errorCode = DLL_LIB.ErrorCode.ERR_SUCCESS;

            try
            {
                uint deviceCount = 0;

                if ((errorCode = dllClass.GetDeviceCount(ref deviceCount)) != DLL_LIB.ErrorCode.ERR_SUCCESS)
                    return errorCode;

                // Fails early when more IDs were asked for than devices are counted. For example,
                // one connected device and "show attn a,b" gives 1 < 2 and ERR_CAN_NOT_FIND_DEV,
                // without querying any device. A matching count still lets GetDeviceInfo report
                // IDs it cannot find.
                if (deviceCount < userIDNumList.Count)
                {
                    errorCode = DLL_LIB.ErrorCode.ERR_CAN_NOT_FIND_DEV;
                    return errorCode;
                }

                // One element per requested ID, each given 8-char buffers for the user ID and
                // serial number before GetDeviceInfo fills them through the ref array.
                DLL_LIB.DeviceInfo[] deviceInfo = new DLL_LIB.DeviceInfo[userIDNumList.Count];
                for (int i = 0; i < deviceInfo.Length; i++)
                {
                    deviceInfo[i].userIDNum = new char[8];
                    deviceInfo[i].serialNum = new char[8];
                }

                if ((errorCode = dllClass.GetDeviceInfo(userIDNumList, ref deviceInfo)) != DLL_LIB.ErrorCode.ERR_SUCCESS)
                    return errorCode;

                resultStr += "Device list: \n\n";
                // Devices are printed in array order, as GetDeviceInfo left them. Attenuation is
                // printed for all three channels.
                foreach (DLL_LIB.DeviceInfo deviceInfoArg in deviceInfo)
                {
                    string UserIDNum = new string(deviceInfoArg.userIDNum);
                    resultStr += "Device #" + UserIDNum + ":\n";
                    resultStr += "    CH1: \n";
                    resultStr += "        Attenuation: " + deviceInfoArg.attnCh1 + "\n";
                    // A slope state that is neither off nor on has no key here, so its line is
                    // left out rather than printing a raw number.
                    if (slopefilterStateDict.Keys.Contains(deviceInfoArg.slopeStateCh1))
                        resultStr += "        SlopeFilter state: " + slopefilterStateDict[deviceInfoArg.slopeStateCh1] + "\n";
                    resultStr += "    CH2: \n";
                    resultStr += "        Attenuation: " + deviceInfoArg.attnCh2 + "\n";
                    if (slopefilterStateDict.Keys.Contains(deviceInfoArg.slopeStateCh2))
                        resultStr += "        SlopeFilter state: " + slopefilterStateDict[deviceInfoArg.slopeStateCh2] + "\n";
                    resultStr += "    CH3: \n";
                    resultStr += "        Attenuation: " + deviceInfoArg.attnCh3 + "\n";
                    if (slopefilterStateDict.Keys.Contains(deviceInfoArg.slopeStateCh3))
                        resultStr += "        SlopeFilter state: " + slopefilterStateDict[deviceInfoArg.slopeStateCh3] + "\n";
                    resultStr += "\n";
                }
            }
            catch (Exception)
            {
                errorCode = DLL_LIB.ErrorCode.ERR_INVALID_COMMAND;
            }

            return errorCode;
        }
        static DLL_LIB.ErrorCode ShowAttnDeviceList(ref string resultStr)
        {
            DLL_LIB.ErrorCode errorCode = DLL_LIB.ErrorCode.ERR_SUCCESS;

            try
            {
                uint deviceCount = 0;
                int count = 0;

                if ((errorCode = dllClass.GetDeviceCount(ref deviceCount)) != DLL_LIB.ErrorCode.ERR_SUCCESS)
                    return errorCode;

                // The array is sized from the current device count, so with zero devices the loop
                // prints only the header and the command still succeeds.
                DLL_LIB.DeviceInfo[] deviceInfo = new DLL_LIB.DeviceInfo[deviceCount];
                for (int i = 0; i < deviceInfo.Length; i++)
                {
                    deviceInfo[i].userIDNum = new char[8];
                    deviceInfo[i].serialNum = new char[8];
                }

                if ((errorCode = dllClass.GetDeviceInfoAll(ref deviceInfo)) != DLL_LIB.ErrorCode.ERR_SUCCESS)
                    return errorCode;

                resultStr += "Device list: \n\n";
                foreach (DLL_LIB.DeviceInfo deviceInfoArg in deviceInfo)
                {
                    // The printed index starts at 1, so two devices show as "Device Index: 1" and
                    // "Device Index: 2".
                    resultStr += "Device Index: " + (count + 1).ToString() + "\n";

                    string UserIDNum = new string(deviceInfoArg.userIDNum);
                    resultStr += "User ID Number: " + UserIDNum + "\n";

                    resultStr += "\n";

                    count++;
                }
            }
            catch (Exception)
            {
                errorCode = DLL_LIB.ErrorCode.ERR_INVALID_COMMAND;
            }

            return errorCode;
        }
        /// <summary>
        /// Items are appended to the caller's list, not stored in a new one. Splitting keeps empty
        /// items, so "a,,b" gives three entries with an empty middle ID. Any check of the IDs is
        /// left to DLL_LIB.
        /// </summary>
        static DLL_LIB.ErrorCode GetUserIDNumList(string userIDNums, ref List<string> userIDNumList)
        {
            DLL_LIB.ErrorCode errorCode = DLL_LIB.ErrorCode.ERR_SUCCESS;

            try
            {
                string[] splitString = new string[MaxUserIDNums];

                //UserIDNums - group
                if (Regex.IsMatch(userIDNums, @"[\,]"))
                {
                    splitString = userIDNums.Split(',');
                    for (int i = 0; i < splitString.Length; i++)
                    {
                        userIDNumList.Add(splitString[i]);
                    }
                }
                else
                {
                    userIDNumList.Add(userIDNums);
                }
            }
            catch (Exception)
            {
                errorCode = DLL_LIB.ErrorCode.ERR_INVALID_UERID;
            }
            return errorCode;
        }
        /// <summary>
        /// The forms are tried in order: range first, then group, then a single number. Any item
        /// that does not parse sets ERR_CAN_NOT_FIND_CH; channel numbers are not bounded here.
        /// </summary>
        static DLL_LIB.ErrorCode GetChannelNumList(string channelNums, ref List<int> channelNumList)
        {
            DLL_LIB.ErrorCode errorCode = DLL_LIB.ErrorCode.ERR_SUCCESS;

            try
            {
                string[] splitString = new string[10];
                //ChannelNums - Range
                if (Regex.IsMatch(channelNums, @"[\:]"))
                {
                    splitString = channelNums.Split(':');
                    for (int i = int.Parse(splitString[0]); i <= int.Parse(splitString[1]); i++)
                    {
                        channelNumList.Add(i);
                    }
                }
                    //ChannelNums - group
                else if (Regex.IsMatch(channelNums, @"[\,]"))
                {
                    splitString = channelNums.Split(',');
                    // Each item of a comma group is used, so "1,2,3" sets channels 1, 2 and 3. A
                    // single item followed by a comma fails to parse and sets the error code.
                    foreach (string channelNum in splitString)
                        channelNumList.Add(int.Parse(channelNum));
                }
                    //ChannelNums - single number
                else
                {
                    // A plain number such as "2" adds just that channel. Text like "a" throws in
                    // int.Parse and is reported as a channel error.
                    channelNumList.Add(int.Parse(channelNums));
                }
            }
            catch (Exception)
            {
                errorCode = DLL_LIB.ErrorCode.ERR_CAN_NOT_FIND_CH;
            }
            return errorCode;
        }
        /// <summary>
        /// Echoes the tokens with a trailing space each, including words lowered in place by the
        /// handlers. It then prints the message and a blank line. errorFlag must be a key of
        /// errorDict.
        /// </summary>
        static void showResult(string[] readString, int errorFlag)
        {
            foreach (string str in readString)
            {
                Console.Write(str + " ");
            }
            Console.WriteLine(errorDict[errorFlag]);
            Console.WriteLine(" ");
        }
        static DLL_LIB.ErrorCode ShowVersion(ref string resultStr)
        {
            DLL_LIB.ErrorCode errorCode = DLL_LIB.ErrorCode.ERR_SUCCESS;

            try
            {
                Version version = Assembly.GetExecutingAssembly().GetName().Version;
                string sVersion = version.Major.ToString() + "." + version.Minor.ToString() + "." + version.Build.ToString();
                resultStr += "Version: " + sVersion + "\n\n";
            }
            catch (Exception)
            {
                errorCode = DLL_LIB.ErrorCode.ERR_INVALID_COMMAND;
            }

            return errorCode;
        }
        /// <summary>
        /// Appends fixed text without touching any device, so a failure here can only come from
        /// string building.
        /// </summary>
        static DLL_LIB.ErrorCode ShowHelp(ref string resultStr)
        {
            DLL_LIB.ErrorCode errorCode = DLL_LIB.ErrorCode.ERR_SUCCESS;

            try
            {
                resultStr += "GHN-AT-PROG-UPLC-3 Command List: \n\n";
                resultStr += "1. set attn <UserIDNum> <ChannelNum> <AttnValue>\n";
                resultStr += "   To set attenuation of a specific device or multiple devices.\n";
                resultStr += "   Ex: set attn 1234567a,1234567b 1:3 20\n";
                resultStr += "\n";
                resultStr += "2. set slopefilter <UserIDNum> <ChannelNum> <SlopeFilterState>\n";
                resultStr += "   To set or bypass the slope filter of channel(s) of a single device or group of devices.\n";
                resultStr += "   Ex: set slopefilter 1234567a 1:3 on\n";
                resultStr += "\n";
                resultStr += "3. set userid <UserIDNum> <newUserIDNum>\n";
                resultStr += "   To change the UserID number of any device.\n";
                resultStr += "   Ex: set userid 1234567a 1234567c\n";
                resultStr += "\n";
                resultStr += "4. show attn <UserIDNum>\n";
                resultStr += "   To get the attenuation level of a single device or a group of devices connected to the host PC.\n";
                resultStr += "   Ex: show attn 1234567a,1234567b\n";
                resultStr += "\n";
                resultStr += "5. show attndevicelist\n";
                resultStr += "   To get a list of devices connected to the system including device index, device ID & User ID number.\n";
                resultStr += "   Ex: show attndevicelist\n";
                resultStr += "\n";
                resultStr += "6. show version\n";
                resultStr += "   To get the version of current software application.\n";
                resultStr += "   Ex: show version\n";
                resultStr += "\n";
                resultStr += "Arguments:\n";
                resultStr += "UserIDNum- single or in group(separated by a comma)\n";
                resultStr += "ChannelNum- single, range(separated by colon) or in group(separated by comma)\n";
                resultStr += "AttnValue- single or in group(separated by a comma)\n";
                resultStr += "SlopeFilterState- numeric value (Range: 1 to 100)\n";
                resultStr += "\n";
            }
            catch (Exception)
            {
                errorCode = DLL_LIB.ErrorCode.ERR_INVALID_COMMAND;
            }
            return errorCode;
        }
    }
}
