namespace XlDeviceAccess.Contracts {
    /// <summary>
    /// Any command the backend runs; general commands implement it directly.
    /// </summary>
    public interface IXlCommand {
    }
}
