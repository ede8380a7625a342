/*
 * Holds the new password and its confirmation for a change-password form, with data-annotation
 * checks that both are filled in and that they match.
 */
using System.ComponentModel.DataAnnotations;

namespace BrameLin.UI.Shared.Features.Auth.ChangePassword;

internal class ChangePasswordFormModel
{
    [Required(ErrorMessage = "A password is required.")]
    public string Password { get; set; } = null!;

    [Required(ErrorMessage = "A confirmation password is required.")]
    [Compare(nameof(Password), ErrorMessage = "The passwords do not match.")]
    [Display(Name = "Confirm Password")]
    public string ConfirmPassword { get; set; } = null!;
}
