/*
 * Backs the tag row with injected services, parameters and handlers. OnParametersSet builds the
 * EditContext once, on the first parameter pass. Save creates the tag when it has no Id and stores
 * the returned Id, and updates it otherwise. Delete removes the tag and notifies the parent
 * through TagDeleted. Both set IsProcessing while they run and report results through alerts
 * rather than throwing. SelectTag flips Selected and raises TagSelected.
 */
using Microsoft.AspNetCore.Components.Forms;
using Base.UI.Components.Bootstrap.Components.Forms;
using Base.UI.Services.AlertService;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using BrameLin.UI.Shared.Localization;

namespace BrameLin.UI.Shared.Features.Item.Mine
{
    public partial class NbsTagListItem
    {
        /// <summary>
        /// This context is built from the first TagListItem received and is not rebuilt, because
        /// later parameter passes see IsLoading already false.
        /// </summary>
        private EditContext _tagFormEditContext = default!;

        [Inject] private MineFacade _mineFacade { get; set; } = default!;
        [Inject] private IAlertService _alertService { get; set; } = default!;
        [Inject] private IStringLocalizer<SharedResource> _l { get; set; } = default!;

        [Parameter, EditorRequired] public TagListItem TagListItem { get; set; } = default!;
        [Parameter, EditorRequired] public EventCallback<TagListItem> TagDeleted { get; set; } = default!;
        [Parameter, EditorRequired] public EventCallback<TagListItem> TagSelected { get; set; } = default!;

        public async Task Save()
        {
            IsProcessing = true;

            try
            {
                // A failed check throws inside the try block, so it surfaces only as the generic
                // error alert.
                ArgumentNullException.ThrowIfNull(TagListItem, nameof(TagListItem));
                ArgumentException.ThrowIfNullOrWhiteSpace(TagListItem.Name);

                if (TagListItem.Id == Guid.Empty)
                {
                    // Storing the returned Id makes the next Save on this row take the update path
                    // instead of creating the tag again.
                    TagListItem.Id = await _mineFacade.CreateTag(
                        new CreateTagCommand { Name = TagListItem.Name });
                }
                else
                {
                    await _mineFacade.UpdateTag(TagListItem.Id,
                        new UpdateTagCommand { Name = TagListItem.Name });
                }

                await _alertService.ShowAlert(_l["Success"], _l["The tag has been saved."], AlertType.Success);
            }
            catch (Exception)
            {
                await _alertService.ShowAlert(_l["Something went wrong."], _l["It was not possible to save the tag."], AlertType.Error);
            }

            // Because this runs after the try/catch, IsProcessing is cleared on both the success
            // and the error path.
            IsProcessing = false;
        }

        public async Task Delete()
        {
            IsProcessing = true;

            try
            {
                ArgumentNullException.ThrowIfNull(TagListItem, nameof(TagListItem));

                await _mineFacade.DeleteTag(TagListItem.Id);
                await _alertService.ShowAlert(_l["Success"], _l["The tag has been deleted."], AlertType.Success);
                await TagDeleted.InvokeAsync(TagListItem);
            }
            catch (Exception ex)
            {
                // The exception message is compared by prefix against the localized "Tag not
                // found." text. In that case the tag is treated as already deleted: the parent is
                // told to drop it, and no alert is shown.
                if (ex.Message.StartsWith(_l["Tag not found."])){
                    await TagDeleted.InvokeAsync(TagListItem);
                    IsProcessing = false;
                    return;
                }

                await _alertService.ShowAlert(_l["Something went wrong."], _l["It was not possible to delete the tag."], AlertType.Error);
            }

            IsProcessing = false;
        }

        protected override void OnParametersSet()
        {
            // The guard makes this block run once. The EditContext is created first, then
            // IsLoading is cleared, so the first render with the form already has a context.
            if (IsLoading)
            {
                ArgumentNullException.ThrowIfNull(TagListItem, nameof(TagListItem));

                _tagFormEditContext = new EditContext(TagListItem);
                _tagFormEditContext.SetFieldCssClassProvider(new BootstrapFieldClassProvider());

                IsLoading = false;
            }
        }

        private async Task SelectTag()
        {
            ArgumentNullException.ThrowIfNull(TagListItem, nameof(TagListItem));

            // The flag is flipped on the shared instance before the callback runs, so the parent
            // receives the new Selected value.
            TagListItem.Selected = !TagListItem.Selected;
            await TagSelected.InvokeAsync(TagListItem);
        }
    }
}
