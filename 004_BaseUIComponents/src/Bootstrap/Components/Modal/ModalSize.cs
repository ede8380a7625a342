/*
 * Declares three modal dialog sizes: Small, Medium and Large.
 */
namespace Base.UI.Components.Bootstrap.Components.Modal;

public enum ModalSize { Small, Medium, Large }
