/*
 * User control that stores a group string and a name string given at construction; the
 * parameterless constructor leaves both as empty strings.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using GMap.NET;
using GMap.NET.WindowsPresentation;

namespace LinesMan.CustomMarkers
{
  /// <summary>
  /// Interaction logic for Arrow.xaml
  /// </summary>
  public partial class Arrow : UserControl
  {
    public string grp = "";
    public string name = "";

    public Arrow()
    {
      InitializeComponent();
    }
    public Arrow(string pGrp, string pName)
    {
      InitializeComponent();
      grp = pGrp;
      name = pName;
    }
  }
}
