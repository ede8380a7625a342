/*
 * Code-behind for a branded reset-password card that wraps caller-supplied content under a logo
 * and brand name. After the first render it lazily imports the JavaScript module beside the
 * component and calls its initialize export once. Disposal releases the module only if the import
 * was started.
 */
using Base.UI.Components.Bootstrap.Components.Card.Card;
using Base.UI.Components.MivoTor;
using Base.UI.Localization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;

namespace Base.UI.Components.Complex.ResetPassword
{
    public partial class BuiResetPassword : MgBaseComponent, IAsyncDisposable
    {
        private readonly Lazy<Task<IJSObjectReference>> _moduleTask;

        [Inject]
        private IJSRuntime _jsRuntime { get; set; } = null!;

        /// <summary>
        /// Localizer over the shared resource strings, which the component's markup can use because
        /// both halves form one class.
        /// </summary>
        [Inject]
        private IStringLocalizer<SharedResource> _l { get; set; } = null!;

        [Parameter]
        [EditorRequired]
        public string LogoUrl { get; set; } = null!;

        [Parameter]
        [EditorRequired]
        public string BrandName { get; set; } = null!;

        [Parameter]
        [EditorRequired]
        public RenderFragment ChildContent { get; set; } = null!;

        public BuiResetPassword()
        {
            _moduleTask = new Lazy<Task<IJSObjectReference>>(() => _jsRuntime.InvokeAsync<IJSObjectReference>(
              "import", "./_content/Base.UI/Components/Complex/ResetPassword/BuiResetPassword.razor.js").AsTask());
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

            // Stops any finalizer from running after disposal, as the dispose pattern expects for
            // types that may be subclassed.
            GC.SuppressFinalize(this);
        }
    }
}
