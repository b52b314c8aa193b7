using Xamarin.Forms;

namespace SmartTask.View.Cell
{
  /// <summary>
  /// Defines the <see cref="ServiceViewCell" />
  /// </summary>
  public partial class ServiceViewCell : ViewCell
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="ServiceViewCell"/> class.
    /// </summary>
    public ServiceViewCell()
    {
      // The labels bind ServiceName and Login from the row's BindingContext.
      InitializeComponent();
    }
  }
}
