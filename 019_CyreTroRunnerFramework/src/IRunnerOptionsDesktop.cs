namespace CyreTro.Runner.Framework
{
    public interface IRunnerOptionsDesktop
    {
        DefaultDimensions DefaultDimensions { get; }
        bool FullscreenChromelessMode { get; }
    }

    public class RunnerOptionsDesktop : IRunnerOptionsDesktop
    {
        private readonly DefaultDimensions iDefaultDimensions = new DefaultDimensions();

        public DefaultDimensions DefaultDimensions
        {
            get { return iDefaultDimensions; }
        }

        public bool FullscreenChromelessMode { get; set; }
    }

    /// <summary>
    /// The window's size on a first start, and the least it may shrink to.
    /// </summary>
    public class DefaultDimensions
    {
        public Size DefaultSize { get; set; }
        public Size MinSize { get; set; }
    }
}
