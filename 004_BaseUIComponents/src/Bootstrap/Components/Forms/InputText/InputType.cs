/*
 * Declares the two input kinds offered here: Telephone and Password.
 */
namespace Base.UI.Components.Bootstrap.Components.Forms.InputText;

public enum InputType { Telephone, Password }
