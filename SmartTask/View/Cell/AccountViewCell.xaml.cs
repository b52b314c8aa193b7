using Xamarin.Forms;

namespace SmartTask.View.Cell
{
  /// <summary>
  /// Defines the <see cref="AccountViewCell" />
  /// </summary>
  public partial class AccountViewCell : ViewCell
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="AccountViewCell"/> class.
    /// </summary>
    public AccountViewCell()
    {
      // The labels bind ServiceName and Login of the AccountViewModel row.
      InitializeComponent();
    }
  }
}
