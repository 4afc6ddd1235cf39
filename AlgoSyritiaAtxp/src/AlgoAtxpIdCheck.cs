/*
 * Reads the device ID and rejects the device unless it equals the expected ChipId byte for byte.
 * The number of bytes read is the ChipId length, and the ID is logged after a successful read but
 * before the comparisons, so a mismatch still leaves a record. A failed read or a wrong length
 * throws ImproperId, and differing bytes throw UnsupportedDevice. Init adds this step first to
 * PreRegionOperations.
 */
namespace AlgoSyritiaAtxp
{
    using System.Linq;
    using AlgoApi;
    using AlgoFoundation;
    using DataIO.Logger;
    using DataIO.Viper.DriverBase.Driver;
    using DataIO.Viper.DriverInterface.Driver;
    using System.Collections.ObjectModel;
    using ViperExceptions;

    public class AlgoAtxpIdCheck :IRun
    {
        #region fields


        //Parent
        private AlgoFpgaApiv04 _api;
        private AlgoAtxpAlgorithmSettings _parms;

        #endregion

        #region Constructors

        public AlgoAtxpIdCheck(AlgoFpgaApiv04 api, AlgoAtxpAlgorithmSettings parameters)
        {
            this._api = api;
            this._parms = parameters;
        }

        #endregion

        #region properties

        public bool Optional { get { return (false); } }
        public bool Enabled { get { return (this._enabled); } set { this._enabled = value; } }
        public string Name
        {
            get
            {
                return ("ID Check");
            }
        }

        public bool ModifiesDevice { get { return (false); } }
        public bool RunSerial { get { return (true); } }

        #endregion

        #region Logging

        protected static readonly DAIOLogger Logger = DAIOLogManager.GetCurrentClassLogger();

        #endregion

        #region private fiels

        /// <summary>
        /// Backs Enabled; a new instance starts enabled.
        /// </summary>
        private bool _enabled = true;

        #endregion

        #region public methods

        public void Run()
        {
            uint cmdByteCount = 1;
            SQspiCommandParameters idRead = new SQspiCommandParameters("Read ID", 0x9F, cmdByteCount, cmdByteCount, cmdByteCount, 0, 0, 0);

            byte[] expectedId = this._parms.ChipId;

            // Read the data back from the ID register
            byte[] idRegister;
            // Asks for exactly ChipId.Length bytes, 11 with the constructor's value; the length
            // check below still catches a shorter reply.
            spiApiResponse status = this._api.ReadDataFifo(idRead, 0, cmdByteCount, (uint)expectedId.Length, out idRegister);
            if (status.Fail)
            {
                throw new ViperException(ErrorCodes.ImproperId, ("Read ID Error - !!! - Response: " + status.ResponseString));
            }

            Logger.Info(this._api.CreateStringFromBuffer("Device ID: ", idRegister));

            if (idRegister.Length != expectedId.Length)
            {
                throw new ViperException(ErrorCodes.ImproperId, string.Format("Read ID Error - !!! - Invalid ID length - Expected: {0} Actual: {1}", expectedId.Length, idRegister.Length));
            }

            // SequenceEqual compares position by position, so the right bytes in another order
            // still fail.
            if (!expectedId.SequenceEqual(idRegister))
            {
                throw new ViperException(ErrorCodes.UnsupportedDevice, ("Check ID Error - !!! - ID does not match - Expected: " + this._api.CreateStringFromBuffer("", this._parms.ChipId) + " Actual: " + this._api.CreateStringFromBuffer("", idRegister)));
            }
        }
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
