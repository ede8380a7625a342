/*
 * Holds the sign-up form's input and declares its validation rules as data annotation attributes,
 * with every error message looked up by resource name in SharedResource. A validator that runs
 * these attributes reports each rule that fails; the model itself contains no logic.
 */
using System;
using System.ComponentModel.DataAnnotations;
using BrameLin.UI.Shared.Localization;
using BrameLin.Shared.Attributes.Validation;
using Base.Shared.Attributes.Validation;

namespace BrameLin.UI.Shared.Features.Auth.SignUp
{
    class SignUpFormModel
    {
        /// <summary>
        /// Required rejects a missing user name, and the pattern then demands one or more ASCII
        /// letters or digits and nothing else, so "jane2" passes while "jane_2" or "jane 2" fails.
        /// </summary>
        [Required(ErrorMessageResourceName = "A_user_name_is_required_", ErrorMessageResourceType = typeof(SharedResource))]
        [Display(Name = "User Name")]
        [RegularExpression("^[a-zA-Z0-9][a-zA-Z0-9]*$", ErrorMessageResourceName = "The_user_name_cannot_contain_special_characters_or_an_empty_space_", ErrorMessageResourceType = typeof(SharedResource))]
        public string? UserName { get; set; }

        [Required(ErrorMessageResourceName = "An_email_address_is_required_", ErrorMessageResourceType = typeof(SharedResource))]
        [EmailAddress(ErrorMessageResourceName = "The_email_address_is_not_valid_", ErrorMessageResourceType = typeof(SharedResource))]
        public string? EmailAddress { get; set; }

        [Required(ErrorMessageResourceName = "A_confirmation_email_address_is_required_", ErrorMessageResourceType = typeof(SharedResource))]
        [EmailAddress(ErrorMessageResourceName = "The_confirmation_email_address_is_not_valid_", ErrorMessageResourceType = typeof(SharedResource))]
        [Compare("EmailAddress", ErrorMessageResourceName = "The_email_addresses_do_not_match_", ErrorMessageResourceType = typeof(SharedResource))]
        [Display(Name = "Confirm Email Address")]
        public string? ConfirmEmailAddress { get; set; }

        [Required(ErrorMessageResourceName = "A_password_is_required_", ErrorMessageResourceType = typeof(SharedResource))]
        public string? Password { get; set; }

        [Required(ErrorMessageResourceName = "A_confirmation_password_is_required_", ErrorMessageResourceType = typeof(SharedResource))]
        [Compare("Password", ErrorMessageResourceName = "The_passwords_do_not_match_", ErrorMessageResourceType = typeof(SharedResource))]
        [Display(Name = "Confirm Password")]
        public string? ConfirmPassword { get; set; }

        [Required(ErrorMessageResourceName = "A_first_name_is_required_", ErrorMessageResourceType = typeof(SharedResource))]
        [Display(Name = "First Name")]
        public string? FirstName { get; set; }

        [Required(ErrorMessageResourceName = "A_last_name_is_required_", ErrorMessageResourceType = typeof(SharedResource))]
        [Display(Name = "Last Name")]
        public string? LastName { get; set; }

        /// <summary>
        /// Unlike the name and email fields, Birthday carries no Required attribute.
        /// </summary>
        [MinimumAge(18, ErrorMessageResourceName = "You_must_be_at_least_18_years_old_to_use_our_Site_and_or_Apps_", ErrorMessageResourceType = typeof(SharedResource))]
        public DateOnly? Birthday { get; set; }

        /// <summary>
        /// Address, PhoneNumber and the marketing flag carry no validation attributes, so any value
        /// is accepted, including none.
        /// </summary>
        public string? Address { get; set; }

        [Display(Name = "Phone Number")]
        public string? PhoneNumber { get; set; }

        public bool AgreeToMarketingCommunications { get; set; } = false;

        /// <summary>
        /// Both agreement flags start false, but only this one carries a validation attribute.
        /// </summary>
        [IsTrue(ErrorMessageResourceName = "You_need_to_agree_to_all_the_Terms_of_Use__as_well_as_the_Privacy_Policy_to_sign_up_", ErrorMessageResourceType = typeof(SharedResource))]
        public bool AgreeToTermsOfUseAndPrivacyPolicy { get; set; } = false;
    }
}
