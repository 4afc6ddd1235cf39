/*
 * Tests each step of the ATXP algorithm on its own against the simulated chip held by
 * AlgoFpgaApiv04, reaching the steps through AlgoAtxp's lists and properties by index. Every test
 * starts from a powered chip, runs one step or a short sequence of steps, and then checks the
 * chip's registers, flash, OTP or mode, or the code and message of the ViperException that was
 * thrown. Some tests first plant chip state, such as a register value or the JEDEC ID, so that a
 * step meets a value it must reject or keep.
 */
using System;
using System.IO;
using System.Linq;
using AlgoApi;
using AlgoFoundation;
using AlgoSyritiaAtxp;
using DorvaTix;
using DorvaTix.StdOperations;
using ViperExceptions;
using Xunit;

namespace AtxpTests
{
    /// <summary>Each operation on the simulated chip, taken from AlgoAtxp as the host joins it.</summary>
    public class ChipOperationTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets a fresh simulated chip and
        /// algorithm and no state carries over.
        /// </summary>
        private readonly AlgoFpgaApiv04 _api = new AlgoFpgaApiv04();
        private readonly AlgoAtxp _algo = new AlgoAtxp();

        /// <summary>
        /// The API is attached before Init, and the chip is powered up here because the power-down
        /// test shows that steps on an unpowered chip throw.
        /// </summary>
        public ChipOperationTests()
        {
            _algo.FpgaApi = _api;
            _algo.Init();
            _algo.PowerUp.Run();
        }

        /// <summary>
        /// Fresh settings for the StdOperations tests, apart from the algorithm's own Parameters;
        /// pages are 256 bytes.
        /// </summary>
        private StdSpiAlgorithmSettings Settings()
        {
            return new StdSpiAlgorithmSettings { PageSize = 256 };
        }

        [Fact]
        public void IdCheckPassesOnTheAtxp032AndThrowsOnAnotherId()
        {
            // PreRegionOperations[0] is the ID check, and it must pass with the chip's own ID.
            _algo.PreRegionOperations[0].Run();

            // This 11-byte ID must give UnsupportedDevice, while the 3-byte one below must give
            // ImproperId.
            _api.Chip.JedecId = new byte[] { 0x7F, 0x7F, 0x7F, 0x7F, 0x7F, 0x7F, 0x7F, 0x43, 0xA8, 0x00, 0x01 };
            var wrongId = Assert.Throws<ViperException>(() => _algo.PreRegionOperations[0].Run());
            Assert.Equal(ErrorCodes.UnsupportedDevice, wrongId.Code);

            _api.Chip.JedecId = new byte[] { 0x7F, 0x7F, 0x7F };
            var shortId = Assert.Throws<ViperException>(() => _algo.PreRegionOperations[0].Run());
            Assert.Equal(ErrorCodes.ImproperId, shortId.Code);
        }

        [Fact]
        public void UniqueIdReadStoresTheFactoryPage()
        {
            // Step 1 reads the unique ID; the expected value is every OTP byte from offset 128 on.
            _algo.PreRegionOperations[1].Run();

            Assert.Equal(_api.Chip.Otp.Skip(128).ToArray(), _algo.Parameters.UniqueId);
        }

        [Fact]
        public void UnlockClearsProtectionBitsAndKeepsBit7()
        {
            // 0xBC is 1011 1100: bits 5, 4, 3 and 2 are set along with bit 7, and only bit 7 may
            // survive the unlock, giving 0x80.
            _api.Chip.Registers[1] = 0xBC;

            _algo.PreRegionOperations[2].Run();

            Assert.Equal(0x80, _api.Chip.Registers[1]);
        }

        [Fact]
        public void ModeChangeEntersOctalModeAndReturnsToSpi()
        {
            // Step 3 of the pre-region list enters octal mode, and step 0 of the post-region list
            // returns the chip to SPI.
            _algo.PreRegionOperations[3].Run();
            Assert.True(_api.Chip.OctalMode);

            _algo.PostRegionOperations[0].Run();
            Assert.False(_api.Chip.OctalMode);
        }

        [Fact]
        public void ControlRegisterIsWrittenForUploadCheckedForDownloadAndOnlyReadForProgram()
        {
            // The cast reaches the field that picks the drive strength; Ohms40 is expected to show
            // as 0x04 in register 5.
            var step = (AlgoAtxpControlRegister)_algo.PostRegionOperations[1];
            step.pinStrengthRegister = AlgoAtxpControlRegister.IoDriveSelect.Ohms40;

            // ReadOnlyUpload writes the value. Program only reads, so a planted 0x01 survives.
            // ReadOnlyDownload compares and throws with both values in hex.
            _algo.Parameters.JobOperation = JobOperation.ReadOnlyUpload;
            step.Run();
            Assert.Equal(0x04, _api.Chip.Registers[5]);

            _api.Chip.Registers[5] = 0x01;
            _algo.Parameters.JobOperation = JobOperation.Program;
            step.Run();
            Assert.Equal(0x01, _api.Chip.Registers[5]);

            _algo.Parameters.JobOperation = JobOperation.ReadOnlyDownload;
            var mismatch = Assert.Throws<ViperException>(() => step.Run());
            Assert.Contains("Expected: 04 Actual: 01", mismatch.Message);

            // 0x84 differs from the expected 0x04 only in bit 7, and the step must still pass.
            _api.Chip.Registers[5] = 0x84;
            step.Run();
        }

        [Fact]
        public void EraseLeavesTheWholeFlashBlank()
        {
            // Dirty bytes at index 0 and at 0x3FFFFF must both read 0xFF after the erase.
            _api.Chip.Flash[0] = 0x00;
            _api.Chip.Flash[0x3FFFFF] = 0x12;

            _algo.EraseOperation.Run();

            Assert.All(_api.Chip.Flash, b => Assert.Equal(0xFF, b));
        }

        [Fact]
        public void AfterPowerDownEveryCommandFails()
        {
            // Octal mode is entered first so the test can see that power-down leaves it.
            _algo.PreRegionOperations[3].Run();
            _algo.PowerDown.Run();

            Assert.False(_api.Chip.OctalMode);
            // Both the ID check and the erase throw once the chip is off, and the message names
            // the unpowered state.
            var error = Assert.Throws<ViperException>(() => _algo.PreRegionOperations[0].Run());
            Assert.Contains("not powered", error.Message);
            Assert.Throws<ViperException>(() => _algo.EraseOperation.Run());
        }

        [Fact]
        public void ClearStatusRegisterWritesAndChecksTheClearValue()
        {
            // ClearStatusRegister is built straight from the API and the settings, outside
            // AlgoAtxp; register 1 must end at 0x00.
            new ClearStatusRegister(_api, Settings()).Run();

            Assert.Equal(0x00, _api.Chip.Registers[1]);
        }

        [Fact]
        public void StatusRegisterRunFollowsTheJobOperation()
        {
            var settings = Settings();
            var register = new StatusRegister(_api, settings) { StatusReg = 0x1C };

            // An erase-program-verify job writes StatusReg. VerifyAll only compares, so 0x04 on
            // the chip against 0x1C throws. ReadUniqueId reads register 1 into StatusReg, after
            // which the same VerifyAll check passes.
            settings.JobOperation = JobOperation.EraseAllProgramAllVerifyAll;
            register.Run();
            Assert.Equal(0x1C, _api.Chip.Registers[1]);

            _api.Chip.Registers[1] = 0x04;
            settings.JobOperation = JobOperation.VerifyAll;
            Assert.Throws<ViperException>(() => register.Run());

            settings.JobOperation = JobOperation.ReadUniqueId;
            register.Run();
            Assert.Equal(0x04, register.StatusReg);
            settings.JobOperation = JobOperation.VerifyAll;
            register.Run();
        }

        [Fact]
        public void ReadUniqueIdReturns16BytesOfTheChipId()
        {
            var settings = Settings();

            // UniqueId must hold just the 16 bytes from OTP offset 128.
            new ReadUniqueId(_api, settings).Run();

            Assert.Equal(_api.Chip.Otp.Skip(128).Take(16).ToArray(), settings.UniqueId);
        }

        [Fact]
        public void RpmcSetupSetsTheGivenRootKeyWithoutLoggingItAndPassesAgainOnceItIsSet()
        {
            var settings = Settings();
            var setup = new RpmcSetup(_api, settings);
            // With no root key set, the RPMC setup must throw.
            Assert.Throws<ViperException>(() => setup.Run());

            // This is a 32-byte key. Because * binds before ^, byte i is 0xA0 ^ (i * 13) cut to a
            // byte; for example, byte 1 is 0xA0 ^ 13 = 0xAD.
            settings.RpmcRootKey = Enumerable.Range(0, 32).Select(i => (byte)(0xA0 ^ i * 13)).ToArray();
            // The stub logger writes to the console, so the console is captured for the run and
            // restored in finally even if Run throws.
            var log = new StringWriter();
            var console = Console.Out;
            Console.SetOut(log);
            try
            {
                setup.Run();
            }
            finally
            {
                Console.SetOut(console);
            }
            // Slot 0 must hold the root key and an HMAC key must exist; the captured log must
            // contain neither key's first 8 bytes in CreateStringFromBuffer's text form.
            Assert.Equal(settings.RpmcRootKey, _api.Chip.RootKeys[0]);
            Assert.NotNull(_api.Chip.HmacKeys[0]);
            Assert.DoesNotContain(_api.CreateStringFromBuffer("", settings.RpmcRootKey.Take(8).ToArray()), log.ToString());
            Assert.DoesNotContain(_api.CreateStringFromBuffer("", _api.Chip.HmacKeys[0].Take(8).ToArray()), log.ToString());

            // A second run, with the key already set, must not throw.
            setup.Run();
        }
    }
}
