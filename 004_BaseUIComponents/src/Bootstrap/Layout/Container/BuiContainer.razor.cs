/*
 * Produces the container class, which is fluid when IsFullWidth is set and fixed-width otherwise.
 */
using Base.UI.Components.MivoTor;
using Microsoft.AspNetCore.Components;

namespace Base.UI.Components.Bootstrap.Layout.Container;

public partial class BuiContainer : MgBaseComponent
{
    [Parameter, EditorRequired] public RenderFragment ChildContent { get; set; } = null!;

    [Parameter] public bool IsFullWidth { get; set; }

    [Parameter] public string? Id { get; set; }

    public string Classes
    {
        get
        {
            // The list always holds exactly one entry, so the join returns that single class
            // unchanged.
            var classes = new List<string>
            {
                IsFullWidth ? "container-fluid" : "container"
            };

            return string.Join(' ', classes);
        }
    }
}
