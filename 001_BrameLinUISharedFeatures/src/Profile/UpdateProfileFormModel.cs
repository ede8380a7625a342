/*
 * Holds the fields of a profile-update form and declares their validation through data
 * annotations, with error texts looked up in SharedResource. Scalar fields carry their own
 * attributes, while the two lists are marked so that each entry's attributes are checked too.
 */
using BrameLin.Shared.Attributes.Validation;
using BrameLin.UI.Shared.Localization;
using System.ComponentModel.DataAnnotations;

namespace BrameLin.UI.Shared.Features.Profile;

public class UpdateProfileFormModel
{
    [Required(ErrorMessageResourceType = typeof(SharedResource), ErrorMessageResourceName = nameof(SharedResource.A_user_name_is_required_))]
    [Display(Name = "User name")]
    [RegularExpression("^[a-zA-Z0-9][a-zA-Z0-9]*$", ErrorMessageResourceType = typeof(SharedResource), ErrorMessageResourceName = nameof(SharedResource.The_user_name_cannot_contain_special_characters_or_an_empty_space_))]
    public string? UserName { get; set; }

    [Required(ErrorMessageResourceType = typeof(SharedResource), ErrorMessageResourceName = nameof(SharedResource.A_first_name_is_required_))]
    public string? FirstName { get; set; }

    [Required(ErrorMessageResourceType = typeof(SharedResource), ErrorMessageResourceName = nameof(SharedResource.A_last_name_is_required_))]
    public string? LastName { get; set; }

    public string? PhoneNumber { get; set; }

    /// <summary>
    /// The minimum age of 18 is passed to the custom attribute, and its message repeats that
    /// number.
    /// </summary>
    [MinimumAge(18, ErrorMessageResourceType = typeof(SharedResource), ErrorMessageResourceName = nameof(SharedResource.You_must_be_at_least_18_years_old_to_use_our_Site_and_or_Apps_))]
    public DateOnly? Birthday { get; set; }

    public string? Address { get; set; }

    /// <summary>
    /// Initialised to an empty list, so the list is not null by default. An empty list adds no item
    /// errors.
    /// </summary>
    [ValidateComplexType]
    public List<AdditionalInformationDto> AdditionalInformation { get; set; } = new();

    [ValidateComplexType]
    public List<StockingFillerDto> StockingFillers { get; set; } = new();

    public class AdditionalInformationDto
    {
        [Required(ErrorMessageResourceType = typeof(SharedResource), ErrorMessageResourceName = nameof(SharedResource.The_item_name_is_required_))]
        public string? Item { get; set; }
        [Required(ErrorMessageResourceType = typeof(SharedResource), ErrorMessageResourceName = nameof(SharedResource.The_item_details_are_required_))]
        public string? Details { get; set; }
    }

    public class StockingFillerDto
    {
        [Required(ErrorMessageResourceType = typeof(SharedResource), ErrorMessageResourceName = nameof(SharedResource.The_stocking_filler_name_is_required_))]
        public string? Item { get; set; }
    }
}
