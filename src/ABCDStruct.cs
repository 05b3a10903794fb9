/// <summary>
/// holds the four state words of an MD5 computation
/// </summary>
internal struct ABCDStruct
{
    public uint A;
    public uint B;
    public uint C;
    public uint D;
}
