/*
 * A point with coordinate, elevation, an integer attribute, a time and two names, whose equality,
 * hash code and sort order all depend on partname alone, so marks sharing a partname count as
 * equal in sets and dictionaries.
 */
using GMap.NET;
using System;

namespace LinesMan
{
  class PMark : IEquatable<PMark>, IComparable<PMark>
  {
    public PointLatLng Pt;          // 座標
    public double z;                // 標高
    public int LV;                  // 属性
    public DateTime Shut;           // 時刻

    public override bool Equals(object obj)
    {
      if (null == obj)
      {
        return false;
      }
      PMark other = obj as PMark;
      if (null == other)
      {
        return false;
      }
      return Equals(other);
    }

    public string fullname = "";    // フルネーム
    public string partname = "";     // フルネーム(表示部)

    /// <summary>
    /// Copies every field of mk, so mk must not be null.
    /// </summary>
    public PMark(PMark mk)
    {
      Pt = mk.Pt;
      z = mk.z;
      LV = mk.LV;
      Shut = mk.Shut;
      fullname = mk.fullname;
      partname = mk.partname;
    }

    public PMark()
    {
    }

    public int SortByNameAscending(string name1, string name2)
    {
      return name1.CompareTo(name2);
    }

    public int CompareTo(PMark comparePart)
    {
      // A <base>null</base> value means that the current instance greater.
      if (comparePart == null)
      {
        return 1;
      }
      else
      {
        // A null argument sorts before this mark; otherwise partname is compared with the
        // culture-sensitive string.CompareTo.
        return this.partname.CompareTo(comparePart.partname);
      }
    }
    // 2020.09.20
    public override int GetHashCode()
    {
      // Hashes partname, as Equals compares it.
      return partname.GetHashCode();
    }

    public bool Equals(PMark other)
    {
      if (null == other)
      {
        return false;
      }
      return this.partname.Equals(other.partname);
    }
  }
}
