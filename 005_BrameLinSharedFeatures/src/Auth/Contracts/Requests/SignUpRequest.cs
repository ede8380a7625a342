/*
 * Defines the sign-up form's data, with each field's validation rules declared as data annotation
 * attributes. Comparison attributes tie each confirmation field to its original, and custom
 * attributes check the birthday and the terms agreement.
 */
using System.ComponentModel.DataAnnotations;
using Base.Shared.Attributes.Validation;
using BrameLin.Shared.Attributes.Validation;
using BrameLin.Shared.Features._Shared;
 
namespace BrameLin.Shared.Features.Auth.Contracts.Requests;
 
public record SignUpRequest
{
  [Required(ErrorMessage = "A user name is required.")]
  [Display(Name = "User Name")]
  [RegularExpression(@"^[a-zA-Z0-9][a-zA-Z0-9]*$", ErrorMessage = "The user name cannot contain special characters or an empty space.")]
  public required string UserName { get; set; }
 
  [Required(ErrorMessage = "An email address is required.")]
  [EmailAddress(ErrorMessage = "The email address is not valid.")]
  public required string EmailAddress { get; set; }
 
  [Required(ErrorMessage = "A confirmation email address is required.")]
  [EmailAddress(ErrorMessage = "The confirmation email address is not valid.")]
  [Compare(nameof(EmailAddress), ErrorMessage = "The email addresses do not match.")]
  [Display(Name = "Confirm Email Address")]
  public required string ConfirmEmailAddress { get; set; }
 
  [Required(ErrorMessage = "A password is required.")]
  public required string Password { get; set; }
 
  [Required(ErrorMessage = "A confirmation password is required.")]
  [Compare(nameof(Password), ErrorMessage = "The passwords do not match.")]
  [Display(Name = "Confirm Password")]
  public required string ConfirmPassword { get; set; }
 
  [Required(ErrorMessage = "A first name is required.")]
  [Display(Name = "First Name")]
  public required string FirstName { get; set; }
 
  [Required(ErrorMessage = "A last name is required.")]
  [Display(Name = "Last Name")]
  public required string LastName { get; set; }
 
  /// <summary>
  /// Birthday is nullable and has no Required attribute, so leaving it out passes, because
  /// MinimumAgeAttribute accepts null.
  /// </summary>
  [MinimumAge(18, ErrorMessage = "You must be at least 18 years old to use our Site and/or Apps.")]
  public DateOnly? Birthday { get; set; }
  
  public string? Address { get; set; }
 
  [Display(Name = "Phone Number")]
  public string? PhoneNumber { get; set; }
 
  /// <summary>
  /// This field has no validation attribute, so both true and false are accepted.
  /// </summary>
  public bool AgreeToMarketingCommunications { get; set; }

  [IsTrue(ErrorMessage = "You need to agree to all the Terms of Use, as well as the Privacy Policy to sign up.")]
  public bool AgreeToTermsOfUseAndPrivacyPolicy { get; set; }
}
