/*
 * Runs whole jobs through DriverHost, which drives AlgoAtxp against the simulated chip in the
 * shared AlgoFpgaApiv04, and then checks the chip. Region 0 carries flash data and region 1
 * carries OTP data. Tests that verify or blank-check first call Program, which runs its own host
 * on the same API, so the second host starts on a programmed chip.
 */
using System.Collections.Generic;
using System.Linq;
using AlgoApi;
using AlgoSyritiaAtxp;
using DataIO.Viper.DriverBase.Driver;
using DataIO.Viper.DriverInterface.Driver;
using ViperExceptions;
using Xunit;

namespace AtxpTests
{
    /// <summary>Whole jobs, run by the host's engine through AlgoAtxp on the simulated chip.</summary>
    public class DriverHostTests
    {
        private readonly AlgoFpgaApiv04 _api = new AlgoFpgaApiv04();
        /// <summary>
        /// The flash data is 300000 bytes, where byte i is (i * 7 + 3) cut to a byte, so
        /// neighbouring bytes differ; the OTP data is 100 bytes counting up from 0x10.
        /// </summary>
        private readonly byte[] _flash = Enumerable.Range(0, 300000).Select(i => (byte)(i * 7 + 3)).ToArray();
        private readonly byte[] _otp = Enumerable.Range(0x10, 100).Select(i => (byte)i).ToArray();

        /// <summary>
        /// Each host gets its own AlgoAtxp with the job's process and BCE numbers; drive strength
        /// Ohms66 is expected to show as 0x02 in register 5.
        /// </summary>
        private (AlgoAtxp, DriverHost) NewHost(int process, int bce)
        {
            var algo = new AlgoAtxp();
            var host = new DriverHost(algo, _api);
            algo.JobProcessEnum = process;
            algo.JobBceProcessEnum = bce;
            ((AlgoAtxpControlRegister)algo.PostRegionOperations[1]).pinStrengthRegister = AlgoAtxpControlRegister.IoDriveSelect.Ohms66;
            return (algo, host);
        }

        private Dictionary<int, byte[]> Data(byte[] flash, byte[] otp)
        {
            return new Dictionary<int, byte[]> { { 0, flash }, { 1, otp } };
        }

        /// <summary>
        /// Process 0 with BCE 3; an empty error list means the job passed.
        /// </summary>
        private void Program()
        {
            var (_, host) = NewHost(0, 3);
            Assert.Empty(host.Run(ExecutionFlowType.Normal, Data(_flash, _otp)));
        }

        [Fact]
        public void ProgramJobLeavesTheDataAndTheDriveStrengthOnTheChip()
        {
            // This zeroed byte lies beyond the data and must read 0xFF after programming, so the
            // job has to erase first.
            _api.Chip.Flash[400000] = 0x00;

            Program();

            Assert.Equal(_flash, _api.Chip.Flash.Take(_flash.Length));
            Assert.All(_api.Chip.Flash.Skip(_flash.Length), b => Assert.Equal(0xFF, b));
            Assert.Equal(_otp, _api.Chip.Otp.Take(_otp.Length));
            // The OTP after the data must stay blank up to offset 128, and power must be off once
            // the job ends.
            Assert.All(_api.Chip.Otp.Skip(_otp.Length).Take(128 - _otp.Length), b => Assert.Equal(0xFF, b));
            Assert.Equal(0x02, _api.Chip.Registers[5]);
            Assert.False(_api.Powered);
        }

        [Fact]
        public void VerifyJobPassesOnTheSameDataAndNamesTheRegionOnChangedData()
        {
            Program();
            var (_, host) = NewHost(1, 0);
            Assert.Empty(host.Run(ExecutionFlowType.Normal, Data(_flash, _otp)));

            // Flipping bit 0 of byte 299999 must fail flash verify. 299999 is 0x0493DF, the
            // address the message must name, and power is off even after the failure.
            _flash[299999] ^= 0x01;
            var error = Assert.Throws<ViperException>(() => host.Run(ExecutionFlowType.Normal, Data(_flash, _otp)));
            Assert.Equal(ErrorCodes.DeviceVerifyFailure, error.Code);
            Assert.Contains("Flash Verify", error.Message);
            Assert.Contains("0x0493DF", error.Message);
            Assert.False(_api.Powered);
        }

        [Fact]
        public void UploadJobReturnsWhatTheChipHolds()
        {
            _api.Chip.Flash[0x3FFFFF] = 0x5A;
            _api.Chip.Otp[3] = 0x42;
            var (_, host) = NewHost(0, 0);
            // The null entries must come back filled with the whole flash and OTP contents, and an
            // upload leaves DeviceInfo null.
            var data = Data(null, null);

            host.Run(ExecutionFlowType.Upload, data);

            Assert.Equal(_api.Chip.Flash, data[0]);
            Assert.Equal(_api.Chip.Otp, data[1]);
            Assert.Null(host.DeviceInfo);
        }

        [Fact]
        public void BlankCheckFailsOnAProgrammedChip()
        {
            Program();
            // Process 5 with BCE 2 blank-checks a programmed chip, which must fail.
            var (_, host) = NewHost(5, 2);

            var error = Assert.Throws<ViperException>(() => host.Run(ExecutionFlowType.Normal, Data(_flash, _otp)));

            Assert.Equal(ErrorCodes.DeviceBlankCheckFailure, error.Code);
        }

        [Fact]
        public void OtpDataInTheFactoryHalfStopsTheRunBeforeTheChip()
        {
            byte[] otpBefore = _api.Chip.Otp.ToArray();
            var (_, host) = NewHost(0, 3);

            // 129 OTP bytes reach offset 128, so validation returns one error and the chip stays
            // as it was: OTP unchanged, flash blank, no DeviceInfo.
            var errors = host.Run(ExecutionFlowType.Normal, Data(_flash, new byte[129]));

            Assert.Single(errors);
            Assert.Equal(otpBefore, _api.Chip.Otp);
            Assert.All(_api.Chip.Flash, b => Assert.Equal(0xFF, b));
            Assert.Null(host.DeviceInfo);
        }

        [Fact]
        public void DeviceInfoHoldsTheUniqueId()
        {
            var (_, host) = NewHost(0, 0);

            // A normal run with no region data still reads the unique ID, and DeviceInfo must
            // contain it in CreateStringFromBuffer's text form.
            host.Run(ExecutionFlowType.Normal, new Dictionary<int, byte[]>());

            Assert.Contains(_api.CreateStringFromBuffer("", _api.Chip.Otp.Skip(128).ToArray()), host.DeviceInfo);
        }
    }
}
