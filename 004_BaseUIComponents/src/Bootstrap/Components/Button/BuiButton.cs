/*
 * Renders either a button element (for Button, Submit and Reset) or an anchor styled as a button
 * (for Anchor), inside an MgBaseErrorBoundary that gets this component as Parent. Both forms share
 * the class string built from the layout, style, size and state parameters, and the same inner
 * content of icon, optional fragments and Text. A click on either element invokes OnClickCallback
 * with the resolved Id. For any other ElementType value nothing is rendered inside the boundary.
 */
using Base.UI.Components.MivoTor;
using Base.UI.Icons.FontAwesomeIcon;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Base.UI.Components.Bootstrap.Components.Button
{
    public class BuiButton : MgBaseComponent
    {
        /// <summary>Optional. If Blank, use Text as Id</summary>
        private string? id;

        [Parameter]
        public string Id
        {
            // Example: with Id unset and Text "Save", Id resolves to "Save"; with both blank it is
            // the empty string.
            get => string.IsNullOrWhiteSpace(id) ? (Text ?? string.Empty) : id;
            set => id = value;
        }

        [Parameter]
        [EditorRequired]
        public string Text { get; set; } = String.Empty;

        [Parameter]
        public IEnumerable<string> AdditionalClasses { get; set; } = Array.Empty<string>();

        [Parameter]
        public bool IsBlockLevel { get; set; } = false;

        /// <summary>
        /// Chooses between the button and anchor markup in RenderContent and sets the button's type
        /// attribute.
        /// </summary>
        [Parameter]
        public ElementType ElementType { get; set; }

        /// <summary>Optional. Blank will navigate to javascript:</summary>
        private string? linkUrl;
        
        [Parameter]
        public string LinkUrl
        {
            // Disabling overrides the URL, so IsDisabled true with LinkUrl "/orders" still yields
            // "javascript:". Only the anchor form uses this value.
            get => IsDisabled || string.IsNullOrWhiteSpace(linkUrl) ? "javascript:" : linkUrl;
            set => linkUrl = value;
        }


        [Parameter]
        public bool OpenInNewWindow { get; set; } = false;

        [Parameter]
        public Utilities.Colors.Style Style { get; set; } = Utilities.Colors.Style.None;

        [Parameter]
        public bool IsOutlined { get; set; } = false;

        [Parameter]
        public Size Size { get; set; } = Size.Normal;

        [Parameter]
        public FontAwesomeIcon? Icon { get; set; } = default!;

        [Parameter]
        public bool IsActive { get; set; } = false;

        [Parameter]
        public bool IsDisabled { get; set; } = false;

        [Parameter]
        public bool IsTextNoWrap { get; set; } = false;

        [Parameter]
        public string? TestId { get; set; } = null;

        [Parameter]
        public RenderFragment? BeforeTextContent { get; set; } = null;

        [Parameter]
        public RenderFragment? AfterTextContent { get; set; } = null;

        [Parameter]
        public bool IsApp { get; set; } = false;

        [Parameter]
        public EventCallback<string> OnClickCallback { get; set; } = default!;

        /// <summary>
        /// Order is btn, block, style, size, then state classes and AdditionalClasses, e.g. Style
        /// Primary, IsOutlined true and Size Small give "btn btn-outline-primary btn-sm". Empty
        /// style or size classes still add a separator space.
        /// </summary>
        private string Classes
        {
            get
            {
                List<string?> classes = new() { "btn" };
                if (this.IsBlockLevel) { classes.Add("btn-block"); }
                classes.Add(this.GetStyleClass());
                classes.Add(this.GetSizeClass());
                if (this.IsActive) { classes.Add("active"); }
                if (this.ElementType == ElementType.Anchor && this.IsDisabled) { classes.Add("disabled"); }//disabled only works on buttons
                if (this.IsTextNoWrap) { classes.Add("text-nowrap"); }
                if (this.IsApp) { classes.Add("btn-app"); }
                classes.AddRange(this.AdditionalClasses);
                return string.Join(' ', classes);
            }
        }

        /// <summary>
        /// Only the anchor form renders a target.
        /// </summary>
        private string Target => this.OpenInNewWindow ? "_blank" : "_self";

        /// <summary>
        /// Passes the resolved Id, so listeners receive Text when no Id was set.
        /// </summary>
        private async Task OnClick()
        {
            await this.OnClickCallback.InvokeAsync(Id);
        }

        /// <summary>
        /// IsOutlined switches every named style to its btn-outline- form; None maps to no class
        /// regardless, and undefined values throw while rendering.
        /// </summary>
        private string GetStyleClass()
        {
            return this.Style switch
            {
                Utilities.Colors.Style.None => string.Empty,
                Utilities.Colors.Style.Primary => this.IsOutlined ? "btn-outline-primary" : "btn-primary",
                Utilities.Colors.Style.Secondary => this.IsOutlined ? "btn-outline-secondary" : "btn-secondary",
                Utilities.Colors.Style.Success => this.IsOutlined ? "btn-outline-success" : "btn-success",
                Utilities.Colors.Style.Danger => this.IsOutlined ? "btn-outline-danger" : "btn-danger",
                Utilities.Colors.Style.Warning => this.IsOutlined ? "btn-outline-warning" : "btn-warning",
                Utilities.Colors.Style.Info => this.IsOutlined ? "btn-outline-info" : "btn-info",
                Utilities.Colors.Style.Light => this.IsOutlined ? "btn-outline-light" : "btn-light",
                Utilities.Colors.Style.Dark => this.IsOutlined ? "btn-outline-dark" : "btn-dark",
                Utilities.Colors.Style.Link => this.IsOutlined ? "btn-outline-link" : "btn-link",
                _ => throw new ArgumentOutOfRangeException(nameof(Style))
            };
        }

        /// <summary>
        /// Normal adds no class; undefined Size values throw ArgumentOutOfRangeException.
        /// </summary>
        private string GetSizeClass()
        {
            return this.Size switch
            {
                Size.Normal => string.Empty,
                Size.Large => "btn-lg",
                Size.Small => "btn-sm",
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
            if (this.ElementType == ElementType.Button || this.ElementType == ElementType.Submit || this.ElementType == ElementType.Reset)
            {
                builder.OpenElement(3, "button");
                builder.AddAttribute(4, "id", Id);
                // Maps Button to "button", Submit to "submit" and the remaining case, Reset, to
                // "reset".
                builder.AddAttribute(5, "type", this.ElementType == ElementType.Button ? "button" : this.ElementType == ElementType.Submit ? "submit" : "reset");
                builder.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClick));
                builder.AddAttribute(7, "class", Classes);
                // The button is also disabled while IsProcessing from the base component is true;
                // when the value is false, Blazor leaves the attribute out.
                builder.AddAttribute(8, "disabled", IsDisabled || IsProcessing);
                builder.AddAttribute(9, "data-testid", TestId);
                // Added after the explicit attributes, so a same-named entry in
                // AdditionalAttributes takes precedence over them.
                builder.AddMultipleAttributes(10, AdditionalAttributes);
                RenderInnerContent(builder, 11);
                builder.CloseElement();
            }
            else if (this.ElementType == ElementType.Anchor)
            {
                // The anchor form has no disabled attribute; here IsDisabled acts only through the
                // disabled class and the javascript: href.
                builder.OpenElement(17, "a");
                builder.AddAttribute(18, "id", Id);
                builder.AddAttribute(19, "role", "button");
                builder.AddAttribute(20, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClick));
                builder.AddAttribute(21, "class", Classes);
                builder.AddAttribute(22, "href", LinkUrl);
                builder.AddAttribute(23, "target", Target);
                builder.AddAttribute(24, "data-testid", TestId);
                builder.AddMultipleAttributes(25, AdditionalAttributes);
                RenderInnerContent(builder, 26);
                builder.CloseElement();
            }
        }

        /// <summary>
        /// Uses sequence through sequence + 5, so the callers' starting values 11 and 26 give
        /// ranges 11-16 and 26-31, apart from each other and from the element attributes.
        /// </summary>
        private void RenderInnerContent(RenderTreeBuilder builder, int sequence)
        {
            if (Icon != null)
            {
                builder.OpenElement(sequence, "i");
                builder.AddAttribute(sequence + 1, "class", Icon.Classes);
                builder.CloseElement();
                if (!string.IsNullOrEmpty(Text))
                {
                    // The spacer appears only between an icon and non-empty Text, so an icon-only
                    // button gets no gap.
                    builder.AddMarkupContent(sequence + 2, "<span>&nbsp;</span>");
                }
            }
            if (BeforeTextContent != null)
            {
                builder.AddContent(sequence + 3, BeforeTextContent);
            }
            // Text is always emitted, after BeforeTextContent and before AfterTextContent.
            builder.AddContent(sequence + 4, Text);
            if (AfterTextContent != null)
            {
                builder.AddContent(sequence + 5, AfterTextContent);
            }
        }

    }
}
