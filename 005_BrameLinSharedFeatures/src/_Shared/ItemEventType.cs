/*
 * Kinds of item events. Generic is set to 0 and the rest follow in order as 1 to 4.
 */
namespace BrameLin.Shared.Features._Shared;
 
public enum ItemEventType
{
  Generic = 0,
  Created,
  Updated,
  Purchased,
  Unpurchased,
}
