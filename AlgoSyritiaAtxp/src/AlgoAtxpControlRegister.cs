/*
 * Writes, checks or reports the I/O pin strength control register depending on the job. The
 * strength comes from the configurable pinStrengthRegister property, and the branch from
 * Parameters.JobOperation, which ConstructOperationQueue sets before queuing this step last. On
 * ReadOnlyUpload it writes the value and reads it back, on ReadOnlyDownload it only reads back and
 * compares, and on Program it only reads and logs. A failed response, a wrong reply length or a
 * mismatch throws AlgoMicroFailed.
 */
namespace AlgoSyritiaAtxp
{
    using System.ComponentModel;
    using AlgoApi;
    using AlgoFoundation;
    using DataIO.Logger;
    using DataIO.Viper.DriverBase.Driver;
    using DataIO.Viper.DriverInterface.Driver;
    using System.Collections.ObjectModel;
    using ViperExceptions;

    [System.Serializable]
    public class AlgoAtxpControlRegister : IRun
    {
        /// <summary>
        /// Each member's value is the byte written to the register; the largest, 0x04, still fits
        /// the three bits that verifyRegister compares.
        /// </summary>
        public enum IoDriveSelect
        {
            [Description("0x00 = 50 Ohms (Default)")]
            Ohms50 = 0x00,
            [Description("0x01 = 33 Ohms")]
            Ohms33 = 0x01,
            [Description("0x02 = 66 Ohms")]
            Ohms66 = 0x02,
            [Description("0x03 = 100 Ohms")]
            Ohms100 = 0x03,
            [Description("0x04 = 40 Ohms")]
            Ohms40 = 0x04
        };

        #region fields
        private AlgoFpgaApiv04 _apiV04;
        private AlgoAtxpAlgorithmSettings _parms;
        #endregion

        #region Constructors

        public AlgoAtxpControlRegister(
            AlgoFpgaApiv04 apiV04,
            AlgoAtxpAlgorithmSettings algoParameter)
        {
            this._apiV04 = apiV04;
            this._parms = algoParameter;
            // Ohms50 (0x00) stays in effect until the user configures another value.
            this.pinStrengthRegister = IoDriveSelect.Ohms50;
            this.Enabled = true;
        }

        #endregion

        #region properties
        /// <summary>
        /// Optional is true here, unlike AlgoAtxpChangeMode, AlgoAtxpErase and AlgoAtxpIdCheck,
        /// which return false.
        /// </summary>
        public bool Optional { get { return (true); } }
        public string Name
        {
            get
            {
                return ("Device Register Setup");
            }
        }

        public bool ModifiesDevice { get { return (true); } }
        public bool RunSerial { get { return (false); } }

        public bool Enabled { get; set; }

        /// <summary>
        /// Read by Run when it executes, so the value configured at that moment is the one written
        /// or checked.
        /// </summary>
        [Configurable("I/O Pin Strength Control Register",
            ConfigurationAccess.UserNotSpecGroup,
            "See Notes for more info...",
            ConfigurationPresentation.Default)]
        public IoDriveSelect pinStrengthRegister { get; set; }
        #endregion
        #region Logging

        protected static readonly DAIOLogger Logger = DAIOLogManager.GetCurrentClassLogger();

        #endregion

        #region public methods

        public void Run()
        {

            // Any JobOperation other than these three leaves the register untouched and returns
            // without error.
            switch (this._parms.JobOperation)
            {
                case JobOperation.ReadOnlyUpload:
                    // Write I/O Strength Control Register
                    SQspiCommandParameters writeIoDriveSelectCommand = new SQspiCommandParameters("Write I/O Pin Strength Control Register", 0x71, 1, 1, 1, 1, 0, 0, 5, 6, 0xFE, 0x00, 0xFF);

                    // Writes one byte, the enum value, to MemoryAddress.IOPinStrength; a failed
                    // response throws with its ResponseValue before any read-back.
                    spiApiResponse writeIoStrengthResponse = _apiV04.WriteCmdFifoData(writeIoDriveSelectCommand, ((uint)MemoryAddress.IOPinStrength), new byte[] {((byte)this.pinStrengthRegister)}, true, true);

                    if (writeIoStrengthResponse.Fail)
                    {
                        throw new ViperException(ErrorCodes.AlgoMicroFailed, string.Format("Write I/O Pin Strength Control Register Error - !!! - Value: {0}", writeIoStrengthResponse.ResponseValue));
                    }

                    // Verify value matches spec from UI
                    verifyRegister();

                    break;
                case JobOperation.ReadOnlyDownload:
                    // Verify value matches spec from UI
                    verifyRegister();

                    break;
                case JobOperation.Program:
                    // Uses the same read command and the same failure and length checks as
                    // verifyRegister, but logs the raw byte instead of comparing it with the
                    // configured value.
                    SQspiCommandParameters readIoDriveSelectCommand = new SQspiCommandParameters("Read I/O Pin Strength Control Register", 0x65, 1, 1, 1, 1, 0, 8);

                    byte[] readIoStrengthData;
                    spiApiResponse readIoStrengthResponse = _apiV04.ReadDataFifo(readIoDriveSelectCommand, ((uint)MemoryAddress.IOPinStrength), 1, 1, out readIoStrengthData);

                    if (readIoStrengthResponse.Fail)
                    {
                        throw new ViperException(ErrorCodes.AlgoMicroFailed, string.Format("Read I/O Pin Strength Control Register Error - !!! - Value: {0}", readIoStrengthResponse.ResponseValue));
                    }
                    else if (readIoStrengthData.Length != 1)
                    {
                        throw new ViperException(ErrorCodes.AlgoMicroFailed, string.Format("Read I/O Pin Strength Control Register Error - !!! - Unexpected length - Expected: {0} Actual: {1}", 1, readIoStrengthData.Length));
                    }

                    // Logs the whole byte as two hex digits, upper bits included.
                    Logger.Info(string.Format("Read - I/O Pin Strength Control Register: 0x{0:X2}", readIoStrengthData[0]));

                    break;

            }
        }

        /// <summary>
        /// Throws if the read fails, returns other than one byte, or its bits 2 to 0 differ from the
        /// configured strength.
        /// </summary>
        private void verifyRegister()
        {
            SQspiCommandParameters readIoDriveSelectCommand = new SQspiCommandParameters("Read I/O Pin Strength Control Register", 0x65, 1, 1, 1, 1, 0, 8);

            byte[] readIoStrengthData;
            spiApiResponse readIoStrengthResponse = _apiV04.ReadDataFifo(readIoDriveSelectCommand, ((uint)MemoryAddress.IOPinStrength), 1, 1, out readIoStrengthData);

            if (readIoStrengthResponse.Fail)
            {
                throw new ViperException(ErrorCodes.AlgoMicroFailed, string.Format("Read I/O Pin Strength Control Register Error - !!! - Value: {0}", readIoStrengthResponse.ResponseValue));
            }
            else if (readIoStrengthData.Length != 1)
            {
                throw new ViperException(ErrorCodes.AlgoMicroFailed, string.Format("Read I/O Pin Strength Control Register Error - !!! - Unexpected length - Expected: {0} Actual: {1}", 1, readIoStrengthData.Length));
            }
            else if ((readIoStrengthData[0] & 0x07) != ((byte)this.pinStrengthRegister))
            {
                throw new ViperException(ErrorCodes.AlgoMicroFailed, string.Format("Validate I/O Pin Strength Control Register Error - !!! - Expected: {0:X2} Actual: {1:X2}", ((byte)this.pinStrengthRegister), readIoStrengthData[0]));
            }
        }

        /// <summary>
        /// Fixed stubs: both checks return false and the data and string hooks return null.
        /// </summary>
        public bool Validate(Collection<DriverValidationError> errors)
        {
            return (false);
        }

        public virtual bool Test(Collection<DriverValidationError> errors)
        {
            return (false);
        }

        public byte[] GetData(byte[] dat)
        {
            return (null);
        }
        public byte[] PutData(byte[] dat)
        {
            return (null);
        }

        public string Get(string msg)
        {
            return (null);
        }
        public string Put(string cmd)
        {
            return (null);
        }

        #endregion

    }
}
