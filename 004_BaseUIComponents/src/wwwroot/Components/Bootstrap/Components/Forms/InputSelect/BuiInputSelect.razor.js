// Turns the select into a Select2 box (jQuery and Select2 are loaded by the host page) and reports
// each selection to .NET as a string; an empty string means no selection.
export function initialize(selector, dotNetRef, value, placeholder) {
    const $select = $(selector);
    $select.select2({ placeholder: placeholder, allowClear: true, width: '100%' });
    $select.val(value).trigger('change.select2');
    $select.on('change', () => dotNetRef.invokeMethodAsync('SelectionChanged', $select.val() ?? ''));
}
