
/*
 * A content page whose constructor loads its layout from XAML.
 */
namespace PrinoVex.Views;

public partial class MemberPage : ContentPage
{
	public MemberPage(User user)
	{
		// Must run before any element named in the XAML is used.
		InitializeComponent();
	}
}
