namespace Advanced.Tcp.Lib
{
    /// <summary>
    /// Query types, numbered from 0 without gaps: Program takes 1 up to the last one from its first argument.
    /// </summary>
    public enum RequestType
    {
        None,
        Bultos,
        Subcuenta
    }
}
