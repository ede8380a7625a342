/*
 * Validation attribute that rejects a DateTime or DateOnly value whose whole-year age, as of the
 * local date today, is below the given minimum.
 */
using System.ComponentModel.DataAnnotations;
 
namespace BrameLin.Shared.Attributes.Validation;
 
public sealed class MinimumAgeAttribute(int minimumAge) : ValidationAttribute
{
  public override bool IsValid(object? value)
  {
    if (value is null)
    {
      return true;
    }

    DateOnly birthDate;
    if (value is DateTime birthDateTime)
    {
      birthDate = DateOnly.FromDateTime(birthDateTime);
    }
    else if (value is DateOnly birthDateOnly)
    {
      birthDate = birthDateOnly;
    }
    else
    {
      throw new InvalidOperationException("The MinimumAgeAttribute can only be used with DateTime or DateOnly properties or fields.");
    }

    var currentDate = DateOnly.FromDateTime(DateTime.Today);
    // For a June birthday checked in March, 24 calendar years apart, this gives 24. The adjustment
    // below lowers it to 23.
    var age = currentDate.Year - birthDate.Year;

    // Adjust age if birthday hasn't occurred yet this year
    if (birthDate > currentDate.AddYears(-age))
    {
      age--;
    }

    return age >= MinimumAge;
  }
 
  public int MinimumAge { get; } = minimumAge;
}
