namespace CyreTro.Os.App
{
    public interface IAppDimensions
    {
    }
}
