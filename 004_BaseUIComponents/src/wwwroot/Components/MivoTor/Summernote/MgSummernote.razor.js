// A Summernote editor (jQuery and Summernote are loaded by the host page) in the element with the
// given id. Changes go to .NET; dropped or chosen files are uploaded through .NET (raw base64) and
// the returned address is inserted as an image or a video.
export function initialize(id, dotNetRef) {
    const $editor = $('#' + id);
    $editor.summernote({
        callbacks: {
            onChange: contents => dotNetRef.invokeMethodAsync('OnChange', contents),
            onImageUpload: files => Array.from(files).forEach(async file => {
                const isVideo = file.type.startsWith('video/');
                const url = await dotNetRef.invokeMethodAsync(isVideo ? 'OnVideoUpload' : 'OnImageUpload', await toBase64(file), file.name);
                if (isVideo) {
                    $editor.summernote('insertNode', Object.assign(document.createElement('video'), { src: url, controls: true }));
                } else {
                    $editor.summernote('insertImage', url, file.name);
                }
            })
        }
    });
}

export function setCode(id, html) {
    $('#' + id).summernote('code', html ?? '');
}

export function destroy(id) {
    $('#' + id).summernote('destroy');
}

function toBase64(file) {
    return new Promise((resolve, reject) => {
        const reader = new FileReader();
        reader.onload = () => resolve(reader.result.substring(reader.result.indexOf(',') + 1));
        reader.onerror = () => reject(reader.error);
        reader.readAsDataURL(file);
    });
}
