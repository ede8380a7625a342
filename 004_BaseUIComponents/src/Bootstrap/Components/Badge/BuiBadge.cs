/*
 * Renders a span with Bootstrap badge classes and Text as its content, wrapped in an
 * MgBaseErrorBoundary that gets this component as Parent. The class string is rebuilt from
 * IsLight, IsPill and Style on each render.
 */
using Base.UI.Components.MivoTor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Base.UI.Components.Bootstrap.Components.Badge
{
    public class BuiBadge : MgBaseComponent
    {
        [Parameter]
        [EditorRequired]
        public string Text { get; set; } = string.Empty;

        [Parameter]
        public bool IsLight { get; set; } = false;

        [Parameter]
        public bool IsPill { get; set; } = false;

        [Parameter]
        public Utilities.Colors.Style Style { get; set; } = Utilities.Colors.Style.None;
        
        [Parameter]
        public string? TestId { get; set; } //used for testing to find a element by id

        /// <summary>
        /// Classes are joined in the order badge, badge-light, badge-pill, then the style class,
        /// e.g. IsPill true and Style Danger give "badge badge-pill badge-danger".
        /// </summary>
        private string Classes
        {
            get
            {
                List<string> classes = new() { "badge" };
                if (this.IsLight) { classes.Add("badge-light"); }
                if (this.IsPill) { classes.Add("badge-pill"); }
                
                // The style class is added even when empty, so Style None or Link leaves a
                // trailing space, e.g. "badge badge-pill ".
                classes.Add(GetStyleClass());
                return String.Join(' ', classes);

                // Local function over Style; undefined enum values throw
                // ArgumentOutOfRangeException while rendering.
                string GetStyleClass()
                {
                    return this.Style switch
                    {
                        Utilities.Colors.Style.None => string.Empty,
                        Utilities.Colors.Style.Primary => "badge-primary",
                        Utilities.Colors.Style.Secondary => "badge-secondary",
                        Utilities.Colors.Style.Success => "badge-success",
                        Utilities.Colors.Style.Danger => "badge-danger",
                        Utilities.Colors.Style.Warning => "badge-warning",
                        Utilities.Colors.Style.Info => "badge-info",
                        Utilities.Colors.Style.Light => "badge-light",
                        Utilities.Colors.Style.Dark => "badge-dark",
                        Utilities.Colors.Style.Link => string.Empty,
                        _ => throw new ArgumentOutOfRangeException(nameof(Style))
                    };
                }
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // RenderContent starts at sequence 3 so its frames don't share numbers with the
            // boundary frames 0-2.
            builder.OpenComponent<MgBaseErrorBoundary>(0);
            builder.AddComponentParameter(1, "Parent", this);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)RenderContent);
            builder.CloseComponent();
        }

        private void RenderContent(RenderTreeBuilder builder)
        {
            builder.OpenElement(3, "span");
            builder.AddAttribute(4, "class", Classes);
            // When TestId is null, Blazor omits the data-testid attribute.
            builder.AddAttribute(5, "data-testid", TestId);
            builder.AddContent(6, Text);
            builder.CloseElement();
        }
    }
}
