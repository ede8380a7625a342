namespace Base.UI.Components.MivoTor.Timeline;

public partial class BuiTimeline : MgBaseComponent
{
    /// <summary>
    /// The AdminLTE timeline: a date label per key, then that date's events.
    /// </summary>
    [Parameter] public Dictionary<string, List<TimeLineEvent>> TimeLineEvents { get; set; } = [];
}
