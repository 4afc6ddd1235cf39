// Stand-in for the programmer host's driver interface (DataIO.Viper.DriverInterface.Driver): the
// contracts between the host and a driver, holding only the members the host calls.
namespace DataIO.Viper.DriverInterface.Driver
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;

    public interface IRun
    {
        string Name { get; }
        void Run();
        bool Validate(Collection<DriverValidationError> errors);
    }

    /// <summary>What the host calls on every slice operation of a region.</summary>
    public interface ISliceOperationV3
    {
        string Name { get; }
        bool ModifiesDevice { get; }
        long SliceSize { get; }
        void BeginRange(IMemoryRegion region, long startSliceIndex);
        void EndRange();
    }

    /// <summary>Takes data from the host: program, verify and blank check.</summary>
    public interface IConsumeData : ISliceOperationV3
    {
        void BeginWrite(IMultiSlice slice);
        void EndWrite(IMultiSlice slice);
    }

    public interface IConsumeDataV3 : IConsumeData
    {
    }

    /// <summary>Gives data to the host: read back.</summary>
    public interface IProduceData : ISliceOperationV3
    {
        void Read(IMultiSlice dataSlice);
    }

    public interface IProduceDataV3 : IProduceData
    {
    }

    /// <summary>A check against one pattern that the host repeats over the range.</summary>
    public interface IRepeatData : IConsumeData
    {
        byte[] RepeatData { get; }
    }

    public interface IRepeatDataV3 : IRepeatData
    {
    }

    public interface IMemoryRegion
    {
        long SliceSizeBytes { get; }
    }

    /// <summary>A run of whole slices: NumberOfSlices from SliceOffset, Length bytes in Data.</summary>
    public interface IMultiSlice
    {
        long SliceOffset { get; }
        long NumberOfSlices { get; }
        long Length { get; }
        byte[] Data { get; }
    }

    public class DriverValidationError
    {
        public DriverValidationError(int code, string message)
        {
            Code = code;
            Message = message;
        }

        public int Code { get; }
        public string Message { get; }
    }

    public interface IDriverOperationQueue
    {
        Queue<DriverOperation> ConstructOperationQueue(ExecutionFlowType type, int[] enabledRegions);
    }

    public enum ExecutionFlowType
    {
        Normal,
        Upload
    }

    public enum DriverOperationType
    {
        Seq,
        Parallel,
        Erase,
        BlankCheck,
        Program,
        Verify,
        Upload
    }

    public class DriverOperation
    {
        public DriverOperation(DriverOperationType type, IRun operation, int[] regions = null)
        {
            Type = type;
            Operation = operation;
            Regions = regions;
        }

        public DriverOperationType Type { get; }
        public IRun Operation { get; }
        public int[] Regions { get; }
    }
}
