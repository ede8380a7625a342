// A bootstrap4-duallistbox over the select with the given id; reports the selected values to .NET.
export function initialize(id, dotNetRef) {
    $('#' + id).bootstrapDualListbox().on('change', function () {
        dotNetRef.invokeMethodAsync('OnChange', $(this).val() ?? []);
    });
}

// Rebuilds the two lists from the select's options; does nothing before initialize.
export function refresh(id) {
    $('#' + id).bootstrapDualListbox('refresh', true);
}
