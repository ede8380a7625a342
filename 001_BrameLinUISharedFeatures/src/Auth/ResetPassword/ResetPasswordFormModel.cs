/*
 * Form model for a password-reset request. Its pattern accepts either an email-like address or a
 * user name made of letters and digits only.
 */
using System.ComponentModel.DataAnnotations;

namespace BrameLin.UI.Shared.Features.Auth.ResetPassword;

internal class ResetPasswordFormModel
{
    [Required(ErrorMessage = "You need to enter a valid user name or email address.")]
    [RegularExpression(@"^([a-zA-Z0-9._-]+@([a-zA-Z0-9-]+\.)+[a-zA-Z0-9]+|[a-zA-Z0-9]+)$", ErrorMessage = "The user name cannot contain special characters or an empty space.")]
    public string UserNameOrEmailAddress { get; set; } = null!;
}
