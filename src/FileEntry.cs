/*
 * Holds three values fixed at construction and returns them through time, size and path getters,
 * though nothing restricts their types. Equality and hashing both compare the three items in order
 * with each type's default comparer, so two instances with equal items behave as the same key in a
 * dictionary or set. ToString places the items between separator strings taken from a resource
 * lookup.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;

/// <content>
/// Represents a three-element tuple.
/// </content>
internal sealed class FileEntry<T0, T1, T2>
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly T0 item0;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly T1 item1;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly T2 item2;

    /// <summary>
    /// Values are stored as given, with no validation; null is accepted for reference-type items.
    /// </summary>
    [DebuggerHidden, SuppressMessage("Microsoft.Design", "CA1045:DoNotPassTypesByReference"), SuppressMessage("Microsoft.Design", "CA1006:DoNotNestGenericTypesInMemberSignatures", Justification = "This type is expected to act like a C# 4.0 Tuple with value semantics."), SuppressMessage("Microsoft.StyleCop.CSharp.DocumentationRules", "SA1642:ConstructorSummaryDocumentationMustBeginWithStandardText", Justification = "Auto-generated.")]
    public FileEntry(T0 item0, T1 item1, T2 item2)
    {
        this.item0 = item0;
        this.item1 = item1;
        this.item2 = item2;
    }

    public T0 GetTime() { return this.item0; }

    public T1 GetSize() { return this.item1; }

    public T2 GetPath() { return this.item2; }

    [DebuggerHidden, SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Printing only."), SuppressMessage("Microsoft.StyleCop.CSharp.NamingRules", "SA1313:ParameterNamesMustBeginWithLowerCaseLetter", Justification = "Auto-generated.")]
    public override string ToString()
    {
        // Append(object) writes nothing for a null item, so only the separators mark where it
        // would be.
        var sb = new StringBuilder(ResourceStrings.ht(1462225325));
        sb.Append(this.item0);
        sb.Append(ResourceStrings.ht(1462225332));
        sb.Append(this.item1);
        sb.Append(ResourceStrings.ht(1462225284));
        sb.Append(this.item2);
        sb.Append(ResourceStrings.ht(1462225384));
        return sb.ToString();
    }

    [DebuggerHidden, SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "2", Justification = "Auto-generated."), SuppressMessage("Microsoft.StyleCop.CSharp.NamingRules", "SA1313:ParameterNamesMustBeginWithLowerCaseLetter", Justification = "Auto-generated.")]
    public override bool Equals(object obj)
    {
        // The as cast yields null for any other type, including a FileEntry with different type
        // arguments, so such objects never compare equal.
        FileEntry<T0, T1, T2> other = obj as FileEntry<T0, T1, T2>;
        if (other == null)
        {
            return false;
        }

        // The default comparer treats two nulls as equal, and the && chain stops at the first item
        // that differs.
        return EqualityComparer<T0>.Default.Equals(this.item0, other.item0) && EqualityComparer<T1>.Default.Equals(this.item1, other.item1) && EqualityComparer<T2>.Default.Equals(this.item2, other.item2);
    }

    [DebuggerHidden, SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", Justification = "Initial value."), SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Auto-generated."), SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1", Justification = "Auto-generated."), SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "2", Justification = "Auto-generated.")]
    public override int GetHashCode()
    {
        // Unchecked lets the multiplications wrap on overflow instead of throwing when the project
        // compiles with overflow checking.
        unchecked
        {
            int hash = -148901134;

            // Each step multiplies the running hash before adding the next item's hash, so
            // swapping two item values usually changes the result; a null item contributes 0.
            hash = (hash * -1521134295) + EqualityComparer<T0>.Default.GetHashCode(this.item0);
            hash = (hash * -1521134295) + EqualityComparer<T1>.Default.GetHashCode(this.item1);
            hash = (hash * -1521134295) + EqualityComparer<T2>.Default.GetHashCode(this.item2);

            return hash;
        }
    }
}
