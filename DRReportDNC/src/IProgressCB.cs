namespace DRReportDNC
{
    /// <summary>
    /// Progress of a long operation such as Compress; Update gets the percent done.
    /// </summary>
    public interface IProgressCB
    {
        void Begin();

        void Update(byte percent);

        void End();
    }
}
