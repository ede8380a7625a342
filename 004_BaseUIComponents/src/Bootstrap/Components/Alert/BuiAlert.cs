/*
 * Renders a Bootstrap-style alert div whose classes come from Type, Dismissible, CssClass and
 * AdditionalClasses. A header of icon, bold Title and Message is drawn only when at least one of
 * Icon, Title or Message is set. ChildContent follows the header, then an optional close button.
 * When no Icon is given, the header uses a default icon chosen from Type.
 */
using Base.UI.Components.MivoTor;
using Base.UI.Icons.FontAwesomeIcon;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Base.UI.Components.Bootstrap.Components.Alert;

public class BuiAlert : MgBaseComponent
{
    /// <summary>
    /// When null, GetDefaultIcon supplies a Type-based icon instead, but only if Title or Message
    /// is set.
    /// </summary>
    [Parameter]
    public FontAwesomeIcon? Icon { get; set; }

    [Parameter]
    public BuiAlertType Type { get; set; } = BuiAlertType.Info;

    [Parameter]
    public string Title { get; set; } = default!;

    [Parameter]
    public RenderFragment ChildContent { get; set; } = null!;

    [Parameter]
    public string Message { get; set; } = default!;

    [Parameter]
    public string CssClass { get; set; } = string.Empty;

    [Parameter]
    public string DataTestId { get; set; } = string.Empty;
    
    [Parameter]
    public bool Dismissible { get; set; }

    [Parameter]
    public IEnumerable<string> AdditionalClasses { get; set; } = Array.Empty<string>();

    /// <summary>
    /// Builds the class list in a fixed order, e.g. Type Warning, Dismissible true, CssClass "mt-2"
    /// and AdditionalClasses ["shadow"] give "alert alert-warning alert-dismissible mt-2 shadow".
    /// </summary>
    private string Classes
    {
        get
        {
            List<string?> classes = new() { "alert" };
            classes.Add(this.GetTypeClass());

            // Add dismissible classes for when Dismissible is true
            if (Dismissible)
            {
                classes.Add("alert-dismissible");
            }

            if (!string.IsNullOrEmpty(CssClass))
            {
                classes.Add(CssClass);
            }

            // AdditionalClasses is appended as given, so it must not be null.
            classes.AddRange(this.AdditionalClasses);
            return string.Join(' ', classes);
        }
    }

    /// <summary>
    /// Undefined Type values fall back to "alert-info", the same as the Info default.
    /// </summary>
    private string GetTypeClass()
    {
        return Type switch
        {
            BuiAlertType.Primary => "alert-primary",
            BuiAlertType.Secondary => "alert-secondary",
            BuiAlertType.Success => "alert-success",
            BuiAlertType.Danger => "alert-danger",
            BuiAlertType.Warning => "alert-warning",
            BuiAlertType.Info => "alert-info",
            BuiAlertType.Light => "alert-light",
            BuiAlertType.Dark => "alert-dark",
            _ => "alert-info"
        };
    }

    /// <summary>
    /// Only Success, Danger and Warning get distinct icons; every other value, including undefined
    /// ones, uses InfoCircle.
    /// </summary>
    private FontAwesomeIcon GetDefaultIcon()
    {
        return Type switch
        {
            BuiAlertType.Primary => new FontAwesomeIcon(Icons.FontAwesomeIcon.Icon.InfoCircle),
            BuiAlertType.Secondary => new FontAwesomeIcon(Icons.FontAwesomeIcon.Icon.InfoCircle),
            BuiAlertType.Success => new FontAwesomeIcon(Icons.FontAwesomeIcon.Icon.CheckCircle),
            BuiAlertType.Danger => new FontAwesomeIcon(Icons.FontAwesomeIcon.Icon.ExclamationCircle),
            BuiAlertType.Warning => new FontAwesomeIcon(Icons.FontAwesomeIcon.Icon.ExclamationTriangle),
            BuiAlertType.Info => new FontAwesomeIcon(Icons.FontAwesomeIcon.Icon.InfoCircle),
            BuiAlertType.Light => new FontAwesomeIcon(Icons.FontAwesomeIcon.Icon.InfoCircle),
            BuiAlertType.Dark => new FontAwesomeIcon(Icons.FontAwesomeIcon.Icon.InfoCircle),
            _ => new FontAwesomeIcon(Icons.FontAwesomeIcon.Icon.InfoCircle)
        };
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", Classes);
        builder.AddAttribute(2, "role", "alert");
        builder.AddAttribute(3, "data-testid", DataTestId);
        // With no Icon, Title or Message the header is skipped entirely, so an alert with only
        // ChildContent shows no default icon.
        if (Icon != null || !string.IsNullOrEmpty(Title) || !string.IsNullOrEmpty(Message))
        {
            // Both branches emit an i element and a non-breaking space, but with separate sequence
            // numbers (4-6 and 7-9), so the diff treats a switch between a given and a default
            // icon as different content.
            if (Icon != null)
            {
                builder.OpenElement(4, "i");
                builder.AddAttribute(5, "class", Icon.Classes);
                builder.CloseElement();
                builder.AddContent(6, "\u00A0");
            }
            else
            {
                builder.OpenElement(7, "i");
                builder.AddAttribute(8, "class", GetDefaultIcon().Classes);
                builder.CloseElement();
                builder.AddContent(9, "\u00A0");
            }
            if (!string.IsNullOrEmpty(Title))
            {
                builder.OpenElement(10, "strong");
                builder.AddContent(11, Title);
                builder.CloseElement();
            }
            if (!string.IsNullOrEmpty(Message))
            {
                // Example: Title "Saved" and Message "3 rows" render Saved in bold followed by " -
                // 3 rows"; Message alone renders with no separator.
                if (!string.IsNullOrEmpty(Title))
                {
                    builder.AddContent(12, " - ");
                }
                builder.AddContent(13, Message);
            }
        }
        // ChildContent is rendered after the header, inside the same div.
        if (ChildContent != null)
        {
            builder.AddContent(14, ChildContent);
        }
        if (Dismissible)
        {
            // Closing relies on Bootstrap 4's script handling data-dismiss. The component itself
            // keeps no dismissed state.
            builder.AddMarkupContent(15, "<button type=\"button\" class=\"close\" data-dismiss=\"alert\" aria-label=\"Close\"><span aria-hidden=\"true\">&times;</span></button>");
        }
        builder.CloseElement();
    }
}
