// Saves the stream's bytes as a file with the given name.
export async function downloadFileFromStream(fileName, streamRef) {
    const url = URL.createObjectURL(new Blob([await streamRef.arrayBuffer()]));
    const anchor = document.createElement('a');
    anchor.href = url;
    anchor.download = fileName ?? '';
    anchor.click();
    anchor.remove();
    URL.revokeObjectURL(url);
}
