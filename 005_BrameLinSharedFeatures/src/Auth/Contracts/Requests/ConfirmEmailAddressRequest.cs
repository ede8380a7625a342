/*
 * Pairs a user id with a token to confirm an email address.
 */
using System.ComponentModel.DataAnnotations;

namespace BrameLin.Shared.Features.Auth.Contracts.Requests;

public record ConfirmEmailAddressRequest
{
    [Required]
    public required Guid? Id { get; set; }

    [Required]
    public required string Token { get; set; }
}
