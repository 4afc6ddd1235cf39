namespace AlgoSyritiaAtxp
{
    /// <summary>
    /// Register addresses sent with the read (0x65) and write (0x71) status/control register
    /// commands; status/control register byte 1 is address 1.
    /// </summary>
    public enum MemoryAddress
    {
        StatusControlRegister2 = 0x02,
        IOPinStrength = 0x05
    }
}
