/*
 * Holds sign-in credentials: a user name or email address checked against the same pattern as the
 * other requests, and a password that must not be empty.
 */
using System.ComponentModel.DataAnnotations;

namespace BrameLin.Shared.Features.Auth.Contracts.Requests;

public record SignInRequest
{
    [Required(ErrorMessage = "You need to enter a valid user name or email address.")]
    [RegularExpression("^([a-zA-Z0-9._-]+@([a-zA-Z0-9-]+\\.)+[a-zA-Z0-9]+|[a-zA-Z0-9]+)$", 
                       ErrorMessage = "The user name cannot contain special characters or an empty space.")]
    public required string UserNameOrEmailAddress { get; set; }


    /// <summary>
    /// The password is only checked for presence, with no format rule.
    /// </summary>
    [Required(ErrorMessage = "A Password is required.")]
    public required string Password { get; set; }
}
