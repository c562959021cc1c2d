namespace CyreTro.Org
{
    public enum ScrollType
    {
        Vertical,
        Horizontal
    }

    /// <summary>
    /// Options of JScroller, sent to the client 'ohjscroller' widget as data- attributes; the
    /// scroller names pick the widget's variant for touch and for pointer devices.
    /// </summary>
    public class JScrollerOptions
    {
        public JScrollerOptions()
        {
            ScrollType = ScrollType.Vertical;
            TouchScroller = "iscroll";
            PointerScroller = "native";
        }

        public ScrollType ScrollType { get; set; }
        public string TouchScroller { get; set; }
        public string PointerScroller { get; set; }
    }
}
