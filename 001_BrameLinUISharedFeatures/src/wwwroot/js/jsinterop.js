// Global functions the app's components call through IJSRuntime. The host page loads jQuery,
// Bootstrap 4 and ekko-lightbox before this file.
window.jsinterop = {
    application: {
        hideModal: function (id) {
            $('#' + id).modal('hide');
        },
        toggleTooltips: function () {
            $('[data-toggle="tooltip"]').tooltip();
        }
    },
    share: {
        // Every argument may be null. Without the Web Share API the text goes to a mail.
        shareText: async function (title, text, subject, uri) {
            if (navigator.share) {
                try {
                    await navigator.share({ title: title ?? undefined, text: text ?? undefined, url: uri ?? undefined });
                } catch (e) {
                    // Cancelled by the person sharing.
                }
                return;
            }
            const body = [text, uri].filter(function (part) { return part; }).join('\n');
            window.location.href = 'mailto:?subject=' + encodeURIComponent(subject ?? title ?? '') + '&body=' + encodeURIComponent(body);
        }
    },
    ekkoLightbox: {
        // Delegated, so images rendered later open in the lightbox too; both layouts call this.
        initialise: function () {
            $(document)
                .off('click.jsinteropLightbox', '[data-toggle="lightbox"]')
                .on('click.jsinteropLightbox', '[data-toggle="lightbox"]', function (event) {
                    event.preventDefault();
                    $(this).ekkoLightbox();
                });
        }
    }
};
