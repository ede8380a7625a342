// SortableJS on the container with the given id; containers with the same group exchange items.
// .NET moves the item in its list and renders it, so the DOM move is undone before reporting it.
export function initialize(id, group, dotNetRef) {
    new Sortable(document.getElementById(id), {
        group: group,
        animation: 150,
        onEnd: evt => {
            evt.item.remove();
            evt.from.insertBefore(evt.item, evt.from.children[evt.oldIndex] ?? null);
            dotNetRef.invokeMethodAsync('JSOnSort', {
                to: evt.to.id, from: evt.from.id, oldIndex: evt.oldIndex, newIndex: evt.newIndex,
                oldDraggableIndex: evt.oldDraggableIndex, newDraggableIndex: evt.newDraggableIndex
            }, null);
        }
    });
}
