// Stand-in for the programmer host's algorithm framework (AlgoFoundation): the base class a driver
// algorithm derives from, with the settings the host reads, and the framework's enums and types.
namespace AlgoFoundation
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using AlgoApi;
    using DataIO.Viper.DriverBase.Driver;
    using DataIO.Viper.DriverInterface.Driver;

    public class BaseAlgo
    {
        // Identification
        public string Name { get; set; }
        public string DriverFeature { get; set; }
        public DriverReleaseStatus ReleaseStatus { get; set; }
        public int AlgoTypeVersion { get; set; }
        public int Version { get; set; }
        public int AlgoFlavor { get; set; }
        public string Keywords { get; set; }
        public int DeviceId { get; set; }
        public long DriverId { get; set; }
        public string MemorySize { get; set; }
        public ManufacturerList Manufacturer { get; set; }
        public string DeviceMenuName { get; set; }
        public string PartNamesString { get; set; }
        public List<string> PartNames { get; set; }
        public string DevicePackage { get; set; }
        public string AdapterListString { get; set; }
        public List<string> AdapterIds { get; set; }
        public string FootNotes { get; set; }
        public string[] PinResourceFilter { get; set; }
        public AlgoVersioning AlgoVersioning { get; set; }

        // Device and bus settings
        public int DutId { get; set; }
        public byte[] ChipId { get; set; }
        public long PageSize { get; set; }
        public long NumUserPages { get; set; }
        public VoltageLevel IoVoltage { get; set; }
        public ClockFrequency ClockSpeed { get; set; }
        public uint DataWidth { get; set; }
        public uint DataMode { get; set; }
        public int InitTimeoutMs { get; set; }
        public int BusyTimeoutMs { get; set; }
        public int EraseTimeoutMs { get; set; }
        public byte BlankState { get; set; } = 0xFF;
        public byte StatusRegisterMask { get; set; }

        // Handed in by the host
        public IAlgoApi FpgaApi { get; set; }
        public AlgoFpgaApiv04 FpgaApiV04 { get; set; }
        public object JobProcessEnum { get; set; }
        public object JobBceProcessEnum { get; set; }
        public List<MemoryRange> MemoryRanges { get; } = new List<MemoryRange>();

        // Built by the algorithm
        public List<MemoryRegionV4> MemoryRegions { get; } = new List<MemoryRegionV4>();
        public List<IRun> PreRegionOperations { get; } = new List<IRun>();
        public List<IRun> PreRegionOperationsSet2 { get; } = new List<IRun>();
        public List<IRun> PostRegionOperations { get; } = new List<IRun>();
        public List<IRun> PostRegionOperationsSet2 { get; } = new List<IRun>();
        public IRun PowerUp { get; set; }
        public IRun PowerDown { get; set; }
        public IRun EraseOperation { get; set; }

        public virtual void Init()
        {
        }

        public virtual string CollectDeviceInfo()
        {
            return null;
        }

        public virtual bool Validate(ref Collection<DriverValidationError> errors)
        {
            return false;
        }

        /// <summary>Combines the four inputs into one id, so a change to any one of them changes it.</summary>
        public long CalculateDriverId(int deviceId, int version, int algoTypeVersion, int algoFlavor)
        {
            return (((long)deviceId * 31 + version) * 31 + algoTypeVersion) * 31 + algoFlavor;
        }

        public List<string> CreateAdapterListFromAdapterString(string adapters)
        {
            return SplitList(adapters);
        }

        public List<string> CreatePartNamesListFromPartNamesString(string partNames)
        {
            return SplitList(partNames);
        }

        /// <summary>Calls Validate of every operation in the lists; true if any of them reports an error.</summary>
        public bool ValidateOperations(ref Collection<DriverValidationError> errors, params IList<IRun>[] operationLists)
        {
            bool failed = false;
            foreach (IRun operation in operationLists.SelectMany(list => list))
            {
                failed |= operation.Validate(errors);
            }
            return failed;
        }

        private static List<string> SplitList(string text)
        {
            return text.Split(',').Select(item => item.Trim()).Where(item => item.Length > 0).ToList();
        }
    }

    /// <summary>A range of a region that the host's data covers.</summary>
    public class MemoryRange
    {
        public int MemoryRegionIndex { get; set; }
        public List<MemorySubRange> SubRangeIndexes { get; } = new List<MemorySubRange>();
    }

    public class MemorySubRange
    {
        public long FullStartByteOffset { get; set; }
        public long ByteLength { get; set; }
    }

    public class AlgoVersioning
    {
        public AlgoVersioning(string algoVersion, string apiVersion)
        {
            AlgoVersion = algoVersion;
            ApiVersion = apiVersion;
        }

        public string AlgoVersion { get; }
        public string ApiVersion { get; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class ConfigurableAttribute : Attribute
    {
        public ConfigurableAttribute(string label, ConfigurationAccess access, string help, ConfigurationPresentation presentation)
        {
        }
    }

    public enum ConfigurationAccess { ReadWrite, UserNotSpecGroup }

    public enum ConfigurationPresentation { Default, Hex }

    public class DeviceInfo<T>
    {
        public DeviceInfo(T value)
        {
            Value = value;
        }

        public T Value { get; }
    }

    public class DeviceInfoList : List<object>
    {
    }

    /// <summary>The device information document the host stores after a job.</summary>
    public class DeviceInfosJson<TVersion, TInfo, TList>
    {
        public DeviceInfosJson(TVersion version, TInfo deviceInfo, TList deviceInfoList)
        {
            Version = version;
            DeviceInfo = deviceInfo;
            DeviceInfoList = deviceInfoList;
        }

        public TVersion Version { get; }
        public TInfo DeviceInfo { get; }
        public TList DeviceInfoList { get; }
    }

    public enum JobOperation
    {
        Program,
        ReadOnlyUpload,
        ReadOnlyDownload,
        EraseAllProgramAllVerifyAll,
        VerifyAll,
        ReadUniqueId
    }

    public enum JobProcessTypeDefs
    {
        Program = 0,
        Verify = 1
    }

    public enum AlgoErrors
    {
        DeviceUniqueIdReadFailure = 1,
        AtxpUlbockReadStatusFailure,
        AtxpUnlockError,
        SecurityRegionReadFail
    }

    public enum ValidationStatus
    {
        FlashResourcesRestricted = 1
    }

    public enum VoltageLevel { Mv1800 = 1800 }

    public enum ClockFrequency { SeventyFiveMhz = 75 }

    public enum ManufacturerList { Adesto }

    public enum DriverReleaseStatus { V3 }
}
