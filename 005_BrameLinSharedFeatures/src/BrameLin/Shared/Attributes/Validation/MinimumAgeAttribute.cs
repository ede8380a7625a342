using System.ComponentModel.DataAnnotations;
 
namespace BrameLin.Shared.Attributes.Validation;
 
public sealed class MinimumAgeAttribute(int minimumAge) : ValidationAttribute
{
  private readonly int _minimumAge = minimumAge;
 
  public override bool IsValid(object? value)
  {
    // Null counts as valid; add [Required] to make the date mandatory.
    if (value is null)
    {
      return true;
    }

    DateOnly dobStructOnly;
    if (value is DateTime dobStructDateTime)
    {
      dobStructOnly = DateOnly.FromDateTime(dobStructDateTime);
    }
    else if (value is DateOnly dobStructDateOnly)
    {
      dobStructOnly = dobStructDateOnly;
    }
    else
    {
      throw new InvalidOperationException("The MinimumAgeAttribute can only be used with DateTime or DateOnly properties or fields.");
    }

    var currentDate = DateOnly.FromDateTime(DateTime.Today);
    // Someone born on 15 June, checked on 1 March 24 calendar years later, gets 24 here and then
    // 23 below.
    var age = currentDate.Year - dobStructOnly.Year;

    // Adjust age if birthday hasn't occurred yet this year
    if (dobStructOnly > currentDate.AddYears(-age))
    {
      age--;
    }

    return age >= _minimumAge;
  }
 
  public int MinimumAge { get; } = minimumAge;
}
