/*
 * Plane and geographic geometry helpers that treat longitude as x and latitude as y. Lines are
 * ABCRef coefficients of a·x + b·y + c = 0: a_line builds a line with a unit normal from two
 * points, a_sui and a_para derive perpendicular and offset lines, and a_cross intersects two
 * lines; CrossLine and ParaLine are built from these. InOut and InOut4 sum signed angles from
 * GetAngle2P to test whether a point lies inside a polygon, and the GeomDecord methods split
 * POINT, LINESTRING and POLYGON text into POINTD values.
 */
using System;
using System.Collections.Generic;

namespace LinesMan
{
  class RouteLib
  {
    /// <summary>
    /// Later in this class, E_Dist uses the shorter PI field instead of this constant.
    /// </summary>
    private const double pi  = System.Math.PI;//3.141592653589793;

    /// <summary>
    /// Returns the direction of (cxlen, cylen) in [0, 2π), counterclockwise from +x, with the signs
    /// picking the quadrant; the zero vector gives 0. (-1, 1) gives π - atan(1) = 3π/4, and (1, -1)
    /// gives 2π - π/4 = 7π/4.
    /// </summary>
    public double sen_rad(double cxlen, double cylen)
    {
      double ryad;

      if ( 0 == cxlen && 0 == cylen )
      {
        return 0;
      }
      else if ( 0 <= cylen )
      {
        if ( 0 != cxlen )
        {
          if ( 0 < cxlen )
          {
            ryad = System.Math.Atan(cylen/cxlen);
          }
          else
          {
            ryad = pi-System.Math.Atan(System.Math.Abs(cylen)/System.Math.Abs(cxlen));
          }
        }
        else
        {
          ryad=pi/2.0;
        }
      }
      else
      {
        if ( 0 != cxlen )
        {
          if ( 0 < cxlen )
          {
            ryad = 2*pi-System.Math.Atan(System.Math.Abs(cylen)/System.Math.Abs(cxlen));
          }
          else
          {
            ryad = pi+System.Math.Atan(System.Math.Abs(cylen)/System.Math.Abs(cxlen));
          }
        }
        else
        {
          ryad=3*pi/2;
        }
      }
      return ryad;
    }

    public int GetTurnInfo(double angle1, double angle2)
    {
      int angle;
      // Truncates toward zero, then adds 360 once, so a difference in (-360, 0) lands in (0, 360):
      // 10 and 350 give -340, then 20.
      angle=(int)(angle1-angle2);
      if (0>angle) angle+=360;
      return angle;
    }

    /// <summary>
    /// Null and the empty string map to -1; any other text goes to Int32.Parse, which throws on
    /// non-integer or out-of-range text.
    /// </summary>
    public int ToInt32(string s)
    {
      if(null==s) return -1;
      if("" == s) return -1;

      return System.Int32.Parse(s);
    }

    //============================================================
    //  機　能：GeomFromTextで指定したポイントを分解する
    //  注　意：null等のチェックを行っていないので使用側で注意する事
    //  変更履歴：2011/12/15(Mon)  追加
    //------------------------------------------------------------
    public POINTD GeomDecordPt(string csOrgGeo)
    {
      string csGeom;
      POINTD ptData = new POINTD();
      string[] ptRecord;

      //▼▼▼▼ GeomFromTextの先頭と末尾の括弧を消してしまう ▼▼▼▼
      csGeom = csOrgGeo.Replace("POINT(", "");
      csGeom = csGeom.Replace(")", "");

      ptRecord = csGeom.Split(' ');

      ptData.x = Convert.ToDouble(ptRecord[0]);
      ptData.y = Convert.ToDouble(ptRecord[1]);

      return ptData;
    }

    //============================================================
    //  機　能：GeomFromTextで指定したラインを分解する
    //  注　意：null等のチェックを行っていないので使用側で注意する事
    //  変更履歴：2011/12/15(Mon)  追加
    //------------------------------------------------------------
    public POINTD[] GeomDecordLineString(string csGeom)
    {
      string[] ptRecord;
      string[] ptRecord_X_Y;
      POINTD[] ptData;

      ptRecord = csGeom.Replace("LINESTRING(", "").Replace(")", "").Split(',');

      ptData = new POINTD[ptRecord.GetLength(0)];
      for (int i = 0; i < ptRecord.GetLength(0); i++)
      {
        ptRecord_X_Y = ptRecord[i].Split(' ');
        ptData[i].x = Convert.ToDouble(ptRecord_X_Y[0]);
        ptData[i].y = Convert.ToDouble(ptRecord_X_Y[1]);
      }
      return ptData;
    }

    //============================================================
    //  機　能：GeomFromTextで指定したポリゴンを分解する
    //  注　意：null等のチェックを行っていないので使用側で注意する事
    //  変更履歴：2011/12/15(Mon)  追加
    //------------------------------------------------------------
    public POINTD[] GeomDecordPolygon(string csGeom)
    {
      string[] ptRecord;
      string[] ptRecord_X_Y;
      POINTD[] ptData;

      // Every parenthesis is removed, so all rings run into one list: "POLYGON((0 0,1 0,1 1,0 0))"
      // gives four points, the last repeating the first, the closed form InOut expects.
      ptRecord = csGeom.Replace("POLYGON", "").Replace(")", "").Replace("(", "").Split(',');

      ptData = new POINTD[ptRecord.GetLength(0)];
      for (int i = 0; i < ptRecord.GetLength(0); i++)
      {
        ptRecord_X_Y = ptRecord[i].Split(' ');
        ptData[i].x = Convert.ToDouble(ptRecord_X_Y[0]);
        ptData[i].y = Convert.ToDouble(ptRecord_X_Y[1]);
      }

      return ptData;
    }
    //============================================================
    //  機　能：文字列の表示
    //  注　意：
    //  変更履歴：2011/12/19(Mon)  追加
    //------------------------------------------------------------
    public string nct(string ins)
    {
      if(null==ins)
      {
        return "";
      }
      else
      {
        return ins;
      }
    }
    
    public double _hypot(double dx, double dy)
    {
      return Math.Sqrt(Math.Pow(dx, 2) + Math.Pow(dy, 2));
    }

    public double Distance(POINTD P1, POINTD P2)
    {
      return _hypot(P2.x - P1.x, P2.y - P1.y);
    }

    /// <summary>
    /// Z component of the cross product of O→P1 and O→P2, positive when P2 is counterclockwise of
    /// P1 around O and zero when the points are collinear; O=(0,0), P1=(1,0), P2=(0,1) gives 1.
    /// </summary>
    public double Gaiseki(POINTD O, POINTD P1, POINTD P2)
    {
      double ax = P1.x - O.x;
      double ay = P1.y - O.y;
      double bx = P2.x - O.x;
      double by = P2.y - O.y;
      return ax * by - ay * bx;
    }

    /// <summary>
    /// Signed distance from Pc to the infinite line P1→P2, positive on its left: P1=(0,0),
    /// P2=(2,0), Pc=(1,3) gives Gaiseki 6 divided by length 2, so 3.
    /// </summary>
    public double LinePointDistance(POINTD P1, POINTD P2, POINTD Pc)
    {
      double w = Distance(P1, P2);

      // Coincident P1 and P2 have no direction, so the unsigned distance to P1 is returned
      // instead.
      if (Math.Abs(w) < 0.00000001)
      {
        return Distance(P1, Pc);
      }

      return Gaiseki(P1, P2, Pc) / w;
    }
    //============================================================
    //  直線1と直線2の交点を求める
    //------------------------------------------------------------
    //  ad更新(2003.01.24)
    //------------------------------------------------------------
    public bool a_cross(ref ABCRef abc1, ref ABCRef abc2, ref double x, ref double y)
    {
      // 直線1の方程式
      //  a1 * x + b1 * y + c1 <= 0
      // 直線2の方程式
      //  a2 * x + b2 * y + c2 <= 0
      // 交点の座標は
      //  x = (b1 * c2 - b2 * c1) / (a1 * b2 - a2 * b1)
      //  y = (a2 * c1 - a1 * c2) / (a1 * b2 - a2 * b1)
      // の連立方程式を解けば良い
      //  で解けばいい。
      
      double det = abc1.a * abc2.b - abc2.a * abc1.b;
      // A near-zero determinant means parallel or identical lines; false is returned and x and y
      // are left unchanged.
      if (Math.Abs(det) <= 0.00000000001)
      {
        return false;
      }
      double dx, dy;
      double w = 1.0 / det;
      dx = (abc1.b * abc2.c - abc2.b * abc1.c) * w;
      dy = (abc2.a * abc1.c - abc1.a * abc2.c) * w;

      // An intersection with either coordinate of size 9999999999 or more is also reported as no
      // crossing.
      if(Math.Abs(dx)>=9999999999.00 ||Math.Abs(dy)>=9999999999.00)
        return false;

      x=dx;
      y=dy;
      return true;
    }

    /// <summary>
    /// Same solve as the other overload, writing x to cross.Lng and y to cross.Lat.
    /// </summary>
    public bool a_cross(ref ABCRef abc1, ref ABCRef abc2, ref GMap.NET.PointLatLng cross)
    {
      // 直線1の方程式
      //  a1 * x + b1 * y + c1 <= 0
      // 直線2の方程式
      //  a2 * x + b2 * y + c2 <= 0
      // 交点の座標は
      //  x = (b1 * c2 - b2 * c1) / (a1 * b2 - a2 * b1)
      //  y = (a2 * c1 - a1 * c2) / (a1 * b2 - a2 * b1)
      // の連立方程式を解けば良い
      //  で解けばいい。
      
      double det = abc1.a * abc2.b - abc2.a * abc1.b;
      if (Math.Abs(det) <= 0.00000000001)
      {
        return false;
      }
      double x,y;
      double w = 1.0 / det;
      x = (abc1.b * abc2.c - abc2.b * abc1.c) * w;
      y = (abc2.a * abc1.c - abc1.a * abc2.c) * w;

      if(Math.Abs(x)>=9999999999.00 ||Math.Abs(y)>=9999999999.00)
        return false;

      cross.Lng=x;
      cross.Lat=y;

      return true;
    }

    //============================================================
    //  abcを計算
    //------------------------------------------------------------
    //  ad更新(2003.01.24)
    //------------------------------------------------------------
    public bool a_line(double x1, double y1, double x2, double y2, ref ABCRef abc)
    {
      // a = -dy/len and b = dx/len make (a, b) a unit normal pointing left of travel; (0,0) to
      // (3,4) gives len 5, a = -0.8, b = 0.6, c = 0.
      double dx = x2 - x1;
      double dy = y2 - y1;

      double dis = Math.Sqrt(Math.Pow(dx, 2) + Math.Pow(dy, 2));

      // Coincident points define no line; false is returned and abc is left unchanged.
      if (Math.Abs(dis) <= 0.00000000001)
      {
        return false;
      }

      double w = 1.0 / dis;

      abc.a = -1.0 * dy * w;
      abc.b = dx * w;

      // For a nearly vertical or horizontal segment, c comes straight from the point so that x =
      // x1 or y = y1 holds exactly: a vertical segment going down has a = 1 and c = -x1.
      if (0.0000001 >= Math.Abs(dx))
      {
        if (0 < abc.a)
        {
          abc.c = -x1;
        }
        else
        {
          abc.c = x1;
        }
      }
      else if (0.0000001 >= Math.Abs(dy))
      {
        if (0 < abc.b)
        {
          abc.c = -y1;
        }
        else
        {
          abc.c = y1;
        }
      }
      else
      {
        // c = (x1·y2 - x2·y1)/len puts (x1, y1) on the line.
        abc.c = x1 * w * y2 - x2 * w * y1;
      }
      return true;
    }

    //============================================================
    //  線分abと線分cdは交差しているか
    //------------------------------------------------------------
    //  ad更新(2003.01.24)
    //------------------------------------------------------------
    public bool CrossLine(double x11, double y11, double x12, double y12, double x21, double y21, double x22, double y22)
    {
      // 同じ点が引数で入ってきたらfalseを返す .
      // ※ 同じ点が入ってくると交点を求める計算ができなくなるのでここではじいています。
      if (x11 == x21 && y11 == y21 && x12 == x22 && y12 == y22)
      {
        return false;
      }

      if (x11 == x22 && y11 == y22 && x12 == x21 && y12 == y21)
      {
        return false;
      }

      ABCRef abc1, abc2;

      abc1 = new ABCRef();
      abc2 = new ABCRef();

      double c = 0;
      double d = 0;

      double minx1, miny1, maxx1, maxy1, minx2, miny2, maxx2, maxy2; //矩形の領域

      // Every comparison here and below is strict, so segments whose bounding boxes merely touch
      // never count as crossing, nor do two vertical segments.
      minx1 = Math.Min(x11, x12);
      maxx1 = Math.Max(x11, x12);
      miny1 = Math.Min(y11, y12);
      maxy1 = Math.Max(y11, y12);

      minx2 = Math.Min(x21, x22);
      maxx2 = Math.Max(x21, x22);
      miny2 = Math.Min(y21, y22);
      maxy2 = Math.Max(y21, y22);

      //矩形同士が交差しているかを判定.矩形同士が交差するのは確実
      // [11]....[12] [21]........[22]  (交差していない)
      //   .      .      .        .
      //   .      .      .        .
      // [11]........[21].........[12]終点／始点　又は　[21]......[11].............[12]終点／始点　とか
      //   .      .      .        .
      //   .      .      .        .
      // [21]......[22] [11]........[12] （交差していない）

      if (maxx1 > minx2 && maxx2 > minx1 && maxy1 > miny2 && maxy2 > miny1)
      {
        //計算．abc1はl1を表現する係数．abc2はl2を表現する係数．
        //直線l1，l2の交点はabc1っとabc2で算出できる。
        if (!a_line(x11, y11, x12, y12, ref abc1))
        {
          return false;
        }
        if (!a_line(x21, y21, x22, y22, ref abc2))
        {
          return false;
        }
        //線分abはl1上にあって，線分cdはl2上にあるから，線分abと線分cdが交差するとき
        //＝ｑが線分ab上にあって，かつ，ｑが線分cd上にある
        if (!a_cross(ref abc1, ref abc2, ref c, ref d))
        {
          // Parallel or collinear lines, overlapping or not, give false.
          return false;//交差しない
        }
        // (0,0)-(2,2) and (0,2)-(2,0) meet at (1,1), strictly inside both boxes, so the result is
        // true.
        if (minx1 < c && minx2 < c && miny1 < d && miny2 < d &&
            maxx1 > c && maxx2 > c && maxy1 > d && maxy2 > d)
        {
          return true;
        }
        else
        {
          // A vertical or horizontal segment has zero width on one axis, so its strict range test
          // on that axis is dropped, for the second segment too when the first crosses it square.
          if (x11 == x12)
          {
            if (minx2 < c && miny1 < d && (y21 == y22 || miny2 < d) &&
                maxx2 > c && maxy1 > d && (y21 == y22 || maxy2 > d))
            {
              return true;
            }
          }
          else if (y11 == y12)
          {
            if (minx1 < c && (x21 == x22 || minx2 < c) && miny2 < d &&
                maxx1 > c && (x21 == x22 || maxx2 > c) && maxy2 > d)
            {
              return true;
            }
          }
          else if (x21 == x22)
          {
            if (minx1 < c && miny1 < d && miny2 < d &&
                maxx1 > c && maxy1 > d && maxy2 > d)
            {
              return true;
            }
          }
          else if (y21 == y22)
          {
            if (minx1 < c && minx2 < c && miny1 < d &&
    maxx1 > c && maxx2 > c && maxy1 > d)
            {
              return true;
            }
          }
        }
      }

      return false;
    }
    //============================================================
    //  線分abと線分cdは交差しているか
    //------------------------------------------------------------
    //  ad更新(2003.01.24)
    //------------------------------------------------------------
    public bool CrossLine(POINTD P11, POINTD P12, POINTD P21, POINTD P22)
    {
      return CrossLine(P11.x, P11.y,  P12.x, P12.y, P21.x, P21.y, P22.x, P22.y);
    }

    /// <summary>
    /// The normal (a, b) becomes (b, -a), and c = a·Lat - b·Lng makes the new line pass through P,
    /// with Lng as x and Lat as y.
    /// </summary>
    public void a_sui(GMap.NET.PointLatLng P, ref ABCRef abc)
    {
      double a, b;

      a=abc.a;
      b=abc.b;

      abc.a =  b;
      abc.b = -1.0 * a;
      abc.c = a * P.Lat - b * P.Lng;
    }

    /// <summary>
    /// After a_line, |(a, b)| = 1, so c drops by leng and the line moves leng along the normal;
    /// (0,0)→(1,0) gives a = 0, b = 1, c = 0, and leng 2 gives y - 2 = 0.
    /// </summary>
    private void a_para(double leng, ABCRef abc1, ref ABCRef abc2)
    {
      abc2.a = abc1.a;
      abc2.b = abc1.b;
      abc2.c = abc1.c - leng * this._hypot(abc1.a, abc1.b);
    }

    /// <summary>
    /// Fills Pmrk with Gmrk offset sideways by dist in coordinate units, positive to the left of
    /// travel; on success Pmrk holds one point per input point. Fewer than two points return false
    /// before Pmrk is cleared, and a later false may leave it empty or partly filled.
    /// </summary>
    public bool ParaLine(List<GMap.NET.PointLatLng> Gmrk, double dist, List<GMap.NET.PointLatLng> Pmrk)
    {
        ABCRef abc, abc0, abc1, abc2;
      GMap.NET.PointLatLng p;
      int i, n = Gmrk.Count;
      if (Gmrk.Count < 2)
      {
        return false;
      }
      Pmrk.Clear();

      abc = new ABCRef();
      abc0 = new ABCRef();
      abc1 = new ABCRef();
      abc2 = new ABCRef();

      p = new GMap.NET.PointLatLng(0, 0);

      // 1本目の直線と補助線1 の計算 （起点側）
      if (!this.a_line(Gmrk[0].Lng, Gmrk[0].Lat, Gmrk[1].Lng, Gmrk[1].Lat, ref abc))
      {
        return false;
      }
      //直線と垂線を交差して始点を定める
      abc0 = abc;
      this.a_sui(Gmrk[0], ref abc0);
      //直線と平行して指定距離の直線を求める
      this.a_para(dist, abc, ref abc1);
      //始点を求める
      if (!a_cross(ref abc0, ref abc1, ref p))
      {
        return false;
      }
      GMap.NET.PointLatLng p1;
      p1 = p;
      // abc1 holds the current offset line; each inner vertex intersects it with the next
      // segment's offset to form a corner.
      Pmrk.Add(p1);

      // 中間点
      for (i = 1; i < n - 1; i++)
      {
        // A zero-length next segment, or one parallel to abc1, keeps the original vertex and
        // leaves abc1 unchanged.
        if (!this.a_line(Gmrk[i].Lng, Gmrk[i].Lat, Gmrk[i + 1].Lng, Gmrk[i + 1].Lat, ref abc))
        {
          Pmrk.Add(Gmrk[i]);
          continue;
        }
        this.a_para(dist, abc, ref abc2);
        if (!a_cross(ref abc1, ref abc2, ref p))
        {
          Pmrk.Add(Gmrk[i]);
          continue;
        }
        abc1 = abc2;
        // 交点が近ければそれを採用
        if ((Math.Abs(p.Lat - Gmrk[i+0].Lat) < Math.Abs(dist)*2 &&  Math.Abs(p.Lng - Gmrk[i + 0].Lng) < Math.Abs(dist)*2)
          ||
          (Math.Abs(p.Lat - Gmrk[i + 1].Lat) < Math.Abs(dist)*2 && Math.Abs(p.Lng - Gmrk[i + 1].Lng) < Math.Abs(dist)*2))
        {
          Pmrk.Add(p);
          continue;
        }
        // A corner that is within 2·|dist| on both axes of neither Gmrk[i] nor Gmrk[i+1], as a
        // sharp turn produces, is replaced by the unshifted vertex; with dist 0.001 that limit is
        // 0.002.
        Pmrk.Add(Gmrk[i]);
      }
      // 終点と平行線の計算 （終点側）
      if (!this.a_line(Gmrk[n-2].Lng, Gmrk[n-2].Lat, Gmrk[n - 1].Lng, Gmrk[n - 1].Lat, ref abc))
      {
        return false;
      }
      //直線と垂線を交差
      abc0 = abc;
      // The end point mirrors the start, recomputing the last segment's offset rather than reusing
      // abc1 from the loop.
      this.a_sui(Gmrk[n-1], ref abc0);
      // 直線と平行して指定距離の直線を求める
      this.a_para(dist, abc, ref abc1);

      if (!a_cross(ref abc0, ref abc1, ref p))
      {
        return false;
      }
      GMap.NET.PointLatLng p0;

      p0 = p;
      Pmrk.Add(p0);
      
      return true;
    }


    /// <summary>
    /// Initial great-circle bearing from P1 to P2 in degrees clockwise from north, with negatives
    /// raised by 2π; P2 one degree east of P1 on the equator gives atan2(sin 1°, 0) = 90.
    /// </summary>
    public double getAngle(GMap.NET.PointLatLng P1, GMap.NET.PointLatLng P2)
    {
      double lon1, lon2, lat1, lat2, vl, y, x, brng;

      lon1 = P1.Lng / 180 * pi;
      lon2 = P2.Lng / 180 * pi;
      lat1 = P1.Lat / 180 * pi;
      lat2 = P2.Lat / 180 * pi;
      //2点
      vl = Math.Cos(lat2) * Math.Sin((lon2 - lon1));
      y = Math.Cos(lat1) * Math.Sin(lat2) - Math.Sin(lat1) * Math.Cos(lat2) * Math.Cos(lon2 - lon1);
      x = Math.Atan2(vl, y);

      if (x < 0)
      {
        x += 2 * pi;
      }

      brng = x * 180 / pi;
      return brng;
    }

    //角度を求める(３点)
    //戻り値は角度(radian単位)
    //Pa,Pb．．．ターゲットとなる２点
    //Po．．．比較する点
    private double GetAngle2P(POINTD Po, POINTD Pa, POINTD Pb)
    {
      double c, cos;
      double h_rad;             //戻り値

      // The law of cosines gives the unsigned angle at Po; Po on Pa or Pb sets cos to 1, so the
      // angle is 0.
      c = _hypot(Pa.x - Pb.x, Pa.y - Pb.y);
      double aa = _hypot(Pa.x - Po.x, Pa.y - Po.y);
      double bb = _hypot(Pb.x - Po.x, Pb.y - Po.y);
      if (0 == aa || 0 == bb)
      {
        cos = 1;
      }
      else
      {
        cos = (aa * aa + bb * bb - c * c) / (2 * aa * bb);
      }

      // Shoelace sum, twice the signed area of Po→Pa→Pb, which gives the angle its sign; Po=(0,0),
      // Pa=(1,0), Pb=(0,1) gives 0 + 1 + 0 = 1.
      double gaiseki = (Po.x - Pa.x) * (Po.y + Pa.y) + (Pa.x - Pb.x) * (Pa.y + Pb.y) + (Pb.x - Po.x) * (Pb.y + Po.y);

      if (Math.Abs(cos - 1) < 0.0001)
      {
        cos = 1;
      }

      // atan(sqrt(1/cos² - 1)) equals atan(|tan θ|), which is θ for cos ≥ 0; for cos < 0, π minus
      // it gives the obtuse angle.
      if ((Math.Abs(cos) <= 1) && (Math.Abs(cos) > 0.00001))
      {
        if (0 <= gaiseki)
        {
          if (cos >= 0)
          {
            h_rad = Math.Atan(Math.Pow(((1 / (cos * cos)) - 1), 0.5));
          }
          else
          {
            h_rad = pi - Math.Atan(Math.Pow(((1 / (cos * cos)) - 1), (0.5)));
          }
        }
        else
        {
          if (cos >= 0)
          {
            h_rad = -Math.Atan(Math.Pow(((1 / (cos * cos)) - 1), (0.5)));
          }
          else
          {
            h_rad = -pi + Math.Atan(Math.Pow(((1 / (cos * cos)) - 1), (0.5)));
          }
        }
      }
      else
      {
        // A cosine within 0.00001 of zero is taken as a right angle, so the example above gives
        // +π/2.
        h_rad = pi / 2;
        if (gaiseki < 0)
        {
          h_rad = -h_rad;
        }
      }
      return h_rad;
    }

    /// <summary>
    /// Angle-sum test for the closed quadrilateral P1-P2-P3-P4: the angles seen from q total about
    /// ±2π inside and about 0 outside, so a sum of size 0.0005 or more means inside.
    /// </summary>
    private bool InOut4(POINTD P1, POINTD P2, POINTD P3, POINTD P4, POINTD q)
    {
      double rad;
      double eps = 0.0005;//判定補正値

      rad = 0;

      rad += GetAngle2P(q, P1, P2);
      rad += GetAngle2P(q, P2, P3);
      rad += GetAngle2P(q, P3, P4);
      rad += GetAngle2P(q, P4, P1);
      if (Math.Abs(rad) < eps)
      {
        return false;
      }
      return true;
    }
    /// <summary>
    /// Winding test over a polygon whose last point repeats the first, with x = Lng and y = Lat.
    /// Returns 1 when p is inside, 0 when outside.
    /// </summary>
    public int InOut(List<GMap.NET.PointLatLng> polygon, GMap.NET.PointLatLng p)
    {
      double rad;
      double eps = 0.0005;//判定補正値
      POINTD q, Pa, Pb;

      q.x = p.Lng;
      q.y = p.Lat;
      rad = 0;

      // Fewer than two points sum nothing and give 0; the centre of the unit square closed back to
      // its start sees four angles of π/2, totalling 2π, so it is inside.
      for (int i = 0; i < polygon.Count - 1; i++)
      {
        Pa.x = polygon[i].Lng;
        Pa.y = polygon[i].Lat;
        Pb.x = polygon[i + 1].Lng;
        Pb.y = polygon[i + 1].Lat;
        rad += GetAngle2P(q, Pa, Pb);
      }
      if (Math.Abs(rad) < eps)
      {
        return 0;
      }
      return 1;
    }
    private double EARTH_R = 6.37813700e6;//6378137[m]  
    private double PI = 3.1415926535;//π（円周率）

    /// <summary>
    /// Flat approximation in metres with x as longitude and y as latitude in degrees: dx holds the
    /// latitude gap and dy the longitude gap scaled by cos y1. (0,0) to (0,1) gives about 111,319
    /// m.
    /// </summary>
    public double E_Dist(double x1, double y1, double x2, double y2)
    {
      double dx;
      double dy;
        //2点間の距離を求める(m単位)

      dx = PI / 180 * (y2 - y1);
      dy = PI / 180 * (x2 - x1);

      double m1 = EARTH_R * dx;

      return Math.Sqrt(Math.Pow(Math.Cos(PI / 180 * y1) * EARTH_R * dy, 2) + Math.Pow(m1, 2));
    }
  }
}
