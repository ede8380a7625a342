/*
 * Declares the parameters of a modal component: an Id, an optional test id, a size, a title, the
 * text and optional icon of its button, the body, and extra buttons. It also maps the chosen size
 * to a Bootstrap dialog class.
 */
using Base.UI.Components.Bootstrap.Components.Button;
using Base.UI.Components.Bootstrap.Utilities.Colors;
using Base.UI.Components.MivoTor;
using Base.UI.Icons.FontAwesomeIcon;
using Base.UI.Localization;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;

namespace Base.UI.Components.Bootstrap.Components.Modal;

public partial class BuiModal : MgBaseComponent
{
    [Parameter] [EditorRequired] public string Id { get; set; } = null!; 
    [Parameter] public string? TestId { get; set; }
    
    [Parameter] public ModalSize ModalSize { get; set; } = ModalSize.Medium;

    [Parameter] public string? Title { get; set; }

    [Parameter] [EditorRequired] public string ModalButtonText { get; set; } = null!;

    [Parameter] public FontAwesomeIcon? ModalButtonIcon { get; set; }

    [Parameter] public RenderFragment? BodyContent { get; set; }

    [Parameter] public RenderFragment? AdditionalButtons { get; set; }

    [Inject] private IStringLocalizer<SharedResource> _l { get; set; } = null!;

    private string ModalSizeClass
    {
        get
        {
            // Medium maps to an empty string because the default dialog width needs no extra
            // class. Any value outside the three named sizes throws when the property is read.
            return ModalSize switch
            {
                ModalSize.Small => "modal-sm",
                ModalSize.Medium => string.Empty,
                ModalSize.Large => "modal-lg",
                _ => throw new NotImplementedException($"Modal size {ModalSize} is not implemented.")
            };
        }
    }
}
