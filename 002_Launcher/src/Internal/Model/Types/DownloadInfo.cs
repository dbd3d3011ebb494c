namespace Launcher.Internal.Model.Types;

public class DownloadInfo
{
    /// <summary>
    /// Byte counts are raw bytes. The methods below convert them to MiB (1024 * 1024).
    /// </summary>
    public long BytesReceived;
    public long TotalBytesToReceive;
    public int Percentage;
    public double TotalSecond;

    /// <summary>
    ///     Estimated Time of Arrival.
    /// </summary>
    /// <returns>Received of total download bytes in mb.</returns>
    public double Eta()
    {
        // This gives remaining MiB divided by MiB/s, so seconds. For example, 100 MiB total, 40
        // MiB received in 20 s gives speed 2 and an Eta of 30.
        return ((this.TotalBytesToReceive / (1024.0 * 1024)) - (this.BytesReceived / (1024.0 * 1024))) / this.Speed();
    }

    /// <summary>
    ///     Current download speed.
    /// </summary>
    /// <returns>Value in mb/s.</returns>
    public double Speed()
    {
        // When TotalSecond is 0, this yields Infinity, or NaN when nothing has been received yet.
        return (this.BytesReceived / (1024d * 1024)) / this.TotalSecond;
    }
}
