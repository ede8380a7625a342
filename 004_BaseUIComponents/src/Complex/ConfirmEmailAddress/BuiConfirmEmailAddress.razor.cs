/*
 * Code-behind for a branded email-confirmation card, set up by logo, brand name, a confirmation
 * state and a mail-to address. After the first render it imports the JavaScript module beside the
 * component and calls its initialize export, and disposal later releases that reference.
 */
using Base.UI.Components.Bootstrap.Components.Card.Card;
using Base.UI.Components.MivoTor;
using Base.UI.Localization;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;

namespace Base.UI.Components.Complex.ConfirmEmailAddress
{
    public partial class BuiConfirmEmailAddress : MgBaseComponent, IAsyncDisposable
    {
        private readonly Lazy<Task<IJSObjectReference>> _moduleTask;

        [Inject]
        private IJSRuntime _jsRuntime { get; set; } = null!;

        [Parameter]
        [EditorRequired]
        public string LogoUrl { get; set; } = null!;

        [Parameter]
        [EditorRequired]
        public string BrandName { get; set; } = null!;

        /// <summary>
        /// Nullable, so this parameter carries three states: true, false or null.
        /// </summary>
        [Parameter]
        [EditorRequired]
        public bool? EmailConfirmed { get; set; }

        [Parameter]
        [EditorRequired]
        public string MailToAddress { get; set; } = null!;

        public BuiConfirmEmailAddress()
        {
            _moduleTask = new Lazy<Task<IJSObjectReference>>(() => _jsRuntime.InvokeAsync<IJSObjectReference>(
              "import", "./_content/Base.UI/Components/Complex/ConfirmEmailAddress/BuiConfirmEmailAddress.razor.js").AsTask());
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // Guarded so initialize runs only on the first render, not again on later re-renders.
            if (firstRender)
            {
                var module = await _moduleTask.Value;
                await module.InvokeVoidAsync("initialize");
            }
        }

        public async ValueTask DisposeAsync()
        {
            // Disposes only when an import was started, since reading Value here would otherwise
            // start an import just to release it.
            if (_moduleTask.IsValueCreated)
            {
                var module = await _moduleTask.Value;
                await module.DisposeAsync();
            }

            GC.SuppressFinalize(this);
        }
    }
}
