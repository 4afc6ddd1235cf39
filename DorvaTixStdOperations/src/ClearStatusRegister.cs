/*
 * Writes a fixed byte to the device status register and then reads the register back to confirm
 * it. Run builds the write command inline, sends the byte through the algorithm API and throws a
 * RegWriteFailure ViperException if the write fails or the byte read back differs. The validation
 * and data-dialog members return false or null and add no errors.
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
  public class ClearStatusRegister : IRun
  {
    protected static readonly DAIOLogger Logger = DAIOLogManager.GetCurrentClassLogger();

    private IAlgoApi _api;
    private StdSpiAlgorithmSettings _parms;
    private byte _clearValue;

    #region IRun Memeber
    public bool Optional { get { return true; } }

    public string Name { get { return "Clear Device Register"; } }

    public bool ModifiesDevice { get { return true; } }

    public bool RunSerial { get { return false; } }

    public bool Enabled { get; set; }

    /// <summary>
    /// The clear value defaults to 0x00, so a caller that omits it clears every bit of the
    /// register; the value is fixed for the life of the object.
    /// </summary>
    public ClearStatusRegister(IAlgoApi api, StdSpiAlgorithmSettings parms, byte clearValue = 0x00)
    {
      _api = api;
      _parms = parms;
      Enabled = true;
      _clearValue = clearValue;
    }

    public void Run()
    {
      SQspiCommandParameters writeCommand = new SQspiCommandParameters(
        "Write Status Register",
        (UInt32)SpiJEDEC.WriteStatusRegister,
        0x01, 0x01, 0x01, 0x01, 0x00, 0x00,
        0x05, 0x06, 0xFFFFFFFE, 0x00, 0xFFFFFFFF);

      spiApiResponse responseDetails = _api.WriteRegister(writeCommand, _clearValue, 1);

      // A failed write throws here, before any readback is attempted, so the message carries only
      // the API's response value.
      if (responseDetails.Fail)
      {
        throw new ViperException(ErrorCodes.RegWriteFailure, string.Format(" Failed to write Status Register - Status: {0:X}  ", responseDetails.ResponseValue));
      }

      // The readback goes through a separate read call rather than the write's response, so a
      // write the API reports as passed is still checked against the device.
      AlgoApi.apiResponseDetails readDetails = _api.ReadSpecialData((byte)SpiJEDEC.ReadStatusRegister, 0x01, 10, 0);
      // Only the first returned byte is compared; for example clearValue 0x00 with a readback of
      // 0x40 throws with Expected:0x0 and Actual:0x40, because the X format drops leading zeros.
      if (_clearValue != readDetails.ResponseData[0])
      {
        throw new ViperException(ErrorCodes.RegWriteFailure, string.Format("Status Register - Bit:[7-0] - Expected:0x{0:X} - Actual:0x{1:X} ", _clearValue, readDetails.ResponseData[0]));
      }
    }
    #endregion
    #region IDriverValidate Members
    public bool Validate(System.Collections.ObjectModel.Collection<DataIO.Viper.DriverInterface.Driver.DriverValidationError> errors)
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
