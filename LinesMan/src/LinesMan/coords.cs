using System;

namespace LinesMan
{
  /// <summary>
  /// 緯度経度の計算
  /// </summary>
  class coords
  {
    private const double WGS84_A = 6378137.0;           // 長半径[m]
    private const double WGS84_F = 1 / 298.257223563;   // 扁平率

    /// <summary>
    /// Distance in metres between two points given in degrees, by Hubeny's formula on the WGS84
    /// ellipsoid.
    /// </summary>
    public double calcDistHubeny(double lat1, double lng1, double lat2, double lng2)
    {
      double e2 = WGS84_F * (2 - WGS84_F);              // 第一離心率の2乗
      double dy = (lat1 - lat2) * Math.PI / 180;
      double dx = (lng1 - lng2) * Math.PI / 180;
      double my = (lat1 + lat2) / 2 * Math.PI / 180;    // 平均緯度

      double w = Math.Sqrt(1 - e2 * Math.Pow(Math.Sin(my), 2));
      double m = WGS84_A * (1 - e2) / Math.Pow(w, 3);   // 子午線曲率半径
      double n = WGS84_A / w;                           // 卯酉線曲率半径

      return Math.Sqrt(Math.Pow(dy * m, 2) + Math.Pow(dx * n * Math.Cos(my), 2));
    }
  }
}
