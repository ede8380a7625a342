/*
 * Renders items as a drag-and-drop container and keeps the .NET list in step with moves made in
 * the browser. After the first render it imports a JavaScript module and passes it the container
 * Id, the Group and a reference back to this component, and the script then calls JSOnSort. A move
 * inside one container reorders Items in place. For a move between containers, the source removes
 * the item and hands it to the target found in GroupedSortables. Each list that changes raises
 * OnItemsChanged and re-renders.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;

namespace Base.UI.Components.MivoTor.Sortable;

public class MgSortable<T> : MgBaseComponent, IAsyncDisposable
{
    /// <summary>
    /// Created once and reused so that the script's JSOnSort calls reach this instance;
    /// DisposeAsync releases it.
    /// </summary>
    private DotNetObjectReference<MgSortable<T>>? _selfReference;
    /// <summary>
    /// The import is deferred until first use because the injected runtime is not yet set while the
    /// constructor runs. DisposeAsync disposes the module only if it was loaded.
    /// </summary>
    private readonly Lazy<Task<IJSObjectReference>> _moduleTask;
    [Inject]
    private IJSRuntime _jsRuntime { get; set; } = null!;

    #region Parameters

    [Parameter]
    public RenderFragment<T>? ItemTemplate { get; set; }

    [Parameter, AllowNull]
    public List<T> Items { get; set; }

    [Parameter]
    public string Id { get; set; } = Guid.NewGuid().ToString();

    [Parameter]
    public string? TestId { get; set; }

    [Parameter]
    public string? Group { get; set; }

    [Parameter]
    [ExcludeFromCodeCoverage(Justification = "These are covered by the Playwright Integration tests in " +
        "Base.UI.IntegrationTests.Tests.Components.MivoTor.MgSortableTests.cs")]
    public EventCallback<List<T>> OnItemsChanged { get; set; }

    #endregion Parameters

    /// <summary>
    /// Other containers keyed by their Id, which is the value a cross-container move carries in To.
    /// A move only reaches a target that is listed here.
    /// </summary>
    public Dictionary<string, MgSortable<T>> GroupedSortables { get; set; } = new();

    public MgSortable()
    {
        _moduleTask = new(() => _jsRuntime.InvokeAsync<IJSObjectReference>(
            "import", "./_content/Base.UI/Components/MivoTor/Sortable/MgSortable.razor.js")
            .AsTask());
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MgBaseErrorBoundary>(0);
        builder.AddComponentParameter(1, "Parent", this);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenElement(3, "div");
            content.AddAttribute(4, "id", Id);
            content.AddAttribute(5, "data-testid", TestId);
            content.AddAttribute(6, "class", "sortable-container");
            content.AddAttribute(7, "data-group", Group);
            content.AddAttribute(8, "b-3nq5qudt8u");
            // A null Items or a null ItemTemplate yields an empty container rather than an error.
            if (Items != null)
            {
                foreach (var item in Items)
                {
                    if (ItemTemplate != null)
                    {
                        content.AddContent(9, ItemTemplate(item));
                    }
                }
            }
            content.CloseElement();
        }));
        builder.CloseComponent();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        _selfReference ??= DotNetObjectReference.Create(this);

        // initialize is called only on the first render, and later renders do not call it again.
        if (firstRender)
        {
            var module = await _moduleTask.Value;
            await module.InvokeVoidAsync("initialize", Id, Group, _selfReference);
        }
    }

    public async ValueTask DisposeAsync()
    {
        if (_moduleTask.IsValueCreated)
        {
            await (await _moduleTask.Value).DisposeAsync();
        }
        _selfReference?.Dispose();
        GC.SuppressFinalize(this);
    }

    [JSInvokable]
    [ExcludeFromCodeCoverage(Justification = "These are covered by the Playwright Integration tests in " +
        "Base.UI.IntegrationTests.Tests.Components.MivoTor.MgSortableTests.cs")]
    public async Task JSOnSort(SortableEvent eventArgs, object? itemToMove = null)
    {
        ArgumentNullException.ThrowIfNull(eventArgs);

        // Same source and target means a reorder. For Items [A, B, C] with OldIndex 0 and NewIndex
        // 2, removing A gives [B, C], and inserting at 2 gives [B, C, A].
        if (eventArgs.To == eventArgs.From && eventArgs.To == Id)
        {
            // This isn't a sort to another container. Let's handle it within this container
            var draggingItem = Items[eventArgs.OldIndex];
            Items.RemoveAt(eventArgs.OldIndex);
            Items.Insert(eventArgs.NewIndex, draggingItem);
        }
        else
        {
            // A direct call on the target carries no item (null, also for a value type, as the
            // item is boxed); the source list forwards the item instead, so this call is ignored.
            if (eventArgs.To == Id && itemToMove is null)
            {
                return;
            }

            // On the source list the moved item is read here, before the removal below.
            itemToMove ??= Items[eventArgs.OldIndex];

            // The count check keeps RemoveAt from throwing when OldIndex is past the end.
            if (eventArgs.From == Id && Items.Count > eventArgs.OldIndex)
            {
                Items.RemoveAt(eventArgs.OldIndex);
            }

            if (eventArgs.To == Id)
            {
                // An index at or past the end appends, so a drop below the last item lands last.
                if (eventArgs.NewIndex >= Items.Count)
                {
                    Items.Add((T)itemToMove);
                }
                else
                {
                    Items.Insert(eventArgs.NewIndex, (T)itemToMove);
                }
            }
            else
            {
                // Here this is the source. The item, already removed from Items, is passed on, so
                // the target inserts it without looking up OldIndex in its own list.
                if (!string.IsNullOrEmpty(eventArgs.To))
                {
                    if (GroupedSortables?.ContainsKey(eventArgs.To) ?? false)
                    {
                        await GroupedSortables[eventArgs.To].JSOnSort(eventArgs, itemToMove);
                    }
                }
            }
        }

        // Runs for each list that changed, so a cross-container move notifies the target first
        // (inside the forwarded call) and then the source.
        await OnItemsChanged.InvokeAsync(Items);
        StateHasChanged();
    }
}

[ExcludeFromCodeCoverage(Justification = "These are covered by the Playwright Integration tests in " +
    "Base.UI.IntegrationTests.Tests.Components.MivoTor.MgSortableTests.cs")]
public class SortableEvent
{
    /// <summary>
    /// Container Ids of the drop target and the drag source, compared with Id in JSOnSort.
    /// </summary>
    public string? To { get; set; }
    public string? From { get; set; }
    public int OldIndex { get; set; }
    public int NewIndex { get; set; }
    public int OldDraggableIndex { get; set; }
    public int NewDraggableIndex { get; set; }
}
