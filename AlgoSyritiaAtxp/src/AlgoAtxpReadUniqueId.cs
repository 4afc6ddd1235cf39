/*
 * Reads the device's unique ID from OTP in one QSPI read and stores it in the shared algorithm
 * settings for later steps. Run issues the read and rejects a failed response or any length other
 * than 128 bytes. Only then does it assign the bytes to UniqueId, so a failed run leaves the
 * previous value in place.
 */
using System;
using System.Collections.ObjectModel;
using AlgoApi;
using AlgoFoundation;
using DataIO.Logger;
using DataIO.Viper.DriverInterface.Driver;
using ViperExceptions;

namespace AlgoSyritiaAtxp
{
	[Serializable]
	public class AlgoAtxpReadUniqueId : IRun
	{
        protected static readonly DAIOLogger Logger = DAIOLogManager.GetCurrentClassLogger();
	    private AlgoFpgaApiv04 _apiV04;
		private AlgoAtxpAlgorithmSettings _parms;

		private bool _enabled = true;

		public AlgoAtxpReadUniqueId(AlgoFpgaApiv04 apiV04, AlgoAtxpAlgorithmSettings parms)
		{
			_apiV04 = apiV04;
			_parms = parms;
            Enabled = true;
		}

		public void Run()
		{
		    // Instruction 0x77 goes in the second argument, the slot the unlock step labels
		    // commandInstruction.
		    SQspiCommandParameters readParams = new SQspiCommandParameters("Read ID in OTP", 0x77, 1, 1, 1, 4, 0, 8);
		    // Asks for one transfer of 0x80 bytes at address 0x80, in the address, transferCount,
		    // transferLength order labelled in the unlock step; the bytes come back through data.
		    var response = _apiV04.ReadDataFifo(readParams, 0x80, 0x1, 0x80, out byte[] data);
            if (response.Fail)
		        throw new ViperException(AlgoErrors.DeviceUniqueIdReadFailure, "Device Read Unique ID from OTP Error !!! ");
		    // 0x80 is 128, the count named in the message.
		    if (data.Length != 0x80)
		        throw new ViperException(AlgoErrors.DeviceUniqueIdReadFailure, $"Device Read Unique ID from OTP Error - unexpected unique ID length from device - !!! - Expected: 128 Actual: {data.Length}");
		    _parms.UniqueId = data;
		}

		public Boolean Optional { get { return (false); } }
		public Boolean Enabled { get { return (_enabled); } set { _enabled = value; } }
		public string Name { get { return ("Device Initialization, Read Device Configuration Information"); } }
		public Boolean ModifiesDevice { get { return (false); } }
		public Boolean RunSerial { get { return (false); } }
		/// <summary>
		/// The remaining members are inert: both checks report false and the data and string hooks
		/// return null.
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
			return null;
		}
		public string Put(string cmd)
		{
			return null;
		}
	}
}
