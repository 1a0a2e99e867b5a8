/*
 * Helpers for writing Equals and GetHashCode overrides: null, reference and type checks before a
 * supplied comparer, and a seeded multiply-add hash.
 */
namespace Utils
{
  public static class EqualityHelper<T> where T : class
  {
    public delegate bool EqualityHelperComparer<S>(S obj1, S obj2);

    public static bool Equals(T firstObject, object secondObject, EqualityHelperComparer<T> comparer)
    {
      if (secondObject == null)
        return false;

      if (object.ReferenceEquals(firstObject, secondObject))
        return true;

      var secondItem = secondObject as T;

      if (secondItem == null)
        return false;

      return comparer(firstObject, secondItem);
    }

    public static int GetHashCode(params object[] objects)
    {
      int result = 17;

      // Order matters and null counts as 0: hashes 5 then 7 give 17*23+5=396, then 396*23+7=9115;
      // overflow wraps in an unchecked context.
      foreach (var obj in objects)
        result = result * 23 + (obj != null ? obj.GetHashCode() : 0);

      return result;
    }

    public static int GetHashCode<S>(S[] objects)
    {
      int result = 17;

      foreach (var obj in objects)
        result = result * 23 + (obj != null ? obj.GetHashCode() : 0);

      return result;
    }
  }
}
