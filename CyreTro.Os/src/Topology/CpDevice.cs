namespace CyreTro.Net.ControlPoint
{
    /// <summary>
    /// A device found by the control point. The topology takes it as it takes an injected device.
    /// </summary>
    public abstract class CpDevice : CyreTro.Os.IInjectorDevice
    {
        public abstract string Udn { get; }
        public abstract T Service<T>() where T : class;
    }
}
