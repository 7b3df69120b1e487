// Stand-in for Phydeaux.Utilities.DynamicComparer<T>, outside code that no package registry
// serves: compares two objects by one public property, named as "PropertyName ASC|DESC".
using System;
using System.Reflection;

namespace Phydeaux.Utilities
{
    /// <summary>
    /// Compares objects by the value of one public property, read by reflection.
    /// </summary>
    public class DynamicComparer<T>
    {
        private readonly PropertyInfo _property;
        private readonly bool _descending;

        public DynamicComparer(string orderBy)
        {
            string[] parts = orderBy.Trim().Split(' ');
            _property = typeof(T).GetProperty(parts[0]);
            _descending = parts.Length > 1 && parts[parts.Length - 1].Equals("DESC", StringComparison.OrdinalIgnoreCase);
        }

        public int Compare(T x, T y)
        {
            int result = CompareValues(_property.GetValue(x, null), _property.GetValue(y, null));
            return _descending ? -result : result;
        }

        private static int CompareValues(object a, object b)
        {
            if (a == null)
            {
                return b == null ? 0 : -1;
            }
            if (b == null)
            {
                return 1;
            }
            return ((IComparable)a).CompareTo(b);
        }
    }
}
