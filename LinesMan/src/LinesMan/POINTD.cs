namespace LinesMan
{
  /// <summary>
  /// 座標（x, y）
  /// </summary>
  struct POINTD
  {
    public double x;
    public double y;
  }

  /// <summary>
  /// 直線の方程式 a * x + b * y + c = 0 の係数
  /// </summary>
  struct ABCRef
  {
    public double a;
    public double b;
    public double c;
  }
}
