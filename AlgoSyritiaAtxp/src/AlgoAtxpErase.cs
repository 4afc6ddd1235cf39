/*
 * Erases the user flash as a run of 64 KiB sector erases from address 0 upward, waiting for each
 * erase to finish before issuing the next. The sector count comes from NumUserPages in the shared
 * settings, and a failed wait stops the loop with an exception that names the sector address.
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

    [System.Serializable]
    public class AlgoAtxpErase : IRun
    {
        #region fields

        private bool _enabled = true;
        private AlgoFpgaApiv04 _apiV04;
        private AlgoAtxpAlgorithmSettings _parms;
        #endregion

        #region Constructors

        public AlgoAtxpErase(
            AlgoFpgaApiv04 apiV04,
            AlgoAtxpAlgorithmSettings parms)
        {
            this._apiV04 = apiV04;
            this._parms = parms;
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
            // Erase to be done in 64k sectors
            uint offsetBytesParam = 1;
            // offsetBytesParam fills the three width arguments with 1.
            SQspiCommandParameters eraseCommand64K = new SQspiCommandParameters("Erase Command - 64K", 0xD8, offsetBytesParam, offsetBytesParam, offsetBytesParam, 4, 0, 0, 5, 6, 0xFE, 0x00, 0xFF);

            // One erase per 256 pages, which with 256-byte pages is 64 KiB: 0x4000 pages / 256
            // gives 64 sectors at 0x000000, 0x010000, up to 0x3F0000, covering 4 MiB; the integer
            // division drops any remainder below 256 pages.
            for (uint index = 0; index < (this._parms.NumUserPages / 256); index++)
            {
                // The 0x10000 passed twice to EraseDevice matches this 64 KiB stride.
                uint EraseAddress = index * 0x10000;
                _apiV04.EraseDevice(eraseCommand64K, 1, 0x10000, EraseAddress, 0x10000);

                // Waits for the erase just issued with a limit of 20000, so a failure stops at
                // that sector instead of after all of them.
                spiApiResponse status = this._apiV04.EndVerifyData(20000);
                if (status.Fail)
                {
                    throw new ViperException(ErrorCodes.ImproperPowerup, " " + status.ResponseString +
                            " at address 0x" + EraseAddress.ToString("X") + " - status 0x" + status.ResponseValue.ToString("X8") + " ");
                }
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
