/*
 * Asks for a new email confirmation token for a user named by user name or email address.
 */
using System.ComponentModel.DataAnnotations;

namespace BrameLin.Shared.Features.Auth.Contracts.Requests;

public record RequestConfirmEmailAddressTokenRequest
{
    [Required(ErrorMessage = "You need to enter a valid user name or email address.")]
    [RegularExpression("^([a-zA-Z0-9._-]+@([a-zA-Z0-9-]+\\.)+[a-zA-Z0-9]+|[a-zA-Z0-9]+)$",
                       ErrorMessage = "The user name cannot contain special characters or an empty space.")]
    public required string UserNameOrEmailAddress { get; set; }
}
