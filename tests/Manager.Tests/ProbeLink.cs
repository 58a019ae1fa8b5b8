/*
 * Connects the tests to a StandInProbe in process. Connect resets the shared MainProbe and reads
 * its four files, and Send publishes a request on the Mediator. Transmit, subscribed once, builds
 * the request into packets, has the device answer each one, and parses each reply back into the
 * probe. Sent and Errors record requests and logged errors and are cleared at the end of Connect,
 * so each test sees only its own.
 */
using System;
using System.Collections.Generic;
using Manager.Models;
using Manager.Operations;
using Manager.Resources.Languages;
using ProbeStandIn;
using Xunit;

// The Mediator is static: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Manager.Tests
{
    /// <summary>
    /// Joins the program's MainProbe to the probe stand-in in-process. Subscribed once to "ModbusCommsTx", it does what
    /// CommsViewModel.ModbusCommsTx does over the serial port: build, each packet answered into RxBuff, parse, MsgRxd.
    /// </summary>
    public static class ProbeLink
    {
        /// <summary>
        /// Addressed to StandInProbe.ADDRESS so the packets it builds reach the device; it is
        /// shared by all tests, so Connect resets it.
        /// </summary>
        public static readonly MainProbe Probe = new MainProbe { ModbusAddr = StandInProbe.ADDRESS };
        public static readonly ModbusPacketEncoder Encoder = new ModbusPacketEncoder();
        public static StandInProbe Device = new StandInProbe();
        public static readonly List<Dictionary<string, object>> Sent = new List<Dictionary<string, object>>();
        public static readonly List<Dictionary<string, string>> Errors = new List<Dictionary<string, string>>();

        /// <summary>
        /// A static constructor runs once, so each publish reaches Transmit once and each LogError
        /// lands in Errors once for the whole run.
        /// </summary>
        static ProbeLink()
        {
            Mediator.Subscribe("ModbusCommsTx", Transmit);
            Mediator.Subscribe("LogError", a_error => Errors.Add((Dictionary<string, string>)a_error));
        }

        /// <summary>
        /// A fresh stand-in, its four files read as connecting reads them, at USER level.
        /// </summary>
        public static void Connect()
        {
            Device = new StandInProbe();
            Probe.Reset();
            Probe.Access = AccessLevels.USER;
            foreach (string file in new[] { Language.Hardware, Language.Unit, Language.Configuration, Language.Measurements })
            {
                Send(MainProbe.ModbusControlChars.READ_FILE, "File", Probe.Files[file]);
                Assert.True(Probe.MsgRxd, file);
            }
            Probe.Status = MainProbe.State.CONNECTED;
            // Cleared after the connect reads, so Sent and Errors hold only what the test itself
            // does.
            Sent.Clear();
            Errors.Clear();
        }

        public static void Send(MainProbe.ModbusControlChars a_control_char, string a_key, object a_value, byte[] a_payload = null)
        {
            Dictionary<string, object> dict = new Dictionary<string, object> { { "ControlChar", a_control_char }, { a_key, a_value } };
            // Payload is left out unless given, and the Build test shows a write without it builds
            // no packets.
            if (a_payload != null)
            {
                dict.Add("Payload", a_payload);
            }
            Mediator.Publish("ModbusCommsTx", dict);
        }

        private static void Transmit(object a_dictionary)
        {
            Dictionary<string, object> dict = (Dictionary<string, object>)a_dictionary;
            Sent.Add(dict);
            Probe.ActiveError = MainProbe.ErrorCodes.NONE;
            Probe.MsgRxd = false;

            // Zero packets, as for a request that can't be built, skips the loop and leaves MsgRxd
            // false.
            int packets = Encoder.BuildModbusMessage(Probe, dict);
            for (int j = 0; j < packets; j++)
            {
                // MsgRxd ends true only if every reply parses; if the second of three firmware
                // packets fails, Transmit returns with it false and the third unsent.
                Probe.MsgRxd = false;
                byte[] reply = Device.Answer(Probe.TxBuff[j], Probe.TxBuff[j].Length);
                if (reply == null)
                {
                    Probe.ActiveError = MainProbe.ErrorCodes.NO_RESPONSE;
                    return;
                }
                // Cleared first so no bytes from a longer earlier reply remain after this one.
                Array.Clear(Probe.RxBuff);
                reply.CopyTo(Probe.RxBuff, 0);
                Probe.MsgRxd = Encoder.ParseModbusMessage(Probe, dict, reply.Length);
                if (!Probe.MsgRxd)
                {
                    return;
                }
            }
        }
    }
}
