// Stand-in for the programmer host's driver base (DataIO.Viper.DriverBase.Driver): a memory
// region with its operations, the attribute that marks one, and a run of slices.
namespace DataIO.Viper.DriverBase.Driver
{
    using System;
    using System.Collections.Generic;
    using DataIO.Viper.DriverInterface.Driver;

    public class MemoryRegionV4 : IMemoryRegion
    {
        public MemoryRegionV4(string name, long numberOfSlices, long sliceSizeBytes, long baseAddress, byte blankValue,
            long pageSizeBytes, bool readOnly, long spareBytes, IDictionary<string, string> regionFeature)
        {
            Name = name;
            NumberOfSlices = numberOfSlices;
            SliceSizeBytes = sliceSizeBytes;
            BlankValue = blankValue;
            Features = regionFeature;
        }

        public string Name { get; }
        public long NumberOfSlices { get; }
        public long SliceSizeBytes { get; }
        public byte BlankValue { get; }

        /// <summary>Region features by name, e.g. "MaxSubRangeSize" in bytes.</summary>
        public IDictionary<string, string> Features { get; }

        public List<ISliceOperationV3> Operations { get; } = new List<ISliceOperationV3>();
        public List<IRepeatData> BlankCheckOperation { get; } = new List<IRepeatData>();
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class MemoryRegionAttribute : Attribute
    {
        public MemoryRegionAttribute(string name)
        {
        }
    }

    public class MultiSlice : IMultiSlice
    {
        public MultiSlice(long sliceOffset, long numberOfSlices, long sliceSizeBytes)
        {
            SliceOffset = sliceOffset;
            NumberOfSlices = numberOfSlices;
            Data = new byte[numberOfSlices * sliceSizeBytes];
        }

        public long SliceOffset { get; }
        public long NumberOfSlices { get; }
        public long Length { get { return Data.Length; } }
        public byte[] Data { get; }
    }
}
