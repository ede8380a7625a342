/*
 * Checks SignUpRequest's data-annotation rules by validating one complete request and copies with
 * a single field broken, then comparing the error messages Validator reports.
 */
using System.ComponentModel.DataAnnotations;
using BrameLin.Shared.Features.Auth.Contracts.Requests;

namespace BrameLin.Tests;

public class SignUpRequestTests
{
    /// <summary>
    /// A new request on each call lets a test break one field without affecting any other test.
    /// </summary>
    private static SignUpRequest Valid() => new()
    {
        UserName = "anna1", EmailAddress = "anna@example.com", ConfirmEmailAddress = "anna@example.com",
        Password = "Secret123!", ConfirmPassword = "Secret123!", FirstName = "Anna", LastName = "Lind",
        AgreeToTermsOfUseAndPrivacyPolicy = true,
    };

    private static List<string?> Errors(SignUpRequest request)
    {
        var results = new List<ValidationResult>();
        // Passing true validates every property attribute, not only Required; each failure adds
        // one result, and its message is what the tests compare.
        Validator.TryValidateObject(request, new ValidationContext(request), results, true);
        return results.Select(r => r.ErrorMessage).ToList();
    }

    [Fact]
    public void A_complete_request_passes()
    {
        Assert.Empty(Errors(Valid()));
    }

    [Fact]
    public void Terms_not_ticked_are_refused_by_IsTrue()
    {
        var request = Valid();
        request.AgreeToTermsOfUseAndPrivacyPolicy = false;
        Assert.Contains("You need to agree to all the Terms of Use, as well as the Privacy Policy to sign up.", Errors(request));
    }

    [Fact]
    public void A_user_name_with_a_space_is_refused()
    {
        var request = Valid();
        request.UserName = "anna lind";
        Assert.Contains("The user name cannot contain special characters or an empty space.", Errors(request));
    }
}
