/*
 * Runs drivers through an SSH server that relays to the StandIn: one test per model, where the
 * Split model by its test name shares one connection for feedback and replies, plus one with a
 * wrong password. SshCodec derives from CodecTestBase and exposes its protected members, so the
 * static helper can drive a full test inside a using block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sellano.Codec;
using Xunit;

namespace Sellano.Tests
{
    /// <summary>
    /// Drivers over the OpenSSH server that stubs/ssh/start-sshd starts on 127.0.0.1:2222; its sessions relay to the
    /// stand-in each test starts
    /// </summary>
    public class SshTransportTests
    {
        /// <summary>
        /// Dials, waits for connected feedback, then checks that a volume change reaches the
        /// StandIn; the driver is disposed when the using block ends.
        /// </summary>
        private static void DialAndSeeFeedback(string model)
        {
            using (var test = new SshCodec(model))
            {
                var calls = new List<CallStatsEntry>();
                // The list is locked both on add and on read because notifications can arrive on
                // another thread.
                test.Notifications.OnCallChange += l => { lock (calls) { calls.AddRange(l); } };
                test.Calls.Dial("1234", null, null);
                Assert.Equal("1234", test.StandInCalls().Single().Number);
                Assert.True(test.Wait(() => { lock (calls) { return calls.Any(c => c.Status == eCallStatus.eCallConnected); } }));
                test.Calls.SetVolume(20);
                Assert.Equal(20, test.StandInVolume);
            }
        }

        [Fact]
        public void DriverOverSshDialsAndGetsFeedback()
        {
            DialAndSeeFeedback("Sellano Studio 70");
        }

        [Fact]
        public void DriverOverOneSshConnectionRoutesFeedbackAndReplies()
        {
            DialAndSeeFeedback("Sellano Studio Split 70");
        }

        [Fact]
        public void WrongPasswordFails()
        {
            using (var test = new SshCodec("Sellano Studio 70", "wrong"))
            {
                // The driver loads on first interface access, so the SSH login failure shows up
                // there; ThrowsAny accepts any exception type, and the check runs on its full
                // text.
                var e = Assert.ThrowsAny<Exception>(() => test.Notifications);
                Assert.Contains("Permission denied", e.ToString());
            }
        }

        private class SshCodec : CodecTestBase
        {
            private readonly string _password;

            /// <summary>
            /// The password defaults to the one the server accepts; any other value makes the login
            /// fail.
            /// </summary>
            public SshCodec(string model, string password = "codec-pass") : base(model)
            {
                _password = password;
            }

            protected override CodecInfo Info()
            {
                var info = base.Info();
                info.UserName = "codec";
                info.Password = _password;
                return info;
            }

            public ICodecNotificationInterface Notifications { get { return Interface<ICodecNotificationInterface>(); } }

            public ICodecCallInterface Calls { get { return Interface<ICodecCallInterface>(); } }

            public List<Sellano.Stubs.StandInCall> StandInCalls() { return StandIn.CallsSnapshot(); }

            public int StandInVolume { get { return StandIn.Volume; } }

            public bool Wait(Func<bool> condition) { return WaitFor(condition); }
        }
    }
}
