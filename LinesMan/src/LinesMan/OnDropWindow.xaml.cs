/*
 * Title-entry dialog, optionally prefilled by the constructor: button_ClickR sets DialogResult
 * true only for a non-empty title, else shows a message and stays open; button_ClickC sets it
 * false.
 */
using System.Windows;
using System.Windows.Controls;

namespace LinesMan
{
  /// <summary>
  /// OnDropWindow.xaml Interaktionslogik
  /// </summary>
  public partial class OnDropWindow : Window
  {

    public OnDropWindow()
    {
      InitializeComponent();
    }

    public OnDropWindow(string s)
    {
      InitializeComponent();
      title.Text = s;
    }

    private void button_ClickR(object sender, RoutedEventArgs e)
    {
      if (""==title.Text)
      {
        MessageBox.Show("タイトルが入力されていません。");
        return;
      }
      DialogResult = true;
    }

    private void button_ClickC(object sender, RoutedEventArgs e)
    {
      DialogResult = false;
    }
  }
}
