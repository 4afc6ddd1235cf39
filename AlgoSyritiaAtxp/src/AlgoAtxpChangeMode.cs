/*
 * Switches the device between the two SelectMode modes by sending a command with only an opcode,
 * then reads one byte from status/control register 2. Init builds one instance for opiMode in the
 * pre-region list and one for spiMode in the post-region list, both sharing the algorithm's API
 * and settings.
 */
namespace AlgoSyritiaAtxp
{
    using AlgoApi;
    using AlgoFoundation;
    using DataIO.Logger;
    using DataIO.Viper.DriverBase.Driver;
    using DataIO.Viper.DriverInterface.Driver;
    using System.Collections.ObjectModel;
    using ViperExceptions;

    // This Operation MODIFIES the device.
    [System.Serializable]
    public class AlgoAtxpChangeMode : IRun
    {
        #region fields

        private bool _enabled = true;
        private AlgoFpgaApiv04 _apiV04;
        private AlgoAtxpAlgorithmSettings _parms;
        /// <summary>
        /// Fixed at construction; Run picks its branch from it and does nothing if it holds neither
        /// enum value.
        /// </summary>
        private SelectMode _modeToChangeTo;
        #endregion

        #region Constructors

        public AlgoAtxpChangeMode(
            AlgoFpgaApiv04 apiV04,
            AlgoAtxpAlgorithmSettings parms,
            SelectMode modeToChangeTo)
        {
            this._apiV04 = apiV04;
            this._parms = parms;
            this._modeToChangeTo = modeToChangeTo;
        }

        #endregion

        #region properties

        public bool Optional { get { return (false); } }
        public bool Enabled { get { return (this._enabled); } set { this._enabled = value; } }
        public string Name
        {
            get
            {
                return ("Device Initialization, Read Device Configuration Information");
            }
        }

        public bool ModifiesDevice { get { return (true); } }
        public bool RunSerial { get { return (false); } }

        #endregion
        #region Logging

        protected static readonly DAIOLogger Logger = DAIOLogManager.GetCurrentClassLogger();

        #endregion

        #region public methods

        public void Run()
        {
            if (this._modeToChangeTo == SelectMode.opiMode)
            {
                // Sent with address 0 and no payload; its width values 1, 1, 1 match the flash
                // commands in Init, while the read-back below uses 8, 8, 8.
                SQspiCommandParameters enterOpiModeCommand = new SQspiCommandParameters("Enter Octal Mode", 0xE8, 1, 1, 1, 0, 0, 0, 5, 6, 0xFE, 0x00, 0xFF);

                // A failed write throws UnexpectedFailure at once, before the read-back, with no
                // retry.
                if (_apiV04.WriteCmdFifoData(enterOpiModeCommand, 0, new byte[] { }, true, false).Fail)
                {
                    throw new ViperException(ErrorCodes.UnexpectedFailure, "Change Device Mode Error - !!! - Device was unable to change to OPI mode");
                }

                // Read back the Status/Control Register
                SQspiCommandParameters readStatusControlRegisterCommand = new SQspiCommandParameters("Read Status/Control Register 2", 0x65, 8, 8, 8, 1, 0, 4);

                byte[] opiValue;
                _apiV04.ReadDataFifo(readStatusControlRegisterCommand, ((uint)MemoryAddress.StatusControlRegister2), 1, 1, out opiValue);
            }
            else if (this._modeToChangeTo == SelectMode.spiMode)
            {
                // Mirrors the opi branch with the widths swapped: the enter command uses 8, 8, 8
                // and the read-back 1, 1, 1.
                SQspiCommandParameters enterSpiModeCommand = new SQspiCommandParameters("Enter SPI Mode", 0xFF, 8, 8, 8, 0, 0, 0, 5, 6, 0xFE, 0x00, 0xFF);

                if (_apiV04.WriteCmdFifoData(enterSpiModeCommand, 0, new byte[] { }, true, false).Fail)
                {
                    throw new ViperException(ErrorCodes.UnexpectedFailure, "Change Device Mode Error - !!! - Device was unable to change to SPI mode");
                }

                // Read back the Status/Control Register
                SQspiCommandParameters readStatusControlRegisterCommand = new SQspiCommandParameters("Read Status/Control Register 2", 0x65, 1, 1, 1, 1, 0, 8);

                byte[] opiValue;
                _apiV04.ReadDataFifo(readStatusControlRegisterCommand, ((uint)MemoryAddress.StatusControlRegister2), 1, 1, out opiValue);
            }
        }

        /// <summary>
        /// The remaining IRun members return fixed values: both checks return false and the data
        /// and string hooks return null.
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

        /// <summary>
        /// Run compares against these members; opiMode is 1 and spiMode 0.
        /// </summary>
        public enum SelectMode
        {
            opiMode = 0x01,
            spiMode = 0x00
        };

        #endregion

    }
}
