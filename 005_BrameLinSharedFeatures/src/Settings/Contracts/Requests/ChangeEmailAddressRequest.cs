/*
 * Request with one email address, which data-annotation validation requires to be present and well
 * formed.
 */
using System.ComponentModel.DataAnnotations;

namespace BrameLin.Shared.Features.Settings.Contracts.Requests;

public record ChangeEmailAddressRequest
{
    [Required(ErrorMessage = "An email address is required.")]
    [EmailAddress(ErrorMessage = "The email address is not valid.")]
    public required string EmailAddress { get; set; }
}
