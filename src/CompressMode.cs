/// <summary>
/// How a .sounds file is written: raw floats (dropdown option 0) or gzip.
/// </summary>
public enum CompressMode
{
    None,
    GZip
}
