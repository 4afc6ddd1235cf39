// Stand-in for the programmer's FPGA API types (AlgoApi): command parameters, responses and the
// API interface. AlgoFpgaApiv04.cs holds the programmer itself.
namespace AlgoApi
{
    /// <summary>
    /// One serial command: name, opcode, command/address/data lines, address bytes, mode bits and
    /// dummy cycles, then for writes the status-read and write-enable opcodes, the status mask, the
    /// ready value and the last flag.
    /// </summary>
    public class SQspiCommandParameters
    {
        public SQspiCommandParameters(string name, uint opcode, uint commandLines, uint addressLines, uint dataLines,
            uint addressBytes, uint modeBits, uint dummyCycles, uint statusReadOpcode = 0, uint writeEnableOpcode = 0,
            uint statusMask = 0, uint readyValue = 0, uint last = 0)
        {
            Name = name;
            Opcode = opcode;
        }

        public string Name { get; }
        public uint Opcode { get; }
    }

    public class spiApiResponse
    {
        public bool Fail { get; set; }
        public string ResponseString { get; set; } = "";
        public uint ResponseValue { get; set; }
    }

    public enum spiApiResponseStatus
    {
        Pass,
        Fail
    }

    public class apiResponseDetails
    {
        public spiApiResponseStatus Status { get; set; }
        public byte[] ResponseData { get; set; }
    }

    public enum SpiJEDEC
    {
        WriteStatusRegister = 0x01,
        ReadStatusRegister = 0x05
    }

    public interface IAlgoApi
    {
        spiApiResponse BeginWriteData(SQspiCommandParameters command, long numberOfSlices, long pageSize, long sliceOffset, long transferLength = 0);
        spiApiResponse BeginVerifyData(SQspiCommandParameters command, long numberOfSlices, long pageSize, long sliceSize, long sliceOffset, long transferLength = 0);
        spiApiResponse EndVerifyData(int timeoutMs = 0);
        spiApiResponse WriteRegister(SQspiCommandParameters command, byte value, int byteCount);
        apiResponseDetails ReadSpecialData(byte opcode, uint length, uint timeoutMs, uint address);
        apiResponseDetails ReadSpecialMemory(byte[] command, uint length, uint addressBytes, uint dummyCycles, uint dataLines);
        string CreateStringFromBuffer(string prefix, byte[] data);
    }
}
