/*
 * Runs the command-line program end to end. Each test writes a fresh three-device file with
 * Devices.Create, feeds command lines to the CLI's entry point through a redirected standard
 * input, and checks the captured output and, after writes, the device file. RunCli owns the
 * console for one run and puts the old reader and writer back afterwards, so each run's text is
 * its own. Expected text uses \n line ends and the messages the CLI prints after echoing each
 * command.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Xunit;

namespace GHN_AT_PROG_TEST
{
    public class CliTests
    {
        /// <summary>
        /// Hands the commands to the CLI's standard input one line at a time, so that a test can
        /// act between two commands.
        /// </summary>
        class CommandReader : TextReader
        {
            IEnumerator<string> commands;
            public CommandReader(IEnumerable<string> commands)
            {
                this.commands = commands.GetEnumerator();
            }
            /// <summary>
            /// Returns null once the commands run out, which ends the CLI's input. Each MoveNext
            /// also runs any code a lazy sequence holds before its next line, and the Refresh test
            /// relies on that.
            /// </summary>
            public override string ReadLine()
            {
                return commands.MoveNext() ? commands.Current : null;
            }
        }

        /// <summary>
        /// Runs the CLI's entry point on the commands, up to the end of input, and returns what
        /// it printed.
        /// </summary>
        static string RunCli(IEnumerable<string> commands)
        {
            // Saved here and restored in finally, so a CLI that throws still leaves the console as
            // the test runner set it.
            TextReader consoleIn = Console.In;
            TextWriter consoleOut = Console.Out;
            StringWriter output = new StringWriter();
            try
            {
                Console.SetIn(new CommandReader(commands));
                Console.SetOut(output);
                // Loads the CLI assembly by name and calls its entry point with an empty argument
                // array, so the whole session comes from standard input; Invoke returns when the
                // CLI ends.
                Assembly.Load("GHN_AT_PROG_CLI").EntryPoint.Invoke(null, new object[] { new string[0] });
            }
            finally
            {
                Console.SetIn(consoleIn);
                Console.SetOut(consoleOut);
            }
            return output.ToString();
        }
        static string RunCli(params string[] commands)
        {
            // The cast selects the IEnumerable overload; a bare string[] argument would bind to
            // this params overload again and recurse.
            return RunCli((IEnumerable<string>)commands);
        }

        [Fact]
        public void SetAttn_SetsEachChannelOfEachDevice()
        {
            string path = Devices.Create();

            // Channels are given as the range 1:3 and as the list 1,2,3; both must reach all three
            // channels.
            string output = RunCli("set attn 1234567a,1234567b 1:3 20", "set attn 1234567c 1,2,3 42", "show attn 1234567b,1234567c");

            Assert.Contains("set attn 1234567a,1234567b 1:3 20 Successful", output);
            Assert.Contains("set attn 1234567c 1,2,3 42 Successful", output);
            // Only devices b and c are shown, three channels each: three lines of 20 from b and
            // three of 42 from c.
            Assert.Equal(3, Regex.Matches(output, "Attenuation: 20\n").Count);
            Assert.Equal(3, Regex.Matches(output, "Attenuation: 42\n").Count);
            // Device a keeps its sample slope states 0 1 0; only its attenuations change, from 10
            // 20 30.
            Assert.Contains("AT000001 1234567a 20 20 20 0 1 0", File.ReadAllText(path));
        }

        [Fact]
        public void SetSlopeFilter_SetsTheChannels()
        {
            string path = Devices.Create();

            string output = RunCli("set slopefilter 1234567c 2:3 on");

            Assert.Contains("set slopefilter 1234567c 2:3 on Successful", output);
            // The sample line for c ends 0 0 0; turning on channels 2 and 3 makes it 0 1 1, with
            // the attenuations untouched.
            Assert.Contains("AT000003 1234567c 25 25 25 0 1 1", File.ReadAllText(path));
        }

        [Fact]
        public void SetUserID_NewIdIsFoundAtOnce()
        {
            string path = Devices.Create();

            // The show in the same session finds the new ID with no refresh in between, because
            // the library updates its kept ID list once the write succeeds.
            string output = RunCli("set userid 1234567b Abcdefgh", "show attn Abcdefgh");

            Assert.Contains("set userid 1234567b Abcdefgh Successful", output);
            Assert.Contains("show attn Abcdefgh Successful", output);
            Assert.Contains("Device #Abcdefgh:", output);
            Assert.Contains("AT000002 Abcdefgh", File.ReadAllText(path));
        }

        [Fact]
        public void ShowAttn_PrintsEachChannel()
        {
            Devices.Create();

            string output = RunCli("show attn 1234567a");

            // Device a's slope states 0 1 0 print as off, on, off.
            Assert.Contains("show attn 1234567a Successful\n \nDevice list: \n\nDevice #1234567a:\n" +
                "    CH1: \n        Attenuation: 10\n        SlopeFilter state: off\n" +
                "    CH2: \n        Attenuation: 20\n        SlopeFilter state: on\n" +
                "    CH3: \n        Attenuation: 30\n        SlopeFilter state: off\n", output);
        }

        [Fact]
        public void ShowAttnDeviceList_ListsTheDevices()
        {
            Devices.Create();

            string output = RunCli("show attndevicelist");

            Assert.Contains("Device Index: 1\nUser ID Number: 1234567a\n\nDevice Index: 2\nUser ID Number: 1234567b\n\n" +
                "Device Index: 3\nUser ID Number: 1234567c\n", output);
        }

        [Fact]
        public void ShowVersion_PrintsTheVersion()
        {
            Devices.Create();

            Assert.Matches(@"show version Successful\n \nVersion: \d+\.\d+\.\d+\n", RunCli("show version"));
            // A long session, here 300,000 empty lines first, does not run the prompt out of stack
            Assert.Matches(@"show version Successful\n \nVersion: ", RunCli(Enumerable.Repeat("", 300000).Append("show version")));
        }

        [Fact]
        public void ShowHelp_PrintsTheCommandList()
        {
            Devices.Create();

            string output = RunCli("show -h");

            Assert.Contains("show -h Successful", output);
            Assert.Contains("Command List", output);
            Assert.Contains("1. set attn <UserIDNum> <ChannelNum> <AttnValue>", output);
        }

        [Fact]
        public void Refresh_ListsADeviceAddedAfterTheStart()
        {
            string path = Devices.Create();

            IEnumerable<string> Commands()
            {
                // Runs only when the CLI asks for its first line, so the fourth device appears
                // after the CLI has started. The first show reports it not found, and only the
                // refresh command brings it in.
                File.AppendAllText(path, "AT000004 1234567d 5 5 5 0 0 0\n");
                yield return "show attn 1234567d";
                yield return "refresh";
                yield return "show attndevicelist";
            }
            string output = RunCli(Commands());

            Assert.Contains("show attn 1234567d Error : Device not found", output);
            Assert.Contains("refresh Successful", output);
            Assert.Contains("Device Index: 4\nUser ID Number: 1234567d\n", output);
        }

        [Fact]
        public void WrongInput_PrintsItsError()
        {
            Devices.Create();

            string output = RunCli("sett attn 1234567a 1 20",
                "set attn 1234567a 1 0",
                "set attn 1234567a 1 101",
                "set attn 1234567a 4 20",
                "set attn 1234567z 1 20",
                "set slopefilter 1234567a 1 maybe",
                "set userid 1234567a 1234567");

            // Each line fails one check: 0 and 101 lie outside 1 to 100, channel 4 is past the
            // third, 1234567z matches no device, maybe is not a state name, and 1234567 has seven
            // characters where eight are needed.
            Assert.Contains("sett attn 1234567a 1 20 Error : Invalid command", output);
            Assert.Contains("set attn 1234567a 1 0 Error : Invalid attenuation value", output);
            Assert.Contains("set attn 1234567a 1 101 Error : Invalid attenuation value", output);
            Assert.Contains("set attn 1234567a 4 20 Error : Invalid channel number", output);
            Assert.Contains("set attn 1234567z 1 20 Error : Device not found", output);
            Assert.Contains("set slopefilter 1234567a 1 maybe Error : Invalid slope state", output);
            Assert.Contains("set userid 1234567a 1234567 Error : Invalid user ID number", output);
            // The end of input ends the CLI without another error
            Assert.Single(Regex.Matches(output, "Invalid command"));
        }
    }
}
