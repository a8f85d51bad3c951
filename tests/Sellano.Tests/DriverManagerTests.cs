/*
 * Checks the driver manager: probing an endpoint for its model, firmware and matching driver,
 * loading a driver with its interfaces, running the example program end to end, and failing on a
 * model no driver matches.
 */
using System;
using System.IO;
using Sellano.Codec;
using Xunit;

namespace Sellano.Tests
{
    public class DriverManagerTests : CodecTestBase
    {
        [Fact]
        public void QueryDeviceProbesModelFirmwareAndDriver()
        {
            // QueryDevice connects to the StandIn on localhost and fills the model, firmware,
            // driver qualification and driver id from what it reports.
            var info = Manager.QueryDevice(new CodecInfo { Name = "test", Host = "127.0.0.1" });
            Assert.Equal("Sellano Room 55", info.Model);
            Assert.Equal("ce9.1.0", info.FirmwareVersion);
            Assert.Equal("Sellano Room 55", info.driverQualification);
            Assert.Equal("SellanoSample", info.driverID);
        }

        [Fact]
        public void LoadAndInitDriverRegistersInterfaces()
        {
            Assert.NotNull(Interface<ICodecCallInterface>());
            Assert.NotNull(Interface<ICodecFeedbackInterface>());
            Assert.NotNull(Interface<ICodecBasicInterface>());
            Assert.Equal("SN0001", Driver.CodecInfo.SerialNumber);
            ((DriverBase)Driver).RemoveBasicInterface();
            ((DriverBase)Driver).RemoveBasicInterface();
            // Removing the basic interface a second time must not throw, and afterwards its lookup
            // returns null.
            Assert.Null(Interface<ICodecBasicInterface>());
        }

        [Fact]
        public void ExampleDialsAndPrintsCallStatus()
        {
            var output = new StringWriter();
            var console = Console.Out;
            // Console output is captured so the example's printed lines can be checked; the
            // finally block restores the original writer even if Main throws.
            Console.SetOut(output);
            int rc;
            try
            {
                rc = Sellano.Examples.Program.Main(new[] { "4321" });
            }
            finally
            {
                Console.SetOut(console);
            }
            Assert.Equal(0, rc);
            Assert.Contains("Model: Sellano Room 55", output.ToString());
            Assert.Contains("Call 1 to 4321: eCallConnected", output.ToString());
        }
    }

    public class UnknownModelTests : CodecTestBase
    {
        /// <summary>
        /// Acme Phone 7 matches no driver, so QueryDevice throws a plain Exception.
        /// </summary>
        public UnknownModelTests() : base("Acme Phone 7")
        {
        }

        [Fact]
        public void ProbeOfUnknownModelFails()
        {
            var e = Assert.Throws<Exception>(() => Manager.QueryDevice(new CodecInfo { Name = "test", Host = "127.0.0.1" }));
            Assert.Contains("Unable to determine endpoint model", e.Message);
        }
    }
}
