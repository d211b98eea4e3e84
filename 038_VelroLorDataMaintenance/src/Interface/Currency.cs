/*
 * Nullable money value paired with the client id of its currency definition; IsNull is true
 * whenever Amount has no value.
 */
namespace VelroLor.DataMaintenance.Interface
{
  using System;

  using VelroLor.Framework.Application;


  public struct Currency : IEquatable<Currency>
  {
    public string DefinitionClientId { get; set; }

    public decimal? Amount { get; set; }

    public bool IsNull => !Amount.HasValue;

    public override int GetHashCode()
    {
      return HashCodeHelper.GetHashCode(Amount, DefinitionClientId);
    }

    public override bool Equals(object obj) {
      return obj != null && obj.GetType() == GetType() && Equals((Currency)obj);
    }

    public bool Equals(Currency other) {
      return Amount == other.Amount && DefinitionClientId == other.DefinitionClientId;
    }

    /// <summary>
    /// Equals with two arguments binds to object.Equals, which boxes both sides and reaches the
    /// Equals(object) override, comparing amount and definition id.
    /// </summary>
    public static bool operator == (Currency left, Currency right) {
      return Equals(left, right);
    }

    public static bool operator != (Currency left, Currency right) {
      return !Equals(left, right);
    }
  }
}
