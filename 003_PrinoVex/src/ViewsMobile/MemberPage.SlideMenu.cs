/*
 * Slides the menuItems panel sideways over 200 ms: X offset 0 shows it, 2000 parks it off-screen,
 * and the toggle reads the current offset to choose a direction.
 */
namespace PrinoVex.ViewsMobile;

public partial class MemberPage : ContentPage
{
	async System.Threading.Tasks.Task OpenMenu()
	{
		await menuItems.TranslateToAsync(0, 0, 200, Easing.CubicInOut);

		System.Diagnostics.Debug.WriteLine("MenuOpen");
	}

	async System.Threading.Tasks.Task CloseMenu()
	{
		// An offset of exactly 2000 means it is already parked, so the close animation is skipped.
		if (menuItems.TranslationX == 2000)
		{
			// Already closed
			return;
		}

		await menuItems.TranslateToAsync(2000, 0, 200 , Easing.CubicInOut);

		System.Diagnostics.Debug.WriteLine("MenuClosed");
	}

	async System.Threading.Tasks.Task ToggleMenu()
	{

		// Any offset other than 2000, including one partway through an animation, counts as open
		// and triggers a close.
		if(menuItems.TranslationX != 2000)
		{
			await CloseMenu();
			return;
		}

		await OpenMenu();

	}
}
