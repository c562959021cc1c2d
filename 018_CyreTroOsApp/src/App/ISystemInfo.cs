namespace CyreTro.Os.App
{
    public interface ISystemInfo
    {
    }
}
