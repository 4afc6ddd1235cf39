/*
 * Sets up the device's RPMC key state over the command FIFO, using HMAC-SHA256 signatures computed
 * with HMACSHA256. Run resets the command interface, reads status, then writes a buffer containing
 * the counter address, the 32-byte root key and 28 bytes of an HMAC signature. It reads status
 * again: 0x06 throws, 0x02 and 0x80 are logged, and any other value passes silently. It then calls
 * UpdateHmac, which derives a second key from the root key, signs a message keyed by it, writes
 * the result, waits 100 ms and requires a status of 0x80. Both writes use the WriteKey command and
 * both status reads use ReadStatus.
 */
using System;
using DataIO.Viper.DriverInterface.Driver;
using DataIO.Logger;
using System.Collections.ObjectModel;
using ViperExceptions;
using AlgoFoundation;
using AlgoApi;

namespace DorvaTix.StdOperations
{
  [Serializable]
  public class RpmcSetup : IRun
  {
    protected static readonly DAIOLogger Logger = DAIOLogManager.GetCurrentClassLogger();

    private AlgoFpgaApiv04 _api;
    private StdSpiAlgorithmSettings _parms;

    /// <summary>
    /// Built once in the constructor and used for both FIFO writes: the root-key write at address 0
    /// and the HMAC update at the commandType address.
    /// </summary>
    private SQspiCommandParameters WriteKey;
    private SQspiCommandParameters ReadStatus;

    #region IRun Memeber
    public bool Optional { get { return false; } }

    /// <summary>
    /// Backing field that starts true; the constructor sets it true again.
    /// </summary>
    bool _enabled = true;
    public bool Enabled { get { return _enabled; } set { _enabled = value; } }

    public string Name { get { return "RPMC Setup"; } }

    public bool ModifiesDevice { get { return false; } }

    public bool RunSerial { get { return false; } }

    public RpmcSetup(AlgoFpgaApiv04 api, StdSpiAlgorithmSettings parameters)
    {
      _api = api;
      _parms = parameters;
      Enabled = true;

      //(UInt32 cmdCode, UInt32 addrBytes, UInt32 dummyCycles, UInt32 modeBits, UInt32 dataBytes, UInt32 serial, UInt32 continuous)
      WriteKey = new SQspiCommandParameters("RPMC Write", 0x9B, 0x01, 0x01, 0x01, 0x01, 0x00, 0x00);
      ReadStatus = new SQspiCommandParameters("RPMC Read Status", 0x96, 0x01, 0x01, 0x01, 0x01, 0x00, 0x00);
    }

    public void Run()
    {
      // The command interface is reset before the first status read, so that read starts from a
      // fresh interface.
      _api.ResetCommandInterface();
      byte[] statusData; // declare byte array to store read data
      _api.ReadDataFifo(ReadStatus, 0x00, 0x01, 0x31, out statusData);
      Logger.Info(_api.CreateStringFromBuffer("Status Data: ", statusData));

      UInt32 address = 0x00;
      byte counterAddress = 0x00;
      // The 32-byte root key comes from the settings; it is secret, so it is never logged.
      byte[] rootKey = _parms.RpmcRootKey;
      if (rootKey == null)
      {
        throw new ViperException(ErrorCodes.UnableToSetKey, " No RPMC Root Key is set ");
      }

      //Calculate HMAC-SHA256
      byte[] hmacMessage = new byte[4];
      hmacMessage[0] = 0x9B;
      // Only the low 8 bits of address go into the message; the fourth byte stays 0, so with both
      // values at zero the message is 0x9B, 0x00, 0x00, 0x00.
      hmacMessage[1] = (byte)(address);
      hmacMessage[2] = counterAddress;

      Logger.Info(_api.CreateStringFromBuffer(" hmacMessage: ", hmacMessage));

      byte[] hmacSignature = this.CreateToken(hmacMessage, rootKey);
      Logger.Info(_api.CreateStringFromBuffer("HMAC-SHA256 Signature: ", hmacSignature));

      // goes in MAC
      byte[] Mac = new byte[28];
      // The signature from CreateToken is always 32 bytes; its first 4 bytes are dropped and bytes
      // 4 to 31 become the 28-byte MAC.
      for (byte i = 0; i < 28; i++)
      {
        Mac[i] = hmacSignature[i + 4];
      }

      // Layout: index 0 holds the counter address, index 1 stays zero, indexes 2 to 33 hold the
      // root key and indexes 34 to 61 hold the MAC. The root key must have at least 32 bytes, and
      // only the first 32 are copied.
      byte[] writeBuffer = new byte[62];
      writeBuffer[0] = counterAddress;
      for (byte i = 0; i < 32; i++)
      {
        writeBuffer[i + 2] = rootKey[i];
      }
      for (byte i = 0; i < 28; i++)
      {
        writeBuffer[i + 34] = Mac[i];
      }

      //data 1byte(counter Address) + 32byte(write data) + 28byte(hmac signature) = 61byte
      Logger.Info("Writing Data - Set Key");
      _api.WriteCmdFifoData(WriteKey, address, writeBuffer, false, false);

      _api.ReadDataFifo(ReadStatus, address, 0x01, 0x31, out statusData);
      Logger.Info(_api.CreateStringFromBuffer("Status Data: ", statusData));
      // Only the first status byte is inspected. A status other than 0x06, 0x02 or 0x80 neither
      // throws nor logs a result, and Run goes on to UpdateHmac.
      if (statusData[0] == 0x06)
      {
        throw new ViperException(ErrorCodes.UnableToSetKey, string.Format(" Failed to write the Root Key - Status:0x{0:X2} ", statusData[0]));
      }
      else if (statusData[0] == 0x02)
      {
        Logger.Info(_api.CreateStringFromBuffer(" Root Key is already set - Status:0x{0:X2} ", statusData));
      }
      else if (statusData[0] == 0x80)
      {
        Logger.Info(_api.CreateStringFromBuffer(" Passed to set new Root Key - Status:0x{0:X2} ", statusData));
      }

      //Write commands
      UpdateHmac(rootKey, 0x01, counterAddress);
    }

    /// <summary>
    /// Any key length is accepted; HMACSHA256 always returns 32 bytes, and the using block disposes
    /// the hasher after the single hash.
    /// </summary>
    private byte[] CreateToken(byte[] message, byte[] keyByte)
    {
      using (var hmacsha256 = new System.Security.Cryptography.HMACSHA256(keyByte))
      {
        return hmacsha256.ComputeHash(message);
      }
    }
    void UpdateHmac(byte[] rootKey, byte commandType, byte counterAddress)
    {
      // Layout: index 0 holds the counter address, index 1 stays zero, indexes 2 to 5 hold the
      // four message bytes and indexes 6 to 37 hold the 32-byte second signature.
      byte[] writeBuffer = new byte[38];
      writeBuffer[0] = counterAddress;

      //Generate  HMAC_key1
      byte[] hmacMessage1 = { 0x12, 0x34, 0x56, 0x78 };
      Logger.Info(_api.CreateStringFromBuffer(" hmacMessage1: ", hmacMessage1));
      // Keyed by the root key, this signature becomes the key for the second HMAC rather than
      // being written to the device.
      byte[] hmacSignature1 = this.CreateToken(hmacMessage1, rootKey);

      //Generate HMAC_ver2 using HMAC_key1
      byte[] hmacMessage2 = { 0x9B, commandType, counterAddress, 0x00, 0x12, 0x34, 0x56, 0x78 };
      Logger.Info(_api.CreateStringFromBuffer(" hmacMessage2: ", hmacMessage2));
      byte[] hmacSignature2 = this.CreateToken(hmacMessage2, hmacSignature1);  //HMAC_ver3
      Logger.Info(_api.CreateStringFromBuffer("HMAC-SHA256 Signature2: ", hmacSignature2));


      for (byte i = 0; i < 4; i++)
      {
        writeBuffer[i + 2] = hmacMessage1[i];
      }
      for (byte i = 0; i < 32; i++)
      {
        writeBuffer[i + 6] = hmacSignature2[i];
      }

      //data 1Byte(counter Address) + 4byte(Timestamp) + 32byte(HMT_ver3)
      Logger.Info(_api.CreateStringFromBuffer("Writing Data - Update HMAC Register: ", writeBuffer));
      // Sent to the commandType address, not the address 0 used for the root-key write.
      _api.WriteCmdFifoData(WriteKey, commandType, writeBuffer, false, false);
      System.Threading.Thread.Sleep(100); //without system.threading.thread.sleep, writing HMT_ver4 causes error.
      byte[] statusData; // declare byte array to store read data
      _api.ReadDataFifo(ReadStatus, commandType, 0x01, 0x31, out statusData);
      Logger.Info(_api.CreateStringFromBuffer("Status Data: ", statusData));
      // Unlike Run's check, anything other than 0x80 fails here, including 0x02.
      if (statusData[0] != 0x80)
      {
        throw new ViperException(ErrorCodes.UnableToSetKey, string.Format(" Failed to set HMAC - Status:0x{0:X2} ", statusData[0]));
      }
    }
    #endregion
    #region IDriverValidate Members
    public bool Validate(System.Collections.ObjectModel.Collection<DriverValidationError> errors)
    {
      return false;
    }

    public virtual bool Test(System.Collections.ObjectModel.Collection<DataIO.Viper.DriverInterface.Driver.DriverValidationError> errors)
    {
      return false;
    }

    #endregion

    #region IDriverDataDialog Members

    public byte[] GetData(byte[] dat)
    {
      return null;
    }

    public byte[] PutData(byte[] dat)
    {
      return null;
    }

    public string Get(string msg)
    {
      return null;
    }

    public string Put(string cmd)
    {
      return null;
    }

    #endregion
  }
}
