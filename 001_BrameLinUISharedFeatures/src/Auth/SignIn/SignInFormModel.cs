using System.ComponentModel.DataAnnotations;
using BrameLin.UI.Shared.Localization;

namespace BrameLin.UI.Shared.Features.Auth.SignIn;

/// <summary>
/// Form model for sign in page form validation.
/// </summary>
/// <remarks>Initializes a new instance of the <see cref="SignInFormModel"/> class.</remarks>
internal class SignInFormModel()
{
	/// <summary>
	/// Gets or sets the sign in email address or usernme.
	/// </summary>
	[Required(ErrorMessageResourceType = typeof(SharedResource), ErrorMessageResourceName = nameof(SharedResource.You_need_to_enter_a_valid_user_name_or_email_address_))]
	[RegularExpression("^([a-zA-Z0-9._-]+@([a-zA-Z0-9-]+\\.)+[a-zA-Z0-9]+|[a-zA-Z0-9]+)$", ErrorMessage = "The user name cannot contain special characters or an empty space.")]
	public string? UserNameOrEmailAddress { get; set; }

	/// <summary>
	/// Gets or sets the sign in password.
	/// </summary>
	[Required(ErrorMessageResourceType = typeof(SharedResource), ErrorMessageResourceName = nameof(SharedResource.A_password_is_required_))]
	public string? Password { get; set; }
}
