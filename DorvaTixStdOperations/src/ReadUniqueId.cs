/*
 * Reads the device's unique ID with a fixed command sequence and stores it in the shared algorithm
 * settings. Run logs the returned bytes, throws UnableToReadUniqueId when the read fails or
 * returns anything other than 16 bytes, and otherwise copies the bytes into _parms.UniqueId. The
 * validation and data-dialog members return false or null.
 */
using System;
using System.Linq;
using DataIO.Viper.DriverInterface.Driver;
using DataIO.Logger;
using System.Collections.ObjectModel;
using ViperExceptions;
using AlgoFoundation;

namespace DorvaTix.StdOperations
{
  [Serializable]
  public class ReadUniqueId : IRun
  {
    protected static readonly DAIOLogger Logger = DAIOLogManager.GetCurrentClassLogger();

    private AlgoApi.IAlgoApi _api;
    private StdSpiAlgorithmSettings _parms;

    #region IRun Memeber
    public bool Optional { get { return true; } }

    public string Name { get { return "Read Unique ID"; } }

    public bool ModifiesDevice { get { return true; } }

    public bool RunSerial { get { return false; } }

    public bool Enabled { get; set; }

    public ReadUniqueId(AlgoApi.IAlgoApi api, StdSpiAlgorithmSettings parms)
    {
      _api = api;
      _parms = parms;
      Enabled = true;
    }

    public void Run()
    {
      // The command bytes are sent exactly as listed; nothing here computes or changes them.
      byte[] command = { 0x4B, 0x00, 0x00, 0x00, 0xFF };
      AlgoApi.apiResponseDetails responseDetails = _api.ReadSpecialMemory(command, 0x10, 4, 8, 1);

      // The response is logged before its status is checked, so the bytes from a failed read also
      // appear in the log.
      Logger.Info(_api.CreateStringFromBuffer("Unique ID from device: ", responseDetails.ResponseData));

      if (responseDetails.Status != AlgoApi.spiApiResponseStatus.Pass)
      {
        throw new ViperException(ErrorCodes.UnableToReadUniqueId, "Read Unique ID Error !!! ");
      }
      // The length must be exactly 16; a response of 8 bytes, for example, throws with "- 8" in
      // the message.
      if (responseDetails.ResponseData.Length != 16)
      {
        throw new ViperException(ErrorCodes.UnableToReadUniqueId, string.Format("Read Unique ID Error - unexpected ID length from device - {0} !!! ", responseDetails.ResponseData.Length));
      }
      // A new array is allocated, so the settings keep their own copy of the ID rather than a
      // reference to the response buffer.
      _parms.UniqueId = new Byte[16];
      Array.Copy(responseDetails.ResponseData, 0, _parms.UniqueId, 0, 16);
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
