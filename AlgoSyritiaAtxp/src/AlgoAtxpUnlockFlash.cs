/*
 * Clears the flash's global write protection and checks that it took effect. Run reads
 * Status/Control Register 1 and keeps only bit 7. It writes that masked byte with the Global
 * Unprotect command, then reads the register again and requires it to equal the masked byte. Each
 * step throws a ViperException on a failed response or on a register read that does not return
 * exactly one byte, so no later step runs after a bad read.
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
	public class AlgoAtxpUnlockFlash : IRun
	{
        protected static readonly DAIOLogger Logger = DAIOLogManager.GetCurrentClassLogger();
	    private AlgoFpgaApiv04 _apiV04;
		private AlgoAtxpAlgorithmSettings _parms;

		private bool _enabled = true;

		public AlgoAtxpUnlockFlash(AlgoFpgaApiv04 apiV04, AlgoAtxpAlgorithmSettings parms)
		{
			_apiV04 = apiV04;
			_parms = parms;
		}

		public void Run()
		{
			// This first read decides both what is written and what the final check expects.
			SQspiCommandParameters cmdParams = new SQspiCommandParameters("Read Status/Control Register 1", 
                                                                (uint)SpiJEDEC.ReadStatusRegister, // commandInstruction
                                                                1,			        // addressBytesPerTransfer
                                                                1,                  // dataTransferCount
                                                                1,                  // commandWidth
                                                                0,                  // addressWidth
                                                                0,                  // dataWidth
                                                                0);                 // dataDdrFlags

		    // One transfer of one byte from address 0; the byte comes back through data.
		    var response = _apiV04.ReadDataFifo(cmdParams, 
                                0,                              // address
                                1,                              // transferCount
                                1,                              // transferLength
                                out var data);                  // bytes
            if (response.Fail) throw new ViperException(AlgoErrors.AtxpUlbockReadStatusFailure, "Error Reading Status/Control Register 1 - !!! Response: " + response.ResponseString);
		    if (data.Length != 1) throw new ViperException(AlgoErrors.AtxpUlbockReadStatusFailure, $"Error Reading Status/Control Register 1 - Length mismatch - !!! - Expected: 1 Actual: {data.Length}");
            // Masks the register to bit 7, which the inline comment ties to the lock state; e.g. a
            // read of 0xBC gives 0x80 and a read of 0x3C gives 0x00.
            var bStatReg1 = data[0] & 0x80;                 // check status bit7 to see if locked
		    // A fresh one-byte buffer holds the masked value as the payload of the unprotect
		    // write, replacing the array just read.
		    data = new byte[1];
		    data[0] = (byte)bStatReg1;

                                            // setup command parameters for first write
    		cmdParams = new SQspiCommandParameters("Global Unprotect",       // description 
                                        0x71,   // command 
                                        1,      // address byte 
                                        1,      // command width
                                        1,      // address width
                                        1,      // data width
                                        0,      // non wr struct
                                        0,      // ddr flags
                                        0x05,   // unlock code
                                        0x06,   // unlock code
                                        0xFE,
                                        0x00,
                                        0xFF);

            // Sends the Global Unprotect command built above, with the fixed bytes listed in its
            // constructor, followed by the one masked byte, as a single transfer with both write
            // flags set.
            response = _apiV04.WriteCmdFifoData(cmdParams,
                                        1,                          // transferCount... num of transfers [not slices or pages]
                                        data,                       // data transfer bytes
                                        true,                       // wr ena
                                        true);                      // wr done
            if (response.Fail) throw new ViperException(AlgoErrors.AtxpUlbockReadStatusFailure, "Global Unprotect Error - !!! Response: " + response.ResponseString);

            // Rebuilds the read parameters, because cmdParams was replaced for the write, and
            // reads the register a second time the same way as the first.
            cmdParams = new SQspiCommandParameters("Read Status/Control Register 1", 
                                                    (uint)SpiJEDEC.ReadStatusRegister, // commandInstruction
                                                    1,			        // addressBytesPerTransfer
                                                    1,                  // dataTransferCount
                                                    1,                  // commandWidth
                                                    0,                  // addressWidth
                                                    0,                  // dataWidth
                                                    0);                 // dataDdrFlags

            response = _apiV04.ReadDataFifo(cmdParams,
                                                0,                      // address
                                                1,                      // transferCount     
                                                1,                      // transferLength
                                                out data);                     // byte read
            if (response.Fail) throw new ViperException(AlgoErrors.AtxpUlbockReadStatusFailure, "Error Reading Status/Control Register 1 - !!! Response: " + response.ResponseString);

		    if (data.Length != 1) throw new ViperException(AlgoErrors.AtxpUlbockReadStatusFailure, $"Error Reading Status/Control Register 1 - Length mismatch - !!! - Expected: 1 Actual: {data.Length}");
            // The whole byte must equal the masked value, so every bit other than bit 7 has to
            // read back as zero; continuing the example, a first read of 0xBC means 0x80 is
            // required now, and a readback of 0x82 throws with both values in hex.
            if (data[0] != bStatReg1) throw new ViperException(AlgoErrors.AtxpUnlockError, $"Global Unprotect Error - !!! Expected: {bStatReg1:X2} Actual: {data[0]:X2}");
		}

		public Boolean Optional { get { return (false); } }
		public Boolean Enabled { get { return (_enabled); } set { _enabled = value; } }
		public string Name { get { return ("Device Initialization, Read Device Configuration Information"); } }
		/// <summary>
		/// Reports that this step changes the device, unlike the unique ID read.
		/// </summary>
		public Boolean ModifiesDevice { get { return (true); } }
		public Boolean RunSerial { get { return (false); } }
		/// <summary>
		/// As in the other steps, validation, test and the data and string hooks are inert.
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
