/*
 * Holds the input for a profile update and is validated through data annotations before it is
 * used. Name fields are required, the birthday carries a minimum-age check, and the two nested
 * lists are validated entry by entry through ValidateComplexType, so one entry with a missing Item
 * or Details fails the whole request.
 */
using System.ComponentModel.DataAnnotations;
using BrameLin.Shared.Attributes.Validation;

namespace BrameLin.Shared.Features.Profile.Contracts.Requests;

public record UpdateProfileRequest
{
    [Required(ErrorMessage = "A user name is required.")]
    [Display(Name = "User name")]
    [RegularExpression(@"^[a-zA-Z0-9][a-zA-Z0-9]*$", ErrorMessage = "The user name cannot contain special characters or an empty space.")]
    public required string UserName { get; set; }
    
    [Required(ErrorMessage = "A first name is required.")]
    public required string FirstName { get; set; }
    
    [Required(ErrorMessage = "A last name is required.")]
    public required string LastName { get; set; }
    
    public string? PhoneNumber { get; set; }
    
    [MinimumAge(18, ErrorMessage = "You must be at least 18 years old to use our Site and/or Apps.")]
    public DateOnly? Birthday { get; set; }
    
    public string? Address { get; set; }
    
    /// <summary>
    /// Both lists start empty, so a request that omits them gets an empty list rather than null.
    /// </summary>
    [ValidateComplexType]
    public List<AdditionalInformationDto> AdditionalInformation { get; set; } = [];

    [ValidateComplexType]
    public List<StockingFillerDto> StockingFillers { get; set; } = [];

    public record AdditionalInformationDto
    {
        [Required]
        public required string Item { get; set; }
        
        [Required]
        public required string Details { get; set; }
    }
    
    public record StockingFillerDto
    {
        [Required]
        public required string Item { get; set; }
    }
}
