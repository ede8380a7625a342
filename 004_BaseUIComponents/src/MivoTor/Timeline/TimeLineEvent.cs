using Base.UI.Icons.FontAwesomeIcon;

namespace Base.UI.Components.MivoTor.Timeline;

/// <summary>
/// One entry of a BuiTimeline. EventTitle is HTML.
/// </summary>
public class TimeLineEvent
{
    public string Time { get; set; } = string.Empty;
    public Guid ItemId { get; set; }
    public string EventTitle { get; set; } = string.Empty;
    public string EventDetails { get; set; } = string.Empty;
    public FontAwesomeIcon? Icon { get; set; }
}
