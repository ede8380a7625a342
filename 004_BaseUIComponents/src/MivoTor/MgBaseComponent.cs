using Microsoft.AspNetCore.Components;

namespace Base.UI.Components.MivoTor;

/// <summary>
/// Base of the Bui/Mg components and of the app's pages. It declares no Id, TestId or CssClass
/// parameter, because subclasses declare their own.
/// </summary>
public class MgBaseComponent : ComponentBase
{
    private bool _isProcessing;

    [Parameter] public MgBaseComponent? Parent { get; set; }

    /// <summary>
    /// Attributes no parameter matches, e.g. data-toggle on BuiButton.
    /// </summary>
    [Parameter(CaptureUnmatchedValues = true)] public IReadOnlyDictionary<string, object>? AdditionalAttributes { get; set; }

    /// <summary>
    /// True until the component has loaded; components clear it themselves.
    /// </summary>
    public bool IsLoading { get; set; } = true;

    /// <summary>
    /// A component also counts as processing while its Parent is.
    /// </summary>
    public bool IsProcessing
    {
        get => _isProcessing || (Parent?.IsProcessing ?? false);
        set => _isProcessing = value;
    }
}
