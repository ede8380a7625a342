/*
 * Picks the Bootstrap validation class for a form field from its edit context: a modified field
 * gets "is-valid" with no messages or "is-invalid" with any, while an unmodified field gets no
 * class unless it already has messages.
 */
using Microsoft.AspNetCore.Components.Forms;

namespace Base.UI.Components.Bootstrap.Components.Forms;

public class BootstrapFieldClassProvider : FieldCssClassProvider
{
    public override string GetFieldCssClass(EditContext editContext, in FieldIdentifier fieldIdentifier)
    {
        ArgumentNullException.ThrowIfNull(editContext);

        var isValid = !editContext.GetValidationMessages(fieldIdentifier).Any();

        if (editContext.IsModified(in fieldIdentifier))
        {
            return isValid
                ? "is-valid"
                : "is-invalid";
        }

        return isValid
            ? ""
            : "is-invalid";
    }
}
