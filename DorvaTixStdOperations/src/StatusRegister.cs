/*
 * Holds a configurable status-register byte and applies it to the device according to the job's
 * operation. For EraseAllProgramAllVerifyAll, Run writes the byte and then reads it back to verify
 * it. VerifyAll only verifies, ReadUniqueId copies the device's current register into StatusReg,
 * and any other operation does nothing. Validate checks the configured byte against the settings'
 * usable-bit mask and against the bits set when the object was built.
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
  public class StatusRegister : IRun
  {
    protected static readonly DAIOLogger Logger = DAIOLogManager.GetCurrentClassLogger();
    /// <summary>
    /// Bits set at construction that the configured value must keep set; Validate rejects any value
    /// that clears one of them.
    /// </summary>
    private byte _defaultValue;

    private IAlgoApi _api;
    private StdSpiAlgorithmSettings _parms;

    #region IRun Memeber
    public bool Optional { get { return true; } }

    public string Name { get { return "Device Register Setup"; } }

    public bool ModifiesDevice { get { return true; } }

    public bool RunSerial { get { return false; } }

    public bool Enabled { get; set; }

    [Configurable("Status Register (Bit: 7-0)", ConfigurationAccess.ReadWrite, "See Notes for more info... ", ConfigurationPresentation.Hex)]
    public byte StatusReg
    {
      get;
      set;
    }

    public StatusRegister(IAlgoApi api, StdSpiAlgorithmSettings parameter, byte initValue = 0x00)
    {
      _api = api;
      _parms = parameter;
      Enabled = true;

      // StatusReg and the default start from the same value, so an unedited register always passes
      // the second Validate check.
      StatusReg = initValue;
      _defaultValue = initValue;
    }

    public void Run()
    {
      // The switch has no default case, so job operations other than the three listed leave the
      // device and StatusReg untouched.
      switch (_parms.JobOperation)
      {
        case JobOperation.EraseAllProgramAllVerifyAll:
        {
            SQspiCommandParameters writeCommand = new SQspiCommandParameters(
              "Write Status Register",
              (UInt32)SpiJEDEC.WriteStatusRegister,
              0x01, 0x01, 0x01, 0x01, 0x00, 0x00,
              0x05, 0x06, 0xFFFFFFFE, 0x00, 0xFFFFFFFF);

            spiApiResponse responseDetails = _api.WriteRegister(writeCommand, StatusReg, 1);

            if (responseDetails.Fail)
            {
              throw new ViperException(ErrorCodes.RegWriteFailure, string.Format(" Failed to write Status Register - Status:0x{0:X8} - {1}  ", responseDetails.ResponseValue, responseDetails.ResponseString));
            }

            // The write's own response is not treated as proof; the register is read back and
            // compared before the case finishes.
            VerifyStatusRegister();
          }
          break;

        case JobOperation.VerifyAll:
          VerifyStatusRegister();
          break;

        case JobOperation.ReadUniqueId:
          AlgoApi.apiResponseDetails responseDetails1 = _api.ReadSpecialData((byte)SpiJEDEC.ReadStatusRegister, 0x01, 10, 0);
          Logger.Info(_api.CreateStringFromBuffer("Read - Status Register: ", responseDetails1.ResponseData));
          // This replaces the configured value with the device's first status byte, so a later
          // Validate or verify works from what was read.
          StatusReg = responseDetails1.ResponseData[0];
          break;
      }
    }

    private void VerifyStatusRegister()
    {
      AlgoApi.apiResponseDetails responseDetails = _api.ReadSpecialData((byte)SpiJEDEC.ReadStatusRegister, 0x01, 10, 0);

      // Only the first byte read back is compared with StatusReg; a mismatch throws
      // RegVerifyFailure.
      if (StatusReg != responseDetails.ResponseData[0])
      {
        throw new ViperException(ErrorCodes.RegVerifyFailure, string.Format("Status Register - Bit:[7-0] - Expected:0x{0:X} - Actual:0x{1:X} ", StatusReg, responseDetails.ResponseData[0]));
      }
    }
    #endregion
    #region IDriverValidate Members
    public bool Validate(System.Collections.ObjectModel.Collection<DataIO.Viper.DriverInterface.Driver.DriverValidationError> errors)
    {
      bool status = false;

      // Any bit outside the mask fails; for example a mask of 0x3C with StatusReg 0x41 gives 0x7D,
      // which differs from 0x3C, so an error is added.
      if ((StatusReg | _parms.StatusRegisterMask) != (_parms.StatusRegisterMask))
      {
        errors.Add(new DriverValidationError((int)ErrorCodes.ValueValidatingFailed, String.Format("Invalid value in Status Register - Value:0x{0:X2} - Usable bit Mask:0x{1:X2} ", StatusReg, _parms.StatusRegisterMask)));
        status = true;
      }
      // For example _defaultValue 0x02 with StatusReg 0x40 gives 0x40 AND 0x02 = 0x00, not 0x02,
      // so an error is added.
      if ((StatusReg & _defaultValue) != (_defaultValue))
      {
        errors.Add(new DriverValidationError((int)ErrorCodes.ValueValidatingFailed, String.Format("Invalid value in Status Register - Value:0x{0:X2} - Already programmed bits:0x{1:X2} ", StatusReg, _defaultValue)));
        status = true;
      }
      // Both checks always run, so up to two errors can be added, and true is returned when at
      // least one was.
      return status;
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
