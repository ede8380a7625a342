/*
 * Password change request: data-annotation validation requires all three fields and that
 * NewPasswordConfirmation equals NewPassword, reporting a mismatch with the message on the
 * confirmation field.
 */
using System.ComponentModel.DataAnnotations;

namespace BrameLin.Shared.Features.Settings.Contracts.Requests;

public record ChangePasswordRequest
{
    [Required(ErrorMessage = "The current password is required.")]
    public required string CurrentPassword { get; set; }

    [Required(ErrorMessage = "A new password is required.")]
    public required string NewPassword { get; set; }

    [Required(ErrorMessage = "A confirmation password is required.")]
    [Compare(nameof(NewPassword), ErrorMessage = "The passwords do not match.")]
    public required string NewPasswordConfirmation { get; set; }
}
