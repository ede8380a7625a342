/*
 * Code-behind for a branded change-password card whose caller supplies the logo, brand name and
 * body content. After the first render it imports the JavaScript module stored beside the
 * component and calls its initialize export once, and disposal releases that module reference.
 * Both paths share one lazy import task, so the import starts only when first needed.
 */
using Base.UI.Components.Bootstrap.Components.Card.Card;
using Base.UI.Components.MivoTor;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace Base.UI.Components.Complex.ChangePassword
{
    public partial class BuiChangePassword : MgBaseComponent, IAsyncDisposable
    {
        /// <summary>
        /// One shared import task, so the render and disposal paths both await the same module
        /// reference.
        /// </summary>
        private readonly Lazy<Task<IJSObjectReference>> _moduleTask;

        [Inject]
        private IJSRuntime _jsRuntime { get; set; } = null!;

        [Parameter]
        [EditorRequired]
        public string LogoUrl { get; set; } = null!;

        [Parameter]
        [EditorRequired]
        public string BrandName { get; set; } = null!;

        [Parameter]
        [EditorRequired]
        public RenderFragment ChildContent { get; set; } = null!;

        public BuiChangePassword()
        {
            _moduleTask = new Lazy<Task<IJSObjectReference>>(() => _jsRuntime.InvokeAsync<IJSObjectReference>(
              "import", "./_content/Base.UI/Components/Complex/ChangePassword/BuiChangePassword.razor.js").AsTask());
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                var module = await _moduleTask.Value;
                await module.InvokeVoidAsync("initialize");
            }
        }

        public async ValueTask DisposeAsync()
        {
            if (_moduleTask.IsValueCreated)
            {
                var module = await _moduleTask.Value;
                await module.DisposeAsync();
            }

            GC.SuppressFinalize(this);
        }
    }
}
