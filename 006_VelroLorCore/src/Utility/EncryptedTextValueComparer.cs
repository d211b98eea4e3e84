namespace VelroLor.Core.Utility
{
    /// <summary>
    /// Compares <see cref="SecuredText"/> operands by their encrypted values only; a null operand equals a null value.
    /// </summary>
    public static class EncryptedTextValueComparer
    {
        public static int Compare(object leftOperand, object rightOperand)
        {
            return string.CompareOrdinal(leftOperand?.ToString(), rightOperand?.ToString());
        }
    }
}
