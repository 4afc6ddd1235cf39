using System;
using AlgoFoundation;

namespace DorvaTix
{
  /// <summary>
  /// Settings of a standard SPI device that every operation shares; the algorithm fills them in
  /// Init and the operations record job results (JobOperation, UniqueId) in them.
  /// </summary>
  [Serializable]
  public class StdSpiAlgorithmSettings
  {
    #region Device
    public int DutId { get; set; }

    public long PageSize { get; set; }

    public long OtpPageSize { get; set; }

    public long NumUserPages { get; set; }

    public byte[] ChipId { get; set; }

    public byte BlankState { get; set; }

    public byte StatusRegisterMask { get; set; }

    public bool Support4ByteAddressing { get; set; }
    #endregion

    #region Bus
    public ClockFrequency ClockSpeed { get; set; }

    public uint DataWidth { get; set; }

    public uint DataMode { get; set; }

    public VoltageLevel IoVoltage { get; set; }
    #endregion

    #region Timeouts
    public int InitTimeoutMs { get; set; }

    public int BusyTimeoutMs { get; set; }

    public int EraseTimeoutMs { get; set; }
    #endregion

    #region Job
    public JobOperation JobOperation { get; set; }

    public byte[] UniqueId { get; set; }
    #endregion

    #region Rpmc
    /// <summary>The 32-byte root key that RpmcSetup writes; the job supplies it.</summary>
    public byte[] RpmcRootKey { get; set; }
    #endregion
  }
}
