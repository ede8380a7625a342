/*
 * Renders a div with Bootstrap btn-group classes around ChildContent, inside an
 * MgBaseErrorBoundary that gets this component as Parent. Id and TestId go straight onto the div.
 */
using Base.UI.Components.MivoTor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Base.UI.Components.Bootstrap.Components.ButtonGroup
{
    public class BuiButtonGroup : MgBaseComponent
    {

        [Parameter]
        public string? Id { get; set; }

        [Parameter]
        public string? TestId { get; set; } //used for testing to find a button element by id

        [Parameter]
        public IEnumerable<string> AdditionalClasses { get; set; } = Array.Empty<string>();

        /// <summary>
        /// Reuses the Size enum from the Button namespace, mapped to btn-group sizes rather than
        /// btn sizes.
        /// </summary>
        [Parameter]
        public Button.Size Size { get; set; } = Button.Size.Normal;

        [Parameter]
        public RenderFragment ChildContent { get; set; } = null!;

        private string Classes
        {
            get
            {
                // Additional classes come before the size class here, e.g. AdditionalClasses
                // ["mr-2"] with Size Small give "btn-group mr-2 btn-group-sm"; Size Normal leaves
                // a trailing space.
                List<string?> classes = new() { "btn-group" };//base class
                classes.AddRange(AdditionalClasses);//additional classes
                classes.Add(this.GetSizeClass());//Size
                return String.Join(' ', classes);
            }
        }

        private string GetSizeClass()
        {
            // Undefined Size values throw ArgumentOutOfRangeException during rendering.
            return this.Size switch
            {
                Button.Size.Normal => string.Empty,
                Button.Size.Large => "btn-group-lg",
                Button.Size.Small => "btn-group-sm",
                _ => throw new ArgumentOutOfRangeException(nameof(Size))
            };
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MgBaseErrorBoundary>(0);
            builder.AddComponentParameter(1, "Parent", this);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)RenderContent);
            builder.CloseComponent();
        }

        private void RenderContent(RenderTreeBuilder builder)
        {
            builder.OpenElement(3, "div");
            // A null Id or TestId makes Blazor omit that attribute.
            builder.AddAttribute(4, "id", Id);
            builder.AddAttribute(5, "data-testId", TestId);
            builder.AddAttribute(6, "class", Classes);
            builder.AddContent(7, ChildContent);
            builder.CloseElement();
        }

    }
}
