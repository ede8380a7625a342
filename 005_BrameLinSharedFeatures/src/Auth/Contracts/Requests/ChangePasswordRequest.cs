/*
 * Validates a password change: an id, a token and a password typed twice that must match.
 */
using System.ComponentModel.DataAnnotations;

namespace BrameLin.Shared.Features.Auth.Contracts.Requests;

public record ChangePasswordRequest
{
    /// <summary>
    /// Nullable so that Required can fail on a missing id; a plain Guid would default to an empty
    /// value and always pass.
    /// </summary>
    [Required]
    public required Guid? Id { get; set; }

    [Required]
    public required string Token { get; set; }

    [Required(ErrorMessage = "A password is required.")]
    public required string Password { get; set; }

    [Required(ErrorMessage = "A confirmation password is required.")]
    [Compare(nameof(Password), ErrorMessage = "The passwords do not match.")]
    [Display(Name = "Confirm Password")]
    public required string ConfirmPassword { get; set; }
}
