using System.ComponentModel.DataAnnotations;

namespace Base.Shared.Attributes.Validation;

/// <summary>
/// A bool is never null, so [Required] accepts false; this accepts only true.
/// </summary>
public sealed class IsTrueAttribute : ValidationAttribute
{
  public override bool IsValid(object? value) => value is true;
}
